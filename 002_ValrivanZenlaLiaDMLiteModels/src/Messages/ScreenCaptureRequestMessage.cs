/*
 * Screen capture request from a browser, with a request id, a flag to hide the current browser,
 * and thumbnail options. The thumbnail limits are stored whatever HasThumb says, with no range
 * check.
 */
namespace Valrivan.ZenlaLia.DM_Lite.Models.Messages
{
    public class ScreenCaptureRequestMessage
    {
        public string BrowserId
        {
            get;
            private set;
        }

        public string RequestId
        {
            get;
            private set;
        }

        /// <summary>
        /// The constructor takes these in the order hide, has-thumb, max width, max height.
        /// </summary>
        public bool IsHideCurrentBrowser
        {
            get;
            private set;
        }

        public bool HasThumb
        {
            get;
            private set;
        }

        public double ThumbMaxWidth
        {
            get;
            private set;
        }

        public double ThumbMaxHeight
        {
            get;
            private set;
        }

        public ScreenCaptureRequestMessage(string browserId, string requestId, bool isHideCurrentBrowser, bool hasThumb, double thumbMaxWidth, double thumbMaxHeight)
        {
            BrowserId = browserId;
            RequestId = requestId;
            IsHideCurrentBrowser = isHideCurrentBrowser;
            HasThumb = hasThumb;
            ThumbMaxWidth = thumbMaxWidth;
            ThumbMaxHeight = thumbMaxHeight;
        }
    }
}
