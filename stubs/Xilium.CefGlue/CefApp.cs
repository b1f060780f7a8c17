// Stand-in for Xilium.CefGlue (the .NET binding of the CEF browser engine, not served): the handler
// bases an application overrides. The stand-in engine calls them in the same process: the
// render-process handler when a frame's V8 context is made, the client when the page sends the
// browser process a message or a load starts and ends.
namespace Xilium.CefGlue
{
    public abstract class CefApp
    {
        protected virtual void OnBeforeCommandLineProcessing(string processType, CefCommandLine commandLine)
        {
        }

        protected virtual CefRenderProcessHandler GetRenderProcessHandler()
        {
            return null;
        }

        internal void InvokeOnBeforeCommandLineProcessing(string processType, CefCommandLine commandLine)
        {
            OnBeforeCommandLineProcessing(processType, commandLine);
        }

        internal CefRenderProcessHandler InvokeGetRenderProcessHandler()
        {
            return GetRenderProcessHandler();
        }
    }

    public abstract class CefRenderProcessHandler
    {
        protected virtual void OnContextCreated(CefBrowser browser, CefFrame frame, CefV8Context context)
        {
        }

        internal void InvokeOnContextCreated(CefBrowser browser, CefFrame frame, CefV8Context context)
        {
            OnContextCreated(browser, frame, context);
        }
    }

    public abstract class CefClient
    {
        protected virtual CefLoadHandler GetLoadHandler()
        {
            return null;
        }

        protected virtual bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
        {
            return false;
        }

        internal CefLoadHandler InvokeGetLoadHandler()
        {
            return GetLoadHandler();
        }

        internal bool InvokeOnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
        {
            return OnProcessMessageReceived(browser, sourceProcess, message);
        }
    }

    public abstract class CefLoadHandler
    {
        protected virtual void OnLoadStart(CefBrowser browser, CefFrame frame)
        {
        }

        protected virtual void OnLoadEnd(CefBrowser browser, CefFrame frame)
        {
        }

        internal void InvokeOnLoadStart(CefBrowser browser, CefFrame frame)
        {
            OnLoadStart(browser, frame);
        }

        internal void InvokeOnLoadEnd(CefBrowser browser, CefFrame frame)
        {
            OnLoadEnd(browser, frame);
        }
    }
}
