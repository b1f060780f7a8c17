/*
 * Each typed overload wraps its delegate in a lambda that spreads an argument array into the
 * delegate's parameters and stores it with its parameter count as a JsFuncMapping under the name.
 * JsFuncMapping.Invoke always builds an array of exactly that count before calling the lambda, so
 * the lambda's indexes stay in range whatever the page passes. The render process handler reads
 * Mappings to list the names on the page object and to look up a called name.
 */
using System;
using System.Collections.Generic;
using Xilium.CefGlue;

namespace Valrivan.ZenlaLia.Utils.CefGlue
{
    /// <summary>
    /// The .NET functions a page calls as window.&lt;ObjectName&gt;.&lt;name&gt;(...). Each takes
    /// a fixed number of V8 arguments; a call with fewer is padded with undefined, extra ones are
    /// dropped. A later mapping of the same name replaces the earlier one.
    /// </summary>
    public class JsFuncMappingConfig
    {
        /// <summary>
        /// Uses the default string comparer, which is ordinal and case-sensitive, so "getData" and
        /// "GetData" are separate functions.
        /// </summary>
        private readonly Dictionary<string, JsFuncMapping> _mappings = new Dictionary<string, JsFuncMapping>();

        public JsFuncMappingConfig(string objectName)
        {
            ObjectName = objectName;
        }

        public string ObjectName { get; private set; }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so mappings added later are seen by the
        /// next page context that reads it.
        /// </summary>
        internal IDictionary<string, JsFuncMapping> Mappings
        {
            get { return _mappings; }
        }

        public void AddFuncMapping(string name, Func<CefV8Value> func)
        {
            // Zero parameters: every argument the page passes is ignored.
            Add(name, 0, a => func());
        }

        public void AddFuncMapping(string name, Func<CefV8Value, CefV8Value> func)
        {
            Add(name, 1, a => func(a[0]));
        }

        public void AddFuncMapping(string name, Func<CefV8Value, CefV8Value, CefV8Value> func)
        {
            Add(name, 2, a => func(a[0], a[1]));
        }

        public void AddFuncMapping(string name, Func<CefV8Value, CefV8Value, CefV8Value, CefV8Value> func)
        {
            Add(name, 3, a => func(a[0], a[1], a[2]));
        }

        public void AddFuncMapping(string name, Func<CefV8Value, CefV8Value, CefV8Value, CefV8Value, CefV8Value> func)
        {
            Add(name, 4, a => func(a[0], a[1], a[2], a[3]));
        }

        public void AddFuncMapping(string name, Func<CefV8Value, CefV8Value, CefV8Value, CefV8Value, CefV8Value, CefV8Value, CefV8Value> func)
        {
            Add(name, 6, a => func(a[0], a[1], a[2], a[3], a[4], a[5]));
        }

        public void AddFuncMapping(string name, Func<CefV8Value, CefV8Value, CefV8Value, CefV8Value, CefV8Value, CefV8Value, CefV8Value, CefV8Value> func)
        {
            Add(name, 7, a => func(a[0], a[1], a[2], a[3], a[4], a[5], a[6]));
        }

        public void AddFuncMapping(string name, Func<CefV8Value, CefV8Value, CefV8Value, CefV8Value, CefV8Value, CefV8Value, CefV8Value, CefV8Value, CefV8Value, CefV8Value, CefV8Value, CefV8Value, CefV8Value> func)
        {
            Add(name, 12, a => func(a[0], a[1], a[2], a[3], a[4], a[5], a[6], a[7], a[8], a[9], a[10], a[11]));
        }

        private void Add(string name, int arity, Func<CefV8Value[], CefV8Value> invoke)
        {
            // Indexer assignment rather than Add, so a repeated name does not throw.
            _mappings[name] = new JsFuncMapping(arity, invoke);
        }
    }

    internal class JsFuncMapping
    {
        private readonly int _arity;
        private readonly Func<CefV8Value[], CefV8Value> _invoke;

        public JsFuncMapping(int arity, Func<CefV8Value[], CefV8Value> invoke)
        {
            _arity = arity;
            _invoke = invoke;
        }

        /// <summary>
        /// Runs the function with exactly its number of arguments.
        /// </summary>
        public CefV8Value Invoke(CefV8Value[] arguments)
        {
            // Example: a two-parameter mapping called as f(x) gets [x, undefined]; called as f(x,
            // y, z) it gets [x, y] and z is ignored.
            var args = new CefV8Value[_arity];
            for (var i = 0; i < _arity; i++)
            {
                args[i] = i < arguments.Length ? arguments[i] : CefV8Value.CreateUndefined();
            }
            return _invoke(args);
        }
    }
}
