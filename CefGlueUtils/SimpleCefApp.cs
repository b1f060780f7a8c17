using System;
using Xilium.CefGlue;

namespace Valrivan.ZenlaLia.Utils.CefGlue
{
    /// <summary>
    /// The app given to CefRuntime.ExecuteProcess and Initialize. In the browser process it sets
    /// the proxy on the command line; in the render process it puts the mapped functions on every
    /// new page context as window.&lt;ObjectName&gt;.
    /// </summary>
    public class SimpleCefApp : CefApp
    {
        private readonly SimpleCefAppArgs _args;
        private readonly JsFuncRenderProcessHandler _renderProcessHandler;

        public SimpleCefApp(SimpleCefAppArgs args)
        {
            _args = args;
            _renderProcessHandler = new JsFuncRenderProcessHandler(args.JsFuncMappingConfig);
        }

        protected override void OnBeforeCommandLineProcessing(string processType, CefCommandLine commandLine)
        {
            // An empty process type is the browser process, the one that makes the connections.
            var proxyInfo = _args.CefProxyInfo;
            if (string.IsNullOrEmpty(processType) && proxyInfo != null && !string.IsNullOrWhiteSpace(proxyInfo.Address))
            {
                commandLine.AppendSwitch("proxy-server", proxyInfo.ToProxyServer());
            }
        }

        protected override CefRenderProcessHandler GetRenderProcessHandler()
        {
            return _renderProcessHandler;
        }
    }

    internal class JsFuncRenderProcessHandler : CefRenderProcessHandler
    {
        private readonly JsFuncMappingConfig _config;

        public JsFuncRenderProcessHandler(JsFuncMappingConfig config)
        {
            _config = config;
        }

        protected override void OnContextCreated(CefBrowser browser, CefFrame frame, CefV8Context context)
        {
            if (_config == null)
            {
                return;
            }

            var handler = new JsFuncV8Handler(_config);
            var obj = CefV8Value.CreateObject();
            foreach (var name in _config.Mappings.Keys)
            {
                obj.SetValue(name, CefV8Value.CreateFunction(name, handler));
            }
            context.GetGlobal().SetValue(_config.ObjectName, obj);
        }
    }

    /// <summary>
    /// Runs the mapped function of the called name synchronously and returns its value; an
    /// exception it throws is raised in the page.
    /// </summary>
    internal class JsFuncV8Handler : CefV8Handler
    {
        private readonly JsFuncMappingConfig _config;

        public JsFuncV8Handler(JsFuncMappingConfig config)
        {
            _config = config;
        }

        protected override bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception)
        {
            returnValue = null;
            exception = null;
            JsFuncMapping mapping;
            if (!_config.Mappings.TryGetValue(name, out mapping))
            {
                return false;
            }

            try
            {
                returnValue = mapping.Invoke(arguments);
            }
            catch (Exception ex)
            {
                exception = ex.Message;
            }
            return true;
        }
    }
}
