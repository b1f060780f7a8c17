/*
 * Event data for the CEF client's events: a received process message, the proxy sign-in callback,
 * and an empty marker for a download offer. Each value is set once in its constructor and only
 * read afterward.
 */
using System;
using Xilium.CefGlue;

namespace Valrivan.ZenlaLia.Utils.CefGlue
{
    public class ProcessMessageReceivedEventArgs : EventArgs
    {
        public ProcessMessageReceivedEventArgs(CefProcessMessage message)
        {
            Message = message;
        }

        public CefProcessMessage Message { get; private set; }
    }

    public class RequestProxyAuthEventArgs : EventArgs
    {
        public RequestProxyAuthEventArgs(CefAuthCallback callback)
        {
            Callback = callback;
        }

        /// <summary>
        /// Continue with the proxy user name and password.
        /// </summary>
        public CefAuthCallback Callback { get; private set; }
    }

    public class OnBeforeDownloadEventArgs : EventArgs
    {
    }
}
