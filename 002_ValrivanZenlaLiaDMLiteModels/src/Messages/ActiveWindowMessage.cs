/*
 * Message naming one browser by id for window activation.
 */
namespace Valrivan.ZenlaLia.DM_Lite.Models.Messages
{
    public class ActiveWindowMessage
    {
        public string BrowserId
        {
            get;
            private set;
        }

        public ActiveWindowMessage(string browserId)
        {
            BrowserId = browserId;
        }
    }
}
