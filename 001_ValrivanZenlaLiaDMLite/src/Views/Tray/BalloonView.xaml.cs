/*
 * Renders a tray balloon from a request message. On load, the HTML body is converted to XAML, its
 * images are swapped for the CurlImage control, and the result becomes a styled FlowDocument above
 * the request's buttons. A button click builds a JavaScript call from the request id, the button's
 * Tag and the request data, sends it to the browser named in the request, then asks for the
 * balloon to close; the close button only sends the close request. Both go through the default
 * Messenger.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Valrivan.ZenlaLia.DM_Lite.Models.Messages;
using Valrivan.ZenlaLia.Utils.Document;
using Valrivan.ZenlaLia.Utils.Helpers;
using System.Xml.Linq;
using GalaSoft.MvvmLight.Messaging;
using Valrivan.ZenlaLia.DM_Lite.Providers;
using Valrivan.ZenlaLia.DM_Lite.Services;
using log4net;

namespace Valrivan.ZenlaLia.DM_Lite.Views.Tray
{
    /// <summary>
    /// BalloonView.xaml 的交互逻辑
    /// </summary>
    public partial class BalloonView : UserControl
    {   
        /// <summary>
        /// Supplies the title, HTML body, buttons, target browser id, request id and extra data
        /// used in the response.
        /// </summary>
        private readonly BalloonRequestMessage _info;
        private readonly LoggerAdapter _logger = new LoggerAdapter(LogManager.GetLogger(typeof(BalloonView)));
        private readonly HttpService _httpService = HttpService.Instance;
        private readonly JsFuncGeneratorService _jsFuncGeneratorService = JsFuncGeneratorService.Instance;

        public BalloonView(BalloonRequestMessage info)
        {
            _info = info;
            
            InitializeComponent();
            this.Loaded += BalloonView_Loaded;
            this.Unloaded += BalloonView_Unloaded;
        }

        private void BalloonView_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void BalloonView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _logger.LogMethodEnter();
                Text_Title.Text = _info.Title;
                XElement rootEle = HtmlToDocumentConverter.ToDocument(_info.HtmlContent, HtmlToDocumentOutput.Xaml);
                // Runs before the XML is turned into a FlowDocument so the renamed elements are
                // built as CurlImage controls.
                ReplaceImageWithCurlImage(rootEle);

                Document_content.Document = XamlHelper.ConvertXmlToObject<FlowDocument>(rootEle);
                // Block line height with 15 gives every line the same fixed height regardless of
                // its font size.
                Document_content.Document.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
                Document_content.Document.LineHeight = 15;
                // The comma-separated names form a fallback list, so the second font is used when
                // the first is not installed.
                Document_content.Document.FontFamily = new System.Windows.Media.FontFamily("微软雅黑,SimSun");
                Document_content.Document.Background = Brushes.Transparent;
                Document_content.Document.PagePadding = new Thickness(15, 8, 15, 8);

                ItemsControl_Buttons.ItemsSource = _info.Buttons;
            }
            catch (Exception ex)
            {
                _logger.LogMethodException(ex);
                // A failure in conversion or styling is logged and reported, leaving the balloon
                // with whatever was set before the error.
                _httpService.PushError(ex, "BalloonView.BalloonView_Loaded", true);
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }

        private void ReplaceImageWithCurlImage(XElement element)
        {
            System.Xml.Linq.XNamespace ns = element.GetDefaultNamespace();
            System.Xml.Linq.XNamespace xNamesSpace = "clr-namespace:Valrivan.ZenlaLia.DM_Lite.Controls;assembly=DM-Lite";
            // Declares a fixed liteControl prefix on the root for the control namespace used by
            // the renamed elements.
            var attr = new System.Xml.Linq.XAttribute(System.Xml.Linq.XNamespace.Xmlns + "liteControl",xNamesSpace.NamespaceName);
            element.Add(attr);
            // Only Image elements in the document's default namespace are matched; renaming keeps
            // their attributes and children.
            var imageElements = element.Descendants( ns+ "Image");
            foreach (var imageElement in imageElements)
            {
                imageElement.Name = xNamesSpace +"CurlImage";
            }
        }
        

        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            _logger.LogMethodEnter();
            CloseBalloonMessage msg = new CloseBalloonMessage();
            Messenger.Default.Send(msg);
            _logger.LogMethodExit();


        }

        private void Btn_balloon_response(object sender, RoutedEventArgs e)
        {
            _logger.LogMethodEnter();
            System.Windows.Controls.Button btn = sender as System.Windows.Controls.Button;
            string btnData = string.Empty;
            // A button without a Tag sends an empty string as its data.
            if (btn.Tag!=null)
            {
                btnData = btn.Tag.ToString();
            }
            string jsFunc = _jsFuncGeneratorService.BalloonResponse(_info.RequestId, btnData, _info.Data);
            ExecBrowserJsMessage msg = new ExecBrowserJsMessage(_info.BrowserId, jsFunc);
            Messenger.Default.Send(msg);

            // The response goes out before the close request, so the page receives the click even
            // though the balloon then closes.
            CloseBalloonMessage msg2 = new CloseBalloonMessage();
            Messenger.Default.Send(msg2);

            _logger.LogMethodExit();

        }
    }
}
