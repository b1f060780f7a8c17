// Stand-in for Xilium.CefGlue (the .NET binding of the CEF browser engine, not served): the
// callback bases, the cookie store and the proxy-auth callback. Cookies are kept in memory by URL;
// the completion callbacks run later on a pool thread, as CEF runs them on its IO thread.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xilium.CefGlue
{
    public abstract class CefStringVisitor
    {
        protected abstract void Visit(string value);

        internal void InvokeVisit(string value)
        {
            Visit(value);
        }
    }

    public abstract class CefCompletionCallback
    {
        protected abstract void OnComplete();

        internal static void Post(CefCompletionCallback callback)
        {
            if (callback != null)
            {
                Task.Run(() => callback.OnComplete());
            }
        }
    }

    public sealed class CefCookie
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public bool HttpOnly { get; set; }
    }

    public sealed class CefCookieManager
    {
        private static readonly CefCookieManager _global = new CefCookieManager();
        private readonly List<KeyValuePair<string, CefCookie>> _cookies = new List<KeyValuePair<string, CefCookie>>();

        private CefCookieManager()
        {
        }

        /// <summary>
        /// The callback, if any, runs after this returns, when the store is ready.
        /// </summary>
        public static CefCookieManager GetGlobal(CefCompletionCallback callback)
        {
            CefCompletionCallback.Post(callback);
            return _global;
        }

        /// <summary>
        /// Keeps the cookie for the URL, replacing one of the same name.
        /// </summary>
        public bool SetCookie(string url, CefCookie cookie, CefCompletionCallback callback)
        {
            lock (_cookies)
            {
                _cookies.RemoveAll(c => c.Key == url && c.Value.Name == cookie.Name);
                _cookies.Add(new KeyValuePair<string, CefCookie>(url, cookie));
            }
            CefCompletionCallback.Post(callback);
            return true;
        }

        /// <summary>
        /// An empty url deletes every cookie; else those of the URL, of one name unless the name is
        /// empty.
        /// </summary>
        public bool DeleteCookies(string url, string cookieName, CefCompletionCallback callback)
        {
            lock (_cookies)
            {
                _cookies.RemoveAll(c => string.IsNullOrEmpty(url)
                    || (c.Key == url && (string.IsNullOrEmpty(cookieName) || c.Value.Name == cookieName)));
            }
            CefCompletionCallback.Post(callback);
            return true;
        }
    }

    /// <summary>
    /// The stand-in engine opens no proxy connection, so no request waits on these.
    /// </summary>
    public sealed class CefAuthCallback
    {
        public void Continue(string username, string password)
        {
        }
    }
}
