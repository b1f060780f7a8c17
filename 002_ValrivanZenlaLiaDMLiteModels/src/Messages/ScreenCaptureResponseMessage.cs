/*
 * Screen capture reply naming a browser by id and carrying the image as a Base64 string.
 */
namespace Valrivan.ZenlaLia.DM_Lite.Models.Messages
{
    public class ScreenCaptureResponseMessage
    {
        public string BrowserId
        {
            get;
            private set;
        }

        public string Base64ImageStr
        {
            get;
            private set;
        }

        public ScreenCaptureResponseMessage(string browserId, string base64ImageStr)
        {
            BrowserId = browserId;
            Base64ImageStr = base64ImageStr;
        }
    }
}
