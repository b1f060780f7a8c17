// Stand-in for libcurl.NET (SeasideResearch.LibCurlNet), which is not served here: the calls into
// the machine's libcurl (Debian libcurl4). C "long" is declared as IntPtr, which has its size on
// Linux; CURLcode and the option numbers are int. curl_easy_setopt/getinfo are variadic, which on
// Linux x86_64 and Arm64 take their arguments like plain ones.
using System;
using System.Runtime.InteropServices;

namespace SeasideResearch.LibCurlNet
{
    internal static class NativeMethods
    {
        private const string LibCurl = "libcurl.so.4";

        // Option numbers from curl.h.
        internal const int CURLOPT_WRITEFUNCTION = 20011;
        internal const int CURLOPT_URL = 10002;
        internal const int CURLOPT_PROXY = 10004;
        internal const int CURLOPT_PROXYPORT = 59;
        internal const int CURLOPT_PROXYTYPE = 101;
        internal const int CURLOPT_PROXYUSERNAME = 10175;
        internal const int CURLOPT_PROXYPASSWORD = 10176;
        internal const int CURLOPT_TIMEOUT = 13;
        internal const int CURLOPT_NOSIGNAL = 99;
        internal const int CURLOPT_FOLLOWLOCATION = 52;
        internal const int CURLOPT_HTTPHEADER = 10023;
        internal const int CURLOPT_POSTFIELDSIZE = 60;
        internal const int CURLOPT_COPYPOSTFIELDS = 10165;
        internal const int CURLOPT_ACCEPT_ENCODING = 10102;
        internal const int CURLINFO_RESPONSE_CODE = 0x200002;
        internal const int CURLPROXY_HTTP = 0;
        internal const int CURLPROXY_SOCKS5 = 5;

        /// <summary>
        /// size_t write_callback(char *ptr, size_t size, size_t nmemb, void *userdata)
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate UIntPtr WriteCallback(IntPtr ptr, UIntPtr size, UIntPtr nmemb, IntPtr userdata);

        [DllImport(LibCurl, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int curl_global_init(IntPtr flags);

        [DllImport(LibCurl, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void curl_global_cleanup();

        [DllImport(LibCurl, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr curl_easy_init();

        [DllImport(LibCurl, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void curl_easy_cleanup(IntPtr handle);

        [DllImport(LibCurl, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int curl_easy_perform(IntPtr handle);

        /// <summary>
        /// A long option (the value is a C long) or a pointer option (an slist).
        /// </summary>
        [DllImport(LibCurl, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int curl_easy_setopt(IntPtr handle, int option, IntPtr value);

        /// <summary>
        /// A string or data option: a zero-terminated UTF-8 buffer, which libcurl copies.
        /// </summary>
        [DllImport(LibCurl, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int curl_easy_setopt(IntPtr handle, int option, byte[] value);

        [DllImport(LibCurl, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int curl_easy_setopt(IntPtr handle, int option, WriteCallback value);

        [DllImport(LibCurl, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int curl_easy_getinfo(IntPtr handle, int info, out IntPtr value);

        [DllImport(LibCurl, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr curl_easy_strerror(int code);

        [DllImport(LibCurl, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr curl_slist_append(IntPtr list, byte[] value);

        [DllImport(LibCurl, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void curl_slist_free_all(IntPtr list);
    }
}
