/*
 * Message naming a browser by id with a flag for flashing its window, carried as given.
 */
namespace Valrivan.ZenlaLia.DM_Lite.Models.Messages
{
    public class FlashWindowMessage
    {
        public string BrowserId
        {
            get;
            private set;
        }

        public bool IsFlash
        {
            get;
            private set;
        }

        public FlashWindowMessage(string browserId, bool isFlash)
        {
            BrowserId = browserId;
            IsFlash = isFlash;
        }
    }
}
