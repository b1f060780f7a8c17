namespace Valrivan.ZenlaLia.Utils.CefGlue
{
    public enum CefProxyType
    {
        Http,
        Socks5,
    }

    /// <summary>
    /// The proxy the browser process sends every request through.
    /// </summary>
    public class CefProxyInfo
    {
        public CefProxyInfo(CefProxyType proxyType, string address, uint? port)
        {
            ProxyType = proxyType;
            Address = address;
            Port = port;
        }

        public CefProxyType ProxyType { get; private set; }

        public string Address { get; private set; }

        public uint? Port { get; private set; }

        /// <summary>
        /// The value of Chromium's proxy-server switch, e.g. "socks5://127.0.0.1:1080".
        /// </summary>
        public string ToProxyServer()
        {
            var scheme = ProxyType == CefProxyType.Socks5 ? "socks5" : "http";
            return Port.HasValue
                ? string.Format("{0}://{1}:{2}", scheme, Address, Port.Value)
                : string.Format("{0}://{1}", scheme, Address);
        }
    }
}
