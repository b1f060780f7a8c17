/*
 * Receives a string from the CEF string visitor callback and passes it unchanged to the delegate
 * given at construction.
 */
using Xilium.CefGlue;
using System;

namespace Valrivan.ZenlaLia.DM_Lite.CEF
{
    public class SourceVisitor : CefStringVisitor
    {
        private readonly Action<string> _callback;

        public SourceVisitor(Action<string> callback)
        {
            _callback = callback;
        }

        protected override void Visit(string value)
        {
            _callback(value);
        }
    }
}
