// Stand-in for libcurl.NET (SeasideResearch.LibCurlNet), which is not served here: the proxy a
// CurlHttpService sends its requests through.
using System.Security;

namespace SeasideResearch.LibCurlNet
{
    public enum CurlHttpProxyType
    {
        HTTP,
        SOCKS5
    }

    /// <summary>
    /// No proxy (the parameterless constructor) or an HTTP/SOCKS5 proxy with optional credentials.
    /// </summary>
    public class CurlHttpConfig
    {
        public CurlHttpConfig()
        {
        }

        public CurlHttpConfig(CurlHttpProxyType proxyType, string address, uint port, string user, SecureString pwd)
        {
            UseProxy = true;
            ProxyType = proxyType;
            Address = address;
            Port = port;
            User = user;
            Password = pwd;
        }

        internal bool UseProxy { get; private set; }
        internal CurlHttpProxyType ProxyType { get; private set; }
        internal string Address { get; private set; }
        internal uint Port { get; private set; }
        internal string User { get; private set; }
        internal SecureString Password { get; private set; }
    }
}
