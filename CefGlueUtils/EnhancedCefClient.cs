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
        private readonly LoadHandler _loadHandler;

        public EnhancedCefClient()
        {
            _loadHandler = new LoadHandler(this);
        }

        /// <summary>
        /// A message from the page (render process) to the browser process.
        /// </summary>
        public event EventHandler<ProcessMessageReceivedEventArgs> ProcessMessageReceived;

        public event EventHandler<LoadStartEventArgs> LoadStart;

        public event EventHandler<LoadEndEventArgs> LoadEnd;

        protected override CefLoadHandler GetLoadHandler()
        {
            return _loadHandler;
        }

        protected override bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
        {
            var handler = ProcessMessageReceived;
            if (handler == null)
            {
                return false;
            }
            handler(this, new ProcessMessageReceivedEventArgs(message));
            return true;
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
                var handler = _client.LoadStart;
                if (handler != null)
                {
                    handler(_client, new LoadStartEventArgs(frame));
                }
            }

            protected override void OnLoadEnd(CefBrowser browser, CefFrame frame)
            {
                var handler = _client.LoadEnd;
                if (handler != null)
                {
                    handler(_client, new LoadEndEventArgs(frame));
                }
            }
        }
    }
}
