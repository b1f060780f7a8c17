/*
 * Message naming a browser by id along with a script function text for it.
 */
namespace Valrivan.ZenlaLia.DM_Lite.Models.Messages
{
    public class ExecBrowserJsMessage
    {
        public string BrowserId
        {
            get;
            private set;
        }

        public string ExecJsFunc
        {
            get;
            private set;
        }

        public ExecBrowserJsMessage(string browserId, string execJsFunc)
        {
            BrowserId = browserId;
            ExecJsFunc = execJsFunc;
        }
    }
}
