// Stand-in for Xilium.CefGlue (the .NET binding of the CEF browser engine, not served): a browser
// with one main frame and no rendering. It is made with the CefClient that receives its events
// (the engine makes browsers for a client); loading a URL fetches nothing, it records the URL,
// makes the frame's V8 context and tells the app's render-process handler and the client's load
// handler. A message sent to the browser process reaches the client in this same process.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Xilium.CefGlue
{
    public sealed class CefBrowser
    {
        private static int _lastIdentifier;
        private readonly CefFrame _mainFrame;
        private readonly CefBrowserHost _host;
        private CefClient _client;

        /// <summary>
        /// Stand-in only: what the engine does when a client's browser is created. Identifiers
        /// start at 1 and are unique in the process.
        /// </summary>
        public CefBrowser(CefClient client)
        {
            _client = client;
            Identifier = Interlocked.Increment(ref _lastIdentifier);
            _mainFrame = new CefFrame(this);
            _host = new CefBrowserHost(this);
        }

        public int Identifier { get; private set; }

        internal CefClient Client
        {
            get { return _client; }
        }

        public CefFrame GetMainFrame()
        {
            return _mainFrame;
        }

        public CefBrowserHost GetHost()
        {
            return _host;
        }

        public void Reload()
        {
            if (!string.IsNullOrEmpty(_mainFrame.Url))
            {
                _mainFrame.LoadUrl(_mainFrame.Url);
            }
        }

        /// <summary>
        /// Nothing is cached here, so this is Reload.
        /// </summary>
        public void ReloadIgnoreCache()
        {
            Reload();
        }

        /// <summary>
        /// Only the browser process is a target: the client gets a copy of the message (as it would
        /// across processes) with the renderer as its source, before this returns. False when the
        /// browser is closed or the target is not the browser process.
        /// </summary>
        public bool SendProcessMessage(CefProcessId target, CefProcessMessage message)
        {
            var client = _client;
            if (target != CefProcessId.Browser || client == null)
            {
                return false;
            }

            client.InvokeOnProcessMessageReceived(this, CefProcessId.Renderer, message.Copy());
            return true;
        }

        internal void Close()
        {
            _client = null;
        }
    }

    public sealed class CefBrowserHost
    {
        private readonly CefBrowser _browser;

        internal CefBrowserHost(CefBrowser browser)
        {
            _browser = browser;
        }

        /// <summary>
        /// Nothing is drawn, so there is nothing to zoom.
        /// </summary>
        public void SetZoomLevel(double level)
        {
        }

        /// <summary>
        /// There is no engine to inspect, so no developer tools open.
        /// </summary>
        public void ShowDevTools()
        {
        }

        /// <summary>
        /// The browser's client gets nothing more from it.
        /// </summary>
        public void CloseBrowser(bool forceClose)
        {
            _browser.Close();
        }
    }

    public sealed class CefFrame
    {
        private readonly CefBrowser _browser;
        private CefV8Context _v8Context;

        internal CefFrame(CefBrowser browser)
        {
            _browser = browser;
        }

        /// <summary>
        /// A stand-in browser has only its main frame.
        /// </summary>
        public bool IsMain
        {
            get { return true; }
        }

        public string Url { get; private set; }

        /// <summary>
        /// Stand-in for a navigation: records the URL, then in the engine's order tells the
        /// client's load handler the load started, makes a new V8 context (an empty global object)
        /// and hands it to the render-process handler of the app given to CefRuntime.Initialize
        /// (OnContextCreated), then tells the load handler the load ended.
        /// </summary>
        public void LoadUrl(string url)
        {
            Url = url;
            var client = _browser.Client;
            var loadHandler = client != null ? client.InvokeGetLoadHandler() : null;
            if (loadHandler != null)
            {
                loadHandler.InvokeOnLoadStart(_browser, this);
            }

            _v8Context = new CefV8Context(_browser);
            var app = CefRuntime.App;
            var renderProcessHandler = app != null ? app.InvokeGetRenderProcessHandler() : null;
            if (renderProcessHandler != null)
            {
                renderProcessHandler.InvokeOnContextCreated(_browser, this, _v8Context);
            }

            if (loadHandler != null)
            {
                loadHandler.InvokeOnLoadEnd(_browser, this);
            }
        }

        /// <summary>
        /// The context made by the last LoadUrl; null before any.
        /// </summary>
        public CefV8Context GetV8Context()
        {
            return _v8Context;
        }

        /// <summary>
        /// Nothing is fetched, so the source handed to the visitor is empty.
        /// </summary>
        public void GetSource(CefStringVisitor visitor)
        {
            visitor.InvokeVisit(string.Empty);
        }

        /// <summary>
        /// There is no script engine: the code is not run.
        /// </summary>
        public void ExecuteJavaScript(string code, string url, int line)
        {
        }
    }

    public enum CefProcessId
    {
        Browser,
        Renderer,
    }

    public sealed class CefProcessMessage : IDisposable
    {
        private CefProcessMessage(string name, CefListValue arguments)
        {
            Name = name;
            Arguments = arguments;
        }

        public static CefProcessMessage Create(string name)
        {
            return new CefProcessMessage(name, new CefListValue());
        }

        public string Name { get; private set; }

        public CefListValue Arguments { get; private set; }

        internal CefProcessMessage Copy()
        {
            return new CefProcessMessage(Name, Arguments.Copy());
        }

        /// <summary>
        /// Nothing native to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A list of values by index. Setting past the end grows the list; a getter on a slot of
    /// another type, or past the end, gives the type's default, as CEF does.
    /// </summary>
    public sealed class CefListValue
    {
        private readonly List<object> _values = new List<object>();

        public int Count
        {
            get { return _values.Count; }
        }

        public bool SetString(int index, string value) { return Set(index, value); }
        public bool SetInt(int index, int value) { return Set(index, value); }
        public bool SetDouble(int index, double value) { return Set(index, value); }
        public bool SetBool(int index, bool value) { return Set(index, value); }

        public string GetString(int index) { return Get<string>(index); }
        public int GetInt(int index) { return Get<int>(index); }
        public double GetDouble(int index) { return Get<double>(index); }
        public bool GetBool(int index) { return Get<bool>(index); }

        internal CefListValue Copy()
        {
            var copy = new CefListValue();
            copy._values.AddRange(_values);
            return copy;
        }

        private bool Set(int index, object value)
        {
            while (_values.Count <= index)
            {
                _values.Add(null);
            }
            _values[index] = value;
            return true;
        }

        private T Get<T>(int index)
        {
            return index >= 0 && index < _values.Count && _values[index] is T ? (T)_values[index] : default(T);
        }
    }
}
