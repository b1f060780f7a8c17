// Stand-in for Xilium.CefGlue (the .NET binding of the CEF browser engine, not served): V8 values,
// handlers and contexts kept in memory, with no script engine. A function value calls its
// CefV8Handler when executed; the current context is the one last entered on this thread. The
// kinds follow CEF: a number is a double, also an int and/or a uint when its value fits; functions
// are objects. Only the kinds the program makes are made here: no null, date or array values.
using System;
using System.Collections.Generic;

namespace Xilium.CefGlue
{
    public sealed class CefV8Value : IDisposable
    {
        private enum Kind { Undefined, Null, Bool, Number, Date, String, Object, Array, Function }

        private readonly Kind _kind;
        private readonly object _value;
        private readonly Dictionary<string, CefV8Value> _properties;
        private readonly CefV8Handler _handler;

        private CefV8Value(Kind kind, object value)
        {
            _kind = kind;
            _value = value;
            if (kind == Kind.Object || kind == Kind.Function)
            {
                _properties = new Dictionary<string, CefV8Value>();
            }
        }

        private CefV8Value(string name, CefV8Handler handler)
            : this(Kind.Function, name)
        {
            _handler = handler;
        }

        public static CefV8Value CreateUndefined() { return new CefV8Value(Kind.Undefined, null); }
        public static CefV8Value CreateBool(bool value) { return new CefV8Value(Kind.Bool, value); }
        public static CefV8Value CreateDouble(double value) { return new CefV8Value(Kind.Number, value); }
        public static CefV8Value CreateString(string value) { return new CefV8Value(Kind.String, value); }
        public static CefV8Value CreateObject() { return new CefV8Value(Kind.Object, null); }
        public static CefV8Value CreateFunction(string name, CefV8Handler handler) { return new CefV8Value(name, handler); }

        public bool IsUndefined { get { return _kind == Kind.Undefined; } }
        public bool IsNull { get { return _kind == Kind.Null; } }
        public bool IsBool { get { return _kind == Kind.Bool; } }
        public bool IsDouble { get { return _kind == Kind.Number; } }
        public bool IsInt { get { return IsWhole(int.MinValue, int.MaxValue); } }
        public bool IsUInt { get { return IsWhole(0, uint.MaxValue); } }
        public bool IsDate { get { return _kind == Kind.Date; } }
        public bool IsString { get { return _kind == Kind.String; } }
        public bool IsObject { get { return _properties != null; } }
        public bool IsArray { get { return _kind == Kind.Array; } }
        public bool IsFunction { get { return _kind == Kind.Function; } }

        public bool GetBoolValue() { return _kind == Kind.Bool && (bool)_value; }
        public int GetIntValue() { return _kind == Kind.Number ? unchecked((int)(double)_value) : 0; }
        public uint GetUIntValue() { return _kind == Kind.Number ? unchecked((uint)(double)_value) : 0; }
        public double GetDoubleValue() { return _kind == Kind.Number ? (double)_value : 0; }
        public DateTime GetDateValue() { return _kind == Kind.Date ? (DateTime)_value : default(DateTime); }

        /// <summary>
        /// Null when the value is not a string.
        /// </summary>
        public string GetStringValue() { return _kind == Kind.String ? (string)_value : null; }

        public bool SetValue(string key, CefV8Value value)
        {
            if (_properties == null)
            {
                return false;
            }
            _properties[key] = value;
            return true;
        }

        /// <summary>
        /// Undefined for a key the object does not have; null when this is not an object.
        /// </summary>
        public CefV8Value GetValue(string key)
        {
            if (_properties == null)
            {
                return null;
            }
            CefV8Value value;
            return _properties.TryGetValue(key, out value) ? value : CreateUndefined();
        }

        /// <summary>
        /// Calls the function's handler on this thread with obj as "this"; the current context is
        /// whatever is entered. Gives undefined when the handler returns no value, null when this
        /// is not a function; an exception the handler reports is thrown as CefRuntimeException
        /// (the stand-in for V8 raising it in the caller).
        /// </summary>
        public CefV8Value ExecuteFunction(CefV8Value obj, CefV8Value[] arguments)
        {
            if (_handler == null)
            {
                return null;
            }

            CefV8Value returnValue;
            string exception;
            var handled = _handler.InvokeExecute((string)_value, obj, arguments ?? new CefV8Value[0], out returnValue, out exception);
            if (exception != null)
            {
                throw new CefRuntimeException(exception);
            }
            return handled && returnValue != null ? returnValue : CreateUndefined();
        }

        /// <summary>
        /// ExecuteFunction with context entered for the call.
        /// </summary>
        public CefV8Value ExecuteFunctionWithContext(CefV8Context context, CefV8Value obj, CefV8Value[] arguments)
        {
            context.Enter();
            try
            {
                return ExecuteFunction(obj, arguments);
            }
            finally
            {
                context.Exit();
            }
        }

        /// <summary>
        /// Nothing native to release; the value stays readable.
        /// </summary>
        public void Dispose()
        {
        }

        private bool IsWhole(double min, double max)
        {
            if (_kind != Kind.Number)
            {
                return false;
            }
            var number = (double)_value;
            return number == Math.Floor(number) && number >= min && number <= max;
        }
    }

    public abstract class CefV8Handler
    {
        /// <summary>
        /// Called when a function value made with this handler is executed. Return true when
        /// handled; set exception to raise one in the caller.
        /// </summary>
        protected abstract bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception);

        internal bool InvokeExecute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception)
        {
            return Execute(name, obj, arguments, out returnValue, out exception);
        }
    }

    /// <summary>
    /// A frame's script context (made by CefFrame.LoadUrl), with its global (window) object.
    /// </summary>
    public sealed class CefV8Context
    {
        [ThreadStatic]
        private static Stack<CefV8Context> _entered;

        private readonly CefBrowser _browser;
        private readonly CefV8Value _global = CefV8Value.CreateObject();

        internal CefV8Context(CefBrowser browser)
        {
            _browser = browser;
        }

        /// <summary>
        /// The context last entered and not yet exited on this thread; null when none.
        /// </summary>
        public static CefV8Context GetCurrentContext()
        {
            return _entered != null && _entered.Count > 0 ? _entered.Peek() : null;
        }

        public bool Enter()
        {
            (_entered ?? (_entered = new Stack<CefV8Context>())).Push(this);
            return true;
        }

        /// <summary>
        /// False when this is not the current context.
        /// </summary>
        public bool Exit()
        {
            if (GetCurrentContext() != this)
            {
                return false;
            }
            _entered.Pop();
            return true;
        }

        public CefBrowser GetBrowser()
        {
            return _browser;
        }

        public CefV8Value GetGlobal()
        {
            return _global;
        }
    }
}
