// Stand-in for Xilium.CefGlue (the .NET binding of the CEF browser engine, not served): the handler
// bases an application overrides. The stand-in engine calls them in the same process: the
// render-process handler when a frame's V8 context is made, the client when the page sends the
// browser process a message or a load starts and ends. It fetches nothing and runs no script, so
// it never calls OnLoadError nor the life-span, request and download handlers: no load fails, no
// page opens a pop-up, no proxy asks for a sign-in and nothing is downloaded.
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

        protected virtual CefLifeSpanHandler GetLifeSpanHandler()
        {
            return null;
        }

        protected virtual CefRequestHandler GetRequestHandler()
        {
            return null;
        }

        protected virtual CefDownloadHandler GetDownloadHandler()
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

        protected virtual void OnLoadError(CefBrowser browser, CefFrame frame, CefErrorCode errorCode, string errorText, string failedUrl)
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

    /// <summary>
    /// OnBeforePopup returns true to cancel the engine's own pop-up window.
    /// </summary>
    public abstract class CefLifeSpanHandler
    {
        protected virtual bool OnBeforePopup(CefBrowser browser, CefFrame frame, string targetUrl, string targetFrameName, CefWindowOpenDisposition targetDisposition, bool userGesture, CefPopupFeatures popupFeatures, CefWindowInfo windowInfo, ref CefClient client, CefBrowserSettings settings, ref bool noJavascriptAccess)
        {
            return false;
        }
    }

    /// <summary>
    /// GetAuthCredentials returns true to have the request wait for the callback, false to cancel it.
    /// </summary>
    public abstract class CefRequestHandler
    {
        protected virtual bool GetAuthCredentials(CefBrowser browser, CefFrame frame, bool isProxy, string host, int port, string realm, string scheme, CefAuthCallback callback)
        {
            return false;
        }
    }

    /// <summary>
    /// A download is taken only when OnBeforeDownload continues its callback.
    /// </summary>
    public abstract class CefDownloadHandler
    {
        protected abstract void OnBeforeDownload(CefBrowser browser, CefDownloadItem downloadItem, string suggestedName, CefBeforeDownloadCallback callback);
    }

    /// <summary>
    /// The stand-in engine fails no load, so no code is named.
    /// </summary>
    public enum CefErrorCode
    {
    }

    // The stand-in engine opens no pop-up and downloads nothing: these only name the parameters.
    public enum CefWindowOpenDisposition
    {
    }

    public sealed class CefPopupFeatures
    {
    }

    public sealed class CefWindowInfo
    {
    }

    public sealed class CefBrowserSettings
    {
    }

    public sealed class CefDownloadItem
    {
    }

    public sealed class CefBeforeDownloadCallback
    {
    }
}
