using System;
using Xilium.CefGlue;

namespace Valrivan.ZenlaLia.Utils.CefGlue
{
    public class ProcessMessageReceivedEventArgs : EventArgs
    {
        public ProcessMessageReceivedEventArgs(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
        {
            Browser = browser;
            SourceProcess = sourceProcess;
            Message = message;
        }

        /// <summary>
        /// The browser whose page sent the message.
        /// </summary>
        public CefBrowser Browser { get; private set; }

        public CefProcessId SourceProcess { get; private set; }

        public CefProcessMessage Message { get; private set; }
    }

    public class RequestProxyAuthEventArgs : EventArgs
    {
        public RequestProxyAuthEventArgs(CefAuthCallback callback)
        {
            Callback = callback;
        }

        /// <summary>
        /// Continue with the proxy user name and password, or Cancel.
        /// </summary>
        public CefAuthCallback Callback { get; private set; }
    }

    public class OnBeforeDownloadEventArgs : EventArgs
    {
    }
}
