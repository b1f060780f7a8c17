// Stand-in for Xilium.CefGlue.WindowsForms (the WinForms browser control of Xilium.CefGlue, not
// served): only the event-args types the program's handlers take.
using System;

namespace Xilium.CefGlue.WindowsForms
{
    public class LoadStartEventArgs : EventArgs
    {
        public LoadStartEventArgs(CefFrame frame)
        {
            Frame = frame;
        }

        public CefFrame Frame { get; private set; }
    }

    public class LoadEndEventArgs : EventArgs
    {
        public LoadEndEventArgs(CefFrame frame)
        {
            Frame = frame;
        }

        public CefFrame Frame { get; private set; }
    }

    public class LoadErrorEventArgs : EventArgs
    {
        public LoadErrorEventArgs(CefFrame frame, CefErrorCode errorCode, string errorText, string failedUrl)
        {
            Frame = frame;
            ErrorCode = errorCode;
            ErrorText = errorText;
            FailedUrl = failedUrl;
        }

        public CefFrame Frame { get; private set; }
        public CefErrorCode ErrorCode { get; private set; }
        public string ErrorText { get; private set; }
        public string FailedUrl { get; private set; }
    }

    public class BeforePopupEventArgs : EventArgs
    {
        public BeforePopupEventArgs(string targetUrl, string targetFrameName)
        {
            TargetUrl = targetUrl;
            TargetFrameName = targetFrameName;
        }

        public string TargetUrl { get; private set; }
        public string TargetFrameName { get; private set; }
        public bool Handled { get; set; }
    }
}
