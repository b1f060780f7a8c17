/*
 * Message to resize a browser window named by id, with width and height as doubles; no range is
 * checked, so zero or negative sizes pass through.
 */
namespace Valrivan.ZenlaLia.DM_Lite.Models.Messages
{
    public class ResizeBrowserWindowMessage
    {
        public string BrowserId
        {
            get;
            private set;
        }

        public double Width
        {
            get;
            private set;
        }

        public double Height
        {
            get;
            private set;
        }

        public ResizeBrowserWindowMessage(string browserId, double width, double height)
        {
            BrowserId = browserId;
            Width = width;
            Height = height;
        }
    }
}
