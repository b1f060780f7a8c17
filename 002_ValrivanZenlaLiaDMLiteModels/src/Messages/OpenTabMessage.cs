/*
 * Message to open a tab, naming a browser by id plus a tab title and URL, all fixed at
 * construction.
 */
namespace Valrivan.ZenlaLia.DM_Lite.Models.Messages
{
    public class OpenTabMessage
    {
        public string BrowserId
        {
            get;
            private set;
        }

        public string Title
        {
            get;
            private set;
        }

        public string Url
        {
            get;
            private set;
        }

        public OpenTabMessage(string browserId, string title, string url)
        {
            BrowserId = browserId;
            Title = title;
            Url = url;
        }
    }
}
