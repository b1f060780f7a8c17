namespace Valrivan.ZenlaLia.Utils.CefGlue
{
    public class SimpleCefAppArgs
    {
        /// <summary>
        /// Null for a direct connection.
        /// </summary>
        public CefProxyInfo CefProxyInfo { get; set; }

        /// <summary>
        /// The functions exposed to every page; null for none.
        /// </summary>
        public JsFuncMappingConfig JsFuncMappingConfig { get; set; }
    }
}
