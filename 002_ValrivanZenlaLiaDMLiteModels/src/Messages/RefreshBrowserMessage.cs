/*
 * Message to refresh a browser named by id, with a flag for whether to bypass the cache.
 */
namespace Valrivan.ZenlaLia.DM_Lite.Models.Messages
{
    public class RefreshBrowserMessage
    {
        public string BrowserId
        {
            get;
            private set;
        }

        public bool IgnoreCache
        {
            get;
            private set;
        }

        public RefreshBrowserMessage(string browserId, bool ignoreCache)
        {
            BrowserId = browserId;
            IgnoreCache = ignoreCache;
        }
    }
}
