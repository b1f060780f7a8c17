// Stand-in for Xilium.CefGlue (the .NET binding of the CEF browser engine, not served): the runtime
// entry points the program calls. There is no engine and no child process: Load does nothing,
// ExecuteProcess says "browser process", Initialize keeps the CefApp so the stand-in frames can
// reach its render-process handler, and lets the app add its switches to the command line.
using System;

namespace Xilium.CefGlue
{
    public static class CefRuntime
    {
        private static CefApp _app;

        /// <summary>
        /// The app given to Initialize; null before it and after Shutdown.
        /// </summary>
        internal static CefApp App
        {
            get { return _app; }
        }

        public static void Load()
        {
        }

        /// <summary>
        /// -1 means this is the browser process (the only process here).
        /// </summary>
        public static int ExecuteProcess(CefMainArgs args, CefApp application, IntPtr windowsSandboxInfo)
        {
            return -1;
        }

        public static void Initialize(CefMainArgs args, CefSettings settings, CefApp application, IntPtr windowsSandboxInfo)
        {
            if (application != null)
            {
                application.InvokeOnBeforeCommandLineProcessing(string.Empty, new CefCommandLine());
            }
            _app = application;
        }

        public static void Shutdown()
        {
            _app = null;
        }
    }

    public class CefRuntimeException : Exception
    {
        public CefRuntimeException(string message)
            : base(message)
        {
        }
    }

    public sealed class CefMainArgs
    {
        public CefMainArgs(string[] args)
        {
        }
    }

    /// <summary>
    /// The browser-process command line. No engine reads it here, so a switch the app adds in
    /// OnBeforeCommandLineProcessing is not kept.
    /// </summary>
    public sealed class CefCommandLine
    {
        public void AppendSwitch(string name, string value)
        {
        }
    }

    /// <summary>
    /// Kept as given; nothing renders, logs or caches here.
    /// </summary>
    public sealed class CefSettings
    {
        public bool SingleProcess { get; set; }
        public bool WindowlessRenderingEnabled { get; set; }
        public bool MultiThreadedMessageLoop { get; set; }
        public CefLogSeverity LogSeverity { get; set; }
        public string LogFile { get; set; }
        public string UserAgent { get; set; }
        public bool NoSandbox { get; set; }
        public string Locale { get; set; }
        public string CachePath { get; set; }
        public bool IgnoreCertificateErrors { get; set; }
        public CefColor BackgroundColor { get; set; }
        public int RemoteDebuggingPort { get; set; }
    }

    public enum CefLogSeverity
    {
        Warning,
    }

    /// <summary>
    /// Nothing is drawn here, so the colour is not kept.
    /// </summary>
    public struct CefColor
    {
        public CefColor(byte alpha, byte red, byte green, byte blue)
        {
        }
    }
}
