/*
 * Shows an image in its own window, opened either through Show or by double-clicking an Image
 * whose attached IsShowByDbClick is true. A static field holds the last loaded window, and each
 * Show closes that one first, so a new preview replaces the earlier one. Show(string) decodes a
 * path or URI into a frozen bitmap and hands it to Show(ImageSource), which sizes the window and
 * brings it forward. Inside the window the wheel scales, one button rotates and another saves as
 * PNG, JPEG or GIF.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using System.IO;

namespace Valrivan.ZenlaLia.Controls
{
    /// <summary>
    /// Interaction logic for ImageWindow.xaml
    /// </summary>
    public partial class ImageWindow : DMWindow
    {
        /// <summary>
        /// 最近打开的图片预览窗口
        /// </summary>
        private static ImageWindow LastestOpenedWindow;

        /// <summary>
        /// Attached to an Image, true makes a double-click open that image in a new ImageWindow,
        /// and the change callback adds or removes the mouse handler.
        /// </summary>
        public static readonly DependencyProperty IsShowByDbClickProperty
            = DependencyProperty.RegisterAttached("IsShowByDbClick", typeof(bool), typeof(ImageWindow),
            new PropertyMetadata(false, IsShowByDbClickPropertyChanged));
        public static bool GetIsShowByDbClick(Image obj)
        {
            return (bool)obj.GetValue(ImageWindow.IsShowByDbClickProperty);
        }

        public static void SetIsShowByDbClick(Image obj, bool value)
        {
            obj.SetValue(ImageWindow.IsShowByDbClickProperty, value);
        }

        /// <summary>
        /// The window becomes the latest one on Loaded and not in the constructor, so a window that
        /// is created but never shown is not closed by the next Show.
        /// </summary>
        public ImageWindow()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(ImageWindow_Loaded);
        }

        void ImageWindow_Loaded(object sender, RoutedEventArgs e)
        {
            LastestOpenedWindow = this;
        }

        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void Show(string imagePath)
        {
            if (LastestOpenedWindow != null)
            {
                LastestOpenedWindow.Close();
            }

            // CacheOption OnLoad reads the whole image during EndInit so the source is not kept
            // open, and Freeze makes the bitmap read-only.
            BitmapImage bi3 = new BitmapImage();
            bi3.BeginInit();
            bi3.UriSource = new Uri(imagePath, UriKind.RelativeOrAbsolute);
            bi3.CacheOption = BitmapCacheOption.OnLoad;
            bi3.EndInit();
            bi3.Freeze();
            this.Show(bi3);
        }

        public void Show(ImageSource imageSource)
        {
            if (LastestOpenedWindow != null)
            {
                LastestOpenedWindow.Close();
            }

            this.Image_Content.Source = imageSource.Clone();
            this.Image_Content.Height = imageSource.Height;
            this.Image_Content.Width = imageSource.Width;
            int defaultWidth = 600;
            int defaultHeight = 400;
            // The window is at least 600 by 400 and grows on each side to fit the picture: a 300
            // by 200 image gets 600 by 400, and an 800 by 300 image gets 800 by 400.
            if (imageSource.Width < defaultWidth && imageSource.Height < defaultHeight)
            {
                this.Height = defaultHeight;
                this.Width = defaultWidth;
            }
            else
            {
                this.Height = imageSource.Height > defaultHeight ? imageSource.Height : defaultHeight;
                this.Width = imageSource.Width > defaultWidth ? imageSource.Width : defaultWidth;
            }

            base.Show();
            this.Activate();
            // Topmost is set and then cleared once the dispatcher is idle, which lifts the new
            // window above others without keeping it there.
            this.Topmost = true;
            this.Dispatcher.BeginInvoke(new Action(() => this.Topmost = false), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Clearing the static field keeps a later Show from reaching back to this closed
            // window.
            LastestOpenedWindow = null;
            this.Loaded -= new RoutedEventHandler(ImageWindow_Loaded);
            base.OnClosed(e);
        }

        private static void IsShowByDbClickPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool val = (bool)e.NewValue;
            Image ele = (Image)d;

            // Removing first keeps the handler attached at most once even when true is set
            // repeatedly, and setting false leaves it removed.
            ele.RemoveHandler(Image.MouseLeftButtonDownEvent, new MouseButtonEventHandler(AttachedImage_MouseLeftButtonDown));

            if (val)
            {
                ele.AddHandler(Image.MouseLeftButtonDownEvent, new MouseButtonEventHandler(AttachedImage_MouseLeftButtonDown));
            }
        }

        private static void AttachedImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                Image img = (Image)sender;
                // An image loaded from a URI is reopened from that URI as it was given. Any other
                // source is shown directly.
                if (img.Source is System.Windows.Media.Imaging.BitmapImage && ((System.Windows.Media.Imaging.BitmapImage)img.Source).UriSource != null)
                {
                    // OriginalString is the text the Uri was built from, which Show(string) parses
                    // again.
                    var fullPath = ((System.Windows.Media.Imaging.BitmapImage)img.Source).UriSource.OriginalString;
                    var lookWindow = new ImageWindow();
                    lookWindow.Show(fullPath);
                }
                else
                {
                    var lookWindow = new ImageWindow();
                    lookWindow.Show(img.Source);
                }
            }
        }


        private void Image_Content_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The cast requires RenderTransform to be a TransformGroup, and without a
            // ScaleTransform child the wheel does nothing.
            TransformGroup tfGroup = (TransformGroup)this.Image_Content.RenderTransform;
            var tf = tfGroup.Children.FirstOrDefault(x => x is ScaleTransform);
            if (tf != null)
            {
                ScaleTransform scaleTransform = (ScaleTransform)tf;
                // Each notch changes both axes by 0.2, and a step is skipped unless both results
                // stay above 0.1: at 0.3, scrolling down is refused.
                double delta = e.Delta > 0 ? 0.2 : -0.2;
                if (scaleTransform.ScaleX + delta > 0.1 && scaleTransform.ScaleY + delta > 0.1)
                {
                    scaleTransform.ScaleX = scaleTransform.ScaleX + delta;
                    scaleTransform.ScaleY = scaleTransform.ScaleY + delta;
                }
            }
        }

        private void Btn_Download_Click(object sender, RoutedEventArgs e)
        {
            // Only a BitmapSource can be encoded, so for any other ImageSource the button does
            // nothing.
            if (this.Image_Content.Source is BitmapSource)
            {
                var bmpSource = ((BitmapSource)this.Image_Content.Source).Clone();
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Filter = "PNG Image|*.png|JPeg Image|*.jpg|Gif Image|*.gif";
                dialog.Title = "Save captured image";
                if (dialog.ShowDialog() == true)
                {
                    using (var fileStream = new FileStream(dialog.FileName, FileMode.Create, FileAccess.ReadWrite))
                    {
                        // FilterIndex is 1-based and follows the filter string, so 1 is PNG, 2 is
                        // JPEG and 3 is GIF; the encoder comes from this choice and not from the
                        // typed extension.
                        switch (dialog.FilterIndex)
                        {
                            case 1:
                                PngBitmapEncoder pngBitmapEncoder = new PngBitmapEncoder(); //声明png图片编码器，还有Bmp、jpg等
                                pngBitmapEncoder.Frames.Add(BitmapFrame.Create(bmpSource)); //将要保存的图片放入编码器的图片列表
                                pngBitmapEncoder.Save(fileStream); //以FileStream形式保存图片
                                break;
                            case 2:
                                JpegBitmapEncoder jpegBitmapEncoder = new JpegBitmapEncoder(); //声明jpg图片编码器
                                jpegBitmapEncoder.Frames.Add(BitmapFrame.Create(bmpSource)); //将要保存的图片放入编码器的图片列表
                                jpegBitmapEncoder.Save(fileStream); //以FileStream形式保存图片
                                break;
                            case 3:
                                GifBitmapEncoder gifBitmapEncoder = new GifBitmapEncoder(); //声明gif图片编码器
                                gifBitmapEncoder.Frames.Add(BitmapFrame.Create(bmpSource)); //将要保存的图片放入编码器的图片列表
                                gifBitmapEncoder.Save(fileStream); //以FileStream形式保存图片
                                break;
                        }
                    }
                }
            }
        }

        private void Btn_Rotate_Click(object sender, RoutedEventArgs e)
        {
            TransformGroup tfGroup = (TransformGroup)this.Image_Content.RenderTransform;
            var tf = tfGroup.Children.FirstOrDefault(x => x is RotateTransform);
            if (tf != null)
            {
                RotateTransform rotateTransform = (RotateTransform)tf;
                // The angle grows by 90 on each click and is never wrapped, so four clicks add
                // 360.
                rotateTransform.Angle = rotateTransform.Angle + 90;
            }
        }

    }
}
