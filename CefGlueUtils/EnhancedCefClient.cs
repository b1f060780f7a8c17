/*
 * The client creates one handler object per callback kind (load, life span, request, download) in
 * its constructor and hands the same object back each time the engine asks for it. Each handler
 * keeps a reference to its owning client and turns its callback into one of the client's events
 * through the shared Raise helper, so every event has the client as sender. Process messages are
 * handled by the client itself. Replies to the engine come back through the event data: the
 * pop-up's Handled flag and the proxy sign-in callback.
 */
using System;
using Xilium.CefGlue;
using Xilium.CefGlue.WindowsForms;

namespace Valrivan.ZenlaLia.Utils.CefGlue
{
    /// <summary>
    /// The client of one browser: passes what the engine tells it on as events, on the thread the
    /// engine calls it.
    /// </summary>
    public class EnhancedCefClient : CefClient
    {
        /// <summary>
        /// Created once and returned on every Get...Handler call, so the engine always talks to the
        /// same four objects for this client.
        /// </summary>
        private readonly LoadHandler _loadHandler;
        private readonly LifeSpanHandler _lifeSpanHandler;
        private readonly RequestHandler _requestHandler;
        private readonly DownloadHandler _downloadHandler;

        /// <summary>
        /// The handlers receive `this` before construction finishes, but they only store it; the
        /// event delegates are read at callback time, so subscribers added after construction are
        /// still reached.
        /// </summary>
        public EnhancedCefClient()
        {
            _loadHandler = new LoadHandler(this);
            _lifeSpanHandler = new LifeSpanHandler(this);
            _requestHandler = new RequestHandler(this);
            _downloadHandler = new DownloadHandler(this);
        }

        /// <summary>
        /// A message from the page (render process) to the browser process.
        /// </summary>
        public event EventHandler<ProcessMessageReceivedEventArgs> ProcessMessageReceived;

        public event EventHandler<LoadStartEventArgs> LoadStart;

        public event EventHandler<LoadEndEventArgs> LoadEnd;

        public event EventHandler<LoadErrorEventArgs> LoadError;

        /// <summary>
        /// A handler sets Handled to cancel the engine's own pop-up window.
        /// </summary>
        public event EventHandler<BeforePopupEventArgs> BeforePopup;

        /// <summary>
        /// The request waits until a handler continues the callback.
        /// </summary>
        public event EventHandler<RequestProxyAuthEventArgs> RequestProxyAuth;

        public event EventHandler<OnBeforeDownloadEventArgs> BeforeDownload;

        protected override CefLoadHandler GetLoadHandler()
        {
            return _loadHandler;
        }

        protected override CefLifeSpanHandler GetLifeSpanHandler()
        {
            return _lifeSpanHandler;
        }

        protected override CefRequestHandler GetRequestHandler()
        {
            return _requestHandler;
        }

        protected override CefDownloadHandler GetDownloadHandler()
        {
            return _downloadHandler;
        }

        /// <summary>
        /// True tells the engine the message was taken; with no subscriber false is returned so it
        /// counts as unhandled.
        /// </summary>
        protected override bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
        {
            // Copying the delegate to a local before the null check means an unsubscribe on
            // another thread between check and call cannot leave a null to invoke.
            var handler = ProcessMessageReceived;
            if (handler == null)
            {
                return false;
            }
            handler(this, new ProcessMessageReceivedEventArgs(message));
            return true;
        }

        /// <summary>
        /// Takes the delegate value the caller already read, so the null check and the call use one
        /// snapshot; nested handlers can read the client's events as delegates because nested types
        /// share the outer type's access.
        /// </summary>
        private void Raise<T>(EventHandler<T> handler, T e)
        {
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private class LoadHandler : CefLoadHandler
        {
            private readonly EnhancedCefClient _client;

            public LoadHandler(EnhancedCefClient client)
            {
                _client = client;
            }

            protected override void OnLoadStart(CefBrowser browser, CefFrame frame)
            {
                _client.Raise(_client.LoadStart, new LoadStartEventArgs(frame));
            }

            protected override void OnLoadEnd(CefBrowser browser, CefFrame frame)
            {
                _client.Raise(_client.LoadEnd, new LoadEndEventArgs(frame));
            }

            protected override void OnLoadError(CefBrowser browser, CefFrame frame, CefErrorCode errorCode, string errorText, string failedUrl)
            {
                _client.Raise(_client.LoadError, new LoadErrorEventArgs(frame, errorCode, errorText, failedUrl));
            }
        }

        private class LifeSpanHandler : CefLifeSpanHandler
        {
            private readonly EnhancedCefClient _client;

            public LifeSpanHandler(EnhancedCefClient client)
            {
                _client = client;
            }

            protected override bool OnBeforePopup(CefBrowser browser, CefFrame frame, string targetUrl, string targetFrameName, CefWindowOpenDisposition targetDisposition, bool userGesture, CefPopupFeatures popupFeatures, CefWindowInfo windowInfo, ref CefClient client, CefBrowserSettings settings, ref bool noJavascriptAccess)
            {
                // Subscribers run synchronously before the return, so Handled is read only after
                // the last of them. windowInfo, client and settings are passed to no subscriber
                // and stay as the engine gave them.
                var e = new BeforePopupEventArgs(targetUrl, targetFrameName);
                _client.Raise(_client.BeforePopup, e);
                return e.Handled;
            }
        }

        private class RequestHandler : CefRequestHandler
        {
            private readonly EnhancedCefClient _client;

            public RequestHandler(EnhancedCefClient client)
            {
                _client = client;
            }

            /// <summary>
            /// Only a proxy's sign-in is answered; any other is cancelled.
            /// </summary>
            protected override bool GetAuthCredentials(CefBrowser browser, CefFrame frame, bool isProxy, string host, int port, string realm, string scheme, CefAuthCallback callback)
            {
                // Host, port, realm and scheme are not passed on, so a subscriber cannot tell
                // which proxy asked; with no subscriber false is returned at once rather than
                // leaving the request waiting.
                var handler = _client.RequestProxyAuth;
                if (!isProxy || handler == null)
                {
                    return false;
                }
                handler(_client, new RequestProxyAuthEventArgs(callback));
                return true;
            }
        }

        private class DownloadHandler : CefDownloadHandler
        {
            private readonly EnhancedCefClient _client;

            public DownloadHandler(EnhancedCefClient client)
            {
                _client = client;
            }

            /// <summary>
            /// The callback is not continued, so the download is not taken.
            /// </summary>
            protected override void OnBeforeDownload(CefBrowser browser, CefDownloadItem downloadItem, string suggestedName, CefBeforeDownloadCallback callback)
            {
                // The event data carries nothing from downloadItem, suggestedName or callback, so
                // subscribers learn only that a download was offered.
                _client.Raise(_client.BeforeDownload, new OnBeforeDownloadEventArgs());
            }
        }
    }
}
