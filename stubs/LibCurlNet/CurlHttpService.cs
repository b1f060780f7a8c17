// Stand-in for libcurl.NET (SeasideResearch.LibCurlNet), which is not served here: HTTP requests
// made through the machine's libcurl, one easy handle per request, so one service can be used from
// several threads at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace SeasideResearch.LibCurlNet
{
    public class CurlHttpService
    {
        /// <summary>
        /// Seconds a request may take when the caller gives no timeout.
        /// </summary>
        private const int DefaultTimeout = 30;

        private readonly CurlHttpConfig _config;

        /// <summary>
        /// A null config means no proxy.
        /// </summary>
        public CurlHttpService(CurlHttpConfig config)
        {
            _config = config ?? new CurlHttpConfig();
        }

        /// <summary>
        /// GET; timeout in seconds.
        /// </summary>
        public CurlHttpResponse GetData(string url, int timeout = DefaultTimeout)
        {
            return ToText(Perform(url, null, null, timeout, false));
        }

        /// <summary>
        /// GET with headers, each a whole "Name: value" line.
        /// </summary>
        public CurlHttpResponse GetData(string url, List<string> headers)
        {
            return ToText(Perform(url, headers, null, DefaultTimeout, false));
        }

        /// <summary>
        /// POST of a JSON body; each header is a whole "Name: value" line.
        /// </summary>
        public CurlHttpResponse PostJson(string url, List<string> headers, string json)
        {
            var allHeaders = new List<string> { "Content-Type: application/json" };
            if (headers != null)
            {
                allHeaders.AddRange(headers);
            }
            return ToText(Perform(url, allHeaders, json ?? string.Empty, DefaultTimeout, false));
        }

        /// <summary>
        /// POST of a form ("a=1&amp;b=2"), sent by libcurl as application/x-www-form-urlencoded.
        /// </summary>
        public CurlHttpResponse PostData(string url, string form, int timeout)
        {
            return ToText(Perform(url, null, form ?? string.Empty, timeout, false));
        }

        /// <summary>
        /// GET of the raw body. acceptEncoding true asks for a compressed transfer that libcurl
        /// decodes; false takes the bytes as the server sends them (e.g. a .gz file kept gzipped).
        /// </summary>
        public CurlHttpResponse<byte[]> GetFileBytes(string url, int timeout, bool acceptEncoding)
        {
            return Perform(url, null, null, timeout, acceptEncoding);
        }

        /// <summary>
        /// GET of the body as base64.
        /// </summary>
        public CurlHttpResponse GetFileBase64(string url, int timeout)
        {
            var response = Perform(url, null, null, timeout, false);
            return new CurlHttpResponse { ResponseCode = response.ResponseCode, Result = Convert.ToBase64String(response.Result) };
        }

        private static CurlHttpResponse ToText(CurlHttpResponse<byte[]> response)
        {
            return new CurlHttpResponse { ResponseCode = response.ResponseCode, Result = Encoding.UTF8.GetString(response.Result) };
        }

        /// <summary>
        /// Runs one request: a GET when postBody is null, else a POST of it. A transfer that fails
        /// (no connection, proxy refused, timeout) throws; any HTTP status is returned.
        /// </summary>
        private CurlHttpResponse<byte[]> Perform(string url, List<string> headers, string postBody, int timeout, bool acceptEncoding)
        {
            var body = new MemoryStream();
            // Kept alive until the transfer ends (GC.KeepAlive below): libcurl calls it during perform.
            NativeMethods.WriteCallback writeCallback = (ptr, size, nmemb, userdata) =>
            {
                var count = checked((int)(size.ToUInt64() * nmemb.ToUInt64()));
                var chunk = new byte[count];
                Marshal.Copy(ptr, chunk, 0, count);
                body.Write(chunk, 0, count);
                return new UIntPtr((uint)count);
            };
            var handle = NativeMethods.curl_easy_init();
            if (handle == IntPtr.Zero)
            {
                throw new InvalidOperationException("curl_easy_init failed");
            }
            var headerList = IntPtr.Zero;
            try
            {
                SetString(handle, NativeMethods.CURLOPT_URL, url);
                SetLong(handle, NativeMethods.CURLOPT_NOSIGNAL, 1);
                SetLong(handle, NativeMethods.CURLOPT_FOLLOWLOCATION, 1);
                Check(NativeMethods.curl_easy_setopt(handle, NativeMethods.CURLOPT_WRITEFUNCTION, writeCallback));
                if (timeout > 0)
                {
                    SetLong(handle, NativeMethods.CURLOPT_TIMEOUT, timeout);
                }
                if (acceptEncoding)
                {
                    // An empty string asks for every encoding this libcurl can decode.
                    SetString(handle, NativeMethods.CURLOPT_ACCEPT_ENCODING, string.Empty);
                }
                if (_config.UseProxy)
                {
                    SetString(handle, NativeMethods.CURLOPT_PROXY, _config.Address);
                    SetLong(handle, NativeMethods.CURLOPT_PROXYPORT, _config.Port);
                    SetLong(handle, NativeMethods.CURLOPT_PROXYTYPE,
                        _config.ProxyType == CurlHttpProxyType.SOCKS5 ? NativeMethods.CURLPROXY_SOCKS5 : NativeMethods.CURLPROXY_HTTP);
                    if (!string.IsNullOrEmpty(_config.User))
                    {
                        SetString(handle, NativeMethods.CURLOPT_PROXYUSERNAME, _config.User);
                    }
                    if (_config.Password != null && _config.Password.Length > 0)
                    {
                        SetString(handle, NativeMethods.CURLOPT_PROXYPASSWORD, ToPlainString(_config.Password));
                    }
                }
                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        var newList = NativeMethods.curl_slist_append(headerList, ToCString(header));
                        if (newList == IntPtr.Zero)
                        {
                            throw new InvalidOperationException("curl_slist_append failed");
                        }
                        headerList = newList;
                    }
                    Check(NativeMethods.curl_easy_setopt(handle, NativeMethods.CURLOPT_HTTPHEADER, headerList));
                }
                if (postBody != null)
                {
                    // The size goes first so the copied body is taken by length, not up to a zero byte.
                    var bytes = Encoding.UTF8.GetBytes(postBody);
                    SetLong(handle, NativeMethods.CURLOPT_POSTFIELDSIZE, bytes.Length);
                    Check(NativeMethods.curl_easy_setopt(handle, NativeMethods.CURLOPT_COPYPOSTFIELDS, bytes.Length == 0 ? new byte[1] : bytes));
                }

                Check(NativeMethods.curl_easy_perform(handle));
                IntPtr responseCode;
                Check(NativeMethods.curl_easy_getinfo(handle, NativeMethods.CURLINFO_RESPONSE_CODE, out responseCode));
                return new CurlHttpResponse<byte[]> { ResponseCode = (int)responseCode.ToInt64(), Result = body.ToArray() };
            }
            finally
            {
                NativeMethods.curl_easy_cleanup(handle);
                if (headerList != IntPtr.Zero)
                {
                    NativeMethods.curl_slist_free_all(headerList);
                }
                GC.KeepAlive(writeCallback);
            }
        }

        private static void SetLong(IntPtr handle, int option, long value)
        {
            Check(NativeMethods.curl_easy_setopt(handle, option, new IntPtr(value)));
        }

        private static void SetString(IntPtr handle, int option, string value)
        {
            Check(NativeMethods.curl_easy_setopt(handle, option, ToCString(value)));
        }

        private static byte[] ToCString(string value)
        {
            return Encoding.UTF8.GetBytes((value ?? string.Empty) + "\0");
        }

        private static string ToPlainString(SecureString value)
        {
            var ptr = Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }

        private static void Check(int code)
        {
            if (code != 0)
            {
                throw new Exception(string.Format("curl error {0}: {1}", code, Marshal.PtrToStringAnsi(NativeMethods.curl_easy_strerror(code))));
            }
        }
    }
}
