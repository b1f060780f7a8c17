/*
 * Converts CefV8Value values from the CEF JavaScript bridge into .NET values. GetValueFromV8Value
 * does the type dispatch, and the typed getters convert its result. Null and undefined both become
 * null. Arrays, functions and objects are rejected with V8ValueConvertException.
 */
using System;
using Valrivan.ZenlaLia.DM_Lite.Models.Exceptions;
using Xilium.CefGlue;

namespace Valrivan.ZenlaLia.DM_Lite.Providers
{
    public class CefV8ValueHelper
    {
        /// <summary>
        /// Returns null for JavaScript null or undefined. Convert.ToBoolean accepts bools, numbers
        /// (non-zero gives true) and the strings "true" or "false". A date or any other string
        /// fails, and the failure is wrapped in V8ValueConvertException.
        /// </summary>
        public static Nullable<bool> GetBoolFromV8Value(CefV8Value v8Value)
        {
            object obj = GetValueFromV8Value(v8Value);
            if (obj == null)
            {
                return null;
            }
            try
            {
                return Convert.ToBoolean(obj);
            }
            catch (Exception ex)
            {
                throw new V8ValueConvertException("Convert to boolean exception", ex);
            }
        }

        /// <summary>
        /// Converts numbers, bools and numeric strings to double. A date or a non-numeric string
        /// fails and is wrapped in V8ValueConvertException, while null and undefined give null.
        /// </summary>
        public static Nullable<double> GetDoubleFromV8Value(CefV8Value v8Value)
        {
            object obj = GetValueFromV8Value(v8Value);
            if (obj == null)
            {
                return null;
            }
            try
            {
                return Convert.ToDouble(obj);
            }
            catch (Exception ex)
            {
                throw new V8ValueConvertException("Convert to double exception", ex);
            }
        }

        /// <summary>
        /// Uses ToString on the unwrapped value, so dates and doubles are formatted with the
        /// current culture.
        /// </summary>
        public static string GetStringFromV8Value(CefV8Value v8Value)
        {
            object obj = GetValueFromV8Value(v8Value);
            if (obj == null)
            {
                return null;
            }
            return obj.ToString();
        }


        /// <summary>
        /// The checks run in the order written and the first match wins. Any value whose type
        /// matches none of them throws.
        /// </summary>
        public static object GetValueFromV8Value(CefV8Value v8Value)
        {
            //=Array
            if (v8Value.IsArray)
            {
                throw new V8ValueConvertException("Array is not support!");
            }
            //=Bool
            if (v8Value.IsBool)
            {
                return v8Value.GetBoolValue();
            }
            //=Date
            if (v8Value.IsDate)
            {
                return v8Value.GetDateValue();
            }
            if (v8Value.IsDouble)
            {
                return v8Value.GetDoubleValue();
            }
            if (v8Value.IsFunction)
            {
                throw new V8ValueConvertException("Function is not support!");
            }
            if (v8Value.IsInt)
            {
                return v8Value.GetIntValue();
            }
            if (v8Value.IsNull)
            {
                return null;
            }
            if (v8Value.IsObject)
            {
                throw new V8ValueConvertException("Object is not support!");
            }

            if (v8Value.IsString)
            {
                return v8Value.GetStringValue();
            }
            if (v8Value.IsUInt)
            {
                return v8Value.GetUIntValue();
            }
            if (v8Value.IsUndefined)
            {
                return null;
            }

            throw new V8ValueConvertException(string.Format("can't not resolve v8 value!"));
        }
    }
}
