using System;
using System.Windows;
using Valrivan.ZenlaLia.DM_Lite.Providers;
using Valrivan.ZenlaLia.DM_Lite.Services;
using Valrivan.ZenlaLia.Utils.Helpers;
using log4net;
using System.Windows.Interop;
using GalaSoft.MvvmLight.Threading;

namespace Valrivan.ZenlaLia.DM_Lite.Controls
{
    /// <summary>
    /// CurlImage.xaml 的交互逻辑
    /// </summary>
    public partial class CurlImage
    {
        private readonly LoggerAdapter _logger = new LoggerAdapter(LogManager.GetLogger(typeof(CurlImage)));

        private readonly HttpService _httpService = HttpService.Instance;

        public static readonly DependencyProperty SourceProperty =
                                                  DependencyProperty.Register("Source", typeof(string), typeof(CurlImage),
                                                  new PropertyMetadata(SourcePropertyChanged));

        private static void SourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var value = e.NewValue as string;
            var curlImage = ((CurlImage)d);
            // A null, empty or whitespace source starts no download and keeps the current image.
            if (!string.IsNullOrWhiteSpace(value))
            {
                curlImage.QueryImage(value);
            }
        }

        public string Source
        {
            get
            {
                return (string)GetValue(SourceProperty);
            }
            set
            {
                SetValue(SourceProperty, value);
            }
        }
        public CurlImage()
        {
            InitializeComponent();
        }

        private void QueryImage(string imageUrl)
        {
            // Each change of Source starts its own download with no cancellation; an earlier,
            // slower request that finishes last is not shown, as Source no longer names it.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                string base64 = string.Empty;

                try
                {
                    base64 = HttpService.Instance.Curl.GetFileBase64(imageUrl, 30).Result;

                    // Runs on a thread-pool thread; blocking on Result here keeps the UI thread
                    // free, and any download failure surfaces as an exception caught below, so the
                    // image simply stays unchanged.
                    this.SetSourceToImage(imageUrl, base64);
                }
                catch (Exception ex)
                {
                    _logger.LogMethodException(ex);
                }
            });
        }

        private void SetSourceToImage(string imageUrl, string imageBase64)
        {
            // The download finishes off the UI thread, so the Image control must only be touched
            // through the dispatcher.
            DispatcherHelper.CheckBeginInvokeOnUI(() => {
                try
                {
                    // An empty result leaves whatever image was shown before in place rather than
                    // clearing it, and so does the download of a Source that has since changed.
                    if (string.IsNullOrWhiteSpace(imageBase64) || imageUrl != this.Source)
                    {
                        return;
                    }

                    var bitmapImage = ImageHelper.Base64ToImage(imageBase64);

                    myImage.Source = bitmapImage;
                }
                catch (Exception ex)
                {
                    _logger.LogMethodException(ex);
                }

            });
        }
    }
}
