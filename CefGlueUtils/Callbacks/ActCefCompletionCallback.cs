using System;
using Xilium.CefGlue;

namespace Valrivan.ZenlaLia.Utils.CefGlue.Callbacks
{
    /// <summary>
    /// Runs an action when CEF completes; CEF calls it on its own thread.
    /// </summary>
    public class ActCefCompletionCallback : CefCompletionCallback
    {
        private readonly Action _action;

        public ActCefCompletionCallback(Action action)
        {
            _action = action;
        }

        protected override void OnComplete()
        {
            _action();
        }
    }
}
