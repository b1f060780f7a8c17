using System;

namespace Valrivan.ZenlaLia.DM_Lite.Models.Exceptions
{
    /// <summary>
    /// CefV8Value 转换失败
    /// </summary>
    public class V8ValueConvertException : Exception
    {
        public V8ValueConvertException(string message) : base(message) { }

        public V8ValueConvertException(string message, Exception innerException) : base(message, innerException) { }
    }
}
