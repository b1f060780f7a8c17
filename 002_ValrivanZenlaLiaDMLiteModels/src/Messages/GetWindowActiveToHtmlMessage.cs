/*
 * Request about one browser's window activity, with a request id alongside; the parameter is
 * spelled browerId.
 */
namespace Valrivan.ZenlaLia.DM_Lite.Models.Messages
{
    public class GetWindowActiveToHtmlMessage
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

        public GetWindowActiveToHtmlMessage(string browerId,string requestId)
        {
            BrowserId = browerId;
            RequestId = requestId;
        }
    }
}
