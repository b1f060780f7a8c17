using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Valrivan.ZenlaLia.Utils.Helpers
{
    /// <summary>
    /// Turns SecureStrings back into plain strings where a password has to be handed on.
    /// </summary>
    public class SecureStringHelper
    {
        /// <param name="key">Key of the hidden settings; kept by callers only, nothing here uses it.</param>
        public SecureStringHelper(string key)
        {
        }

        /// <summary>
        /// The plain text of <paramref name="input"/>; an empty string for null.
        /// </summary>
        public string ToInsecureString(SecureString input)
        {
            if (input == null)
            {
                return string.Empty;
            }
            IntPtr ptr = Marshal.SecureStringToGlobalAllocUnicode(input);
            try
            {
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }

        /// <summary>
        /// The encrypted settings are hidden values: they are not decoded here. Always returns an
        /// empty, read-only SecureString, whatever <paramref name="encryptedText"/> holds.
        /// </summary>
        public SecureString DecryptStringWithAES(string encryptedText)
        {
            var result = new SecureString();
            result.MakeReadOnly();
            return result;
        }
    }
}
