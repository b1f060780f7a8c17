/*
 * The element owns one client and one CefBrowser built from it, and subscribes to all seven client
 * events before the browser is created. Each client handler re-raises through the element's own
 * Raise, so subscribers see the element as sender. A new Url reaches the browser only through the
 * dependency property's change callback, which loads it in the main frame. CleanUp detaches every
 * subscription before closing the browser; the remaining methods delegate straight to the browser,
 * its main frame or its host.
 */
using System;
using System.Windows;
using Valrivan.ZenlaLia.Utils.CefGlue.Callbacks;
using Xilium.CefGlue;
using Xilium.CefGlue.WindowsForms;

namespace Valrivan.ZenlaLia.Utils.CefGlue
{
    /// <summary>
    /// A WPF element hosting one CEF browser, made with its own EnhancedCefClient: setting Url
    /// loads the page, and the client's messages, load, pop-up, proxy sign-in and download events
    /// are raised here with this element as sender, on the thread CEF calls them (not the UI thread).
    /// </summary>
    public class EnhancedWinformCefBrowser : FrameworkElement
    {
        /// <summary>
        /// Setting the same value again raises no change callback in WPF, so assigning the current
        /// Url does not reload; use ReloadBrowser for that.
        /// </summary>
        public static readonly DependencyProperty UrlProperty = DependencyProperty.Register(
            "Url",
            typeof(string),
            typeof(EnhancedWinformCefBrowser),
            new PropertyMetadata(null, UrlPropertyChangedCallback));

        /// <summary>
        /// Initialized inline so it exists before the constructor body subscribes to it and passes
        /// it to the browser.
        /// </summary>
        private readonly EnhancedCefClient _client = new EnhancedCefClient();
        private readonly CefBrowser _browser;

        public EnhancedWinformCefBrowser()
        {
            _client.ProcessMessageReceived += Client_ProcessMessageReceived;
            _client.LoadStart += Client_LoadStart;
            _client.LoadEnd += Client_LoadEnd;
            _client.LoadError += Client_LoadError;
            _client.BeforePopup += Client_BeforePopup;
            _client.RequestProxyAuth += Client_RequestProxyAuth;
            _client.BeforeDownload += Client_BeforeDownload;
            // Created last, after every subscription, so any event the client raises once the
            // browser exists is already forwarded.
            _browser = new CefBrowser(_client);
        }

        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }

        public event EventHandler<ProcessMessageReceivedEventArgs> OnProcessMessageReceived;

        public event EventHandler<RequestProxyAuthEventArgs> RequestProxyAuth;

        public event EventHandler<LoadErrorEventArgs> LoadError;

        public event EventHandler<LoadStartEventArgs> LoadStart;

        public event EventHandler<LoadEndEventArgs> LoadEnd;

        public event EventHandler<BeforePopupEventArgs> BeforePopup;

        public event EventHandler<OnBeforeDownloadEventArgs> OnBeforeDownload;

        /// <summary>
        /// Deletes every cookie; the callback gets null on success or the failure, on a CEF thread.
        /// </summary>
        public static void ClearAllCookies(Action<Exception> callback)
        {
            try
            {
                // The completion callback runs only if DeleteCookies accepts the request; a false
                // return is reported here instead, so the caller hears back on completion, refusal
                // or exception.
                var deleting = CefCookieManager.GetGlobal(null)
                    .DeleteCookies(string.Empty, string.Empty, new ActCefCompletionCallback(() => callback(null)));
                if (!deleting)
                {
                    callback(new Exception("CEF refused to delete the cookies."));
                }
            }
            catch (Exception ex)
            {
                // Exceptions from GetGlobal or DeleteCookies go to the callback on the calling
                // thread rather than being thrown to the caller.
                callback(ex);
            }
        }

        /// <summary>
        /// Closes the browser; this element raises nothing more.
        /// </summary>
        public void CleanUp()
        {
            // Unsubscribing before closing means events the engine raises while the browser shuts
            // down reach no subscriber of this element.
            _client.ProcessMessageReceived -= Client_ProcessMessageReceived;
            _client.LoadStart -= Client_LoadStart;
            _client.LoadEnd -= Client_LoadEnd;
            _client.LoadError -= Client_LoadError;
            _client.BeforePopup -= Client_BeforePopup;
            _client.RequestProxyAuth -= Client_RequestProxyAuth;
            _client.BeforeDownload -= Client_BeforeDownload;
            _browser.GetHost().CloseBrowser(true);
        }

        public void ReloadBrowser()
        {
            _browser.Reload();
        }

        public void ReloadBrowserIgnoreCache()
        {
            _browser.ReloadIgnoreCache();
        }

        public void ExecuteJavaScript(string code)
        {
            var frame = _browser.GetMainFrame();
            frame.ExecuteJavaScript(code, frame.Url, 0);
        }

        /// <summary>
        /// CEF's zoom level: 0 is 100%, each step is 20% more or less.
        /// </summary>
        public void SetZoomLevel(double level)
        {
            _browser.GetHost().SetZoomLevel(level);
        }

        public int GetCefBrowserIdentifier()
        {
            return _browser.Identifier;
        }

        public void OpenDevTool()
        {
            _browser.GetHost().ShowDevTools();
        }

        public string GetCurrentBrowserUrl()
        {
            // Read live from the main frame, so after redirects or links followed inside the page
            // it can differ from Url, which only callers write.
            return _browser.GetMainFrame().Url;
        }

        private static void UrlPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The `as` cast and the blank check mean clearing Url or setting whitespace leaves the
            // current page loaded rather than navigating.
            var url = e.NewValue as string;
            if (!string.IsNullOrWhiteSpace(url))
            {
                ((EnhancedWinformCefBrowser)d)._browser.GetMainFrame().LoadUrl(url);
            }
        }

        private void Client_ProcessMessageReceived(object sender, ProcessMessageReceivedEventArgs e)
        {
            Raise(OnProcessMessageReceived, e);
        }

        private void Client_LoadStart(object sender, LoadStartEventArgs e)
        {
            Raise(LoadStart, e);
        }

        private void Client_LoadEnd(object sender, LoadEndEventArgs e)
        {
            Raise(LoadEnd, e);
        }

        private void Client_LoadError(object sender, LoadErrorEventArgs e)
        {
            Raise(LoadError, e);
        }

        private void Client_BeforePopup(object sender, BeforePopupEventArgs e)
        {
            Raise(BeforePopup, e);
        }

        private void Client_RequestProxyAuth(object sender, RequestProxyAuthEventArgs e)
        {
            Raise(RequestProxyAuth, e);
        }

        private void Client_BeforeDownload(object sender, OnBeforeDownloadEventArgs e)
        {
            Raise(OnBeforeDownload, e);
        }

        /// <summary>
        /// Sender is this element, not the client, so subscribers never see the inner client.
        /// </summary>
        private void Raise<T>(EventHandler<T> handler, T e)
        {
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
