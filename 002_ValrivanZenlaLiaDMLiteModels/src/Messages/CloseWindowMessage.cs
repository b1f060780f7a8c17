/*
 * Message naming by id the browser whose window is to close.
 */
namespace Valrivan.ZenlaLia.DM_Lite.Models.Messages
{
    public class CloseWindowMessage
    {
        public string BrowserId
        {
            get;
            private set;
        }

        public CloseWindowMessage(string browserId)
        {
            BrowserId = browserId;
        }
    }
}
