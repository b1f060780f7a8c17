using System;
using System.Linq;
using System.Net;

namespace Valrivan.ZenlaLia.Utils.Net
{
    /// <summary>
    /// Finds the site domain of a URL, the part cookies are set for.
    /// </summary>
    public static class GetDomain
    {
        // Second-level labels under which sites register (as in example.com.cn, example.co.uk).
        private static readonly string[] _secondLevels = { "com", "net", "org", "gov", "edu", "ac", "co" };

        /// <summary>
        /// The registrable domain of <paramref name="url"/>: "https://www.example.com/a" gives
        /// "example.com", "http://a.b.example.com.cn" gives "example.com.cn"; an IP address or a
        /// one-label host (localhost) is returned as it is.
        /// </summary>
        public static string GetDomainFromUrl(string url)
        {
            var host = new Uri(url).Host;
            IPAddress address;
            var labels = host.Split('.');
            if (labels.Length <= 2 || IPAddress.TryParse(host, out address))
            {
                return host;
            }
            int count = labels.Length >= 3 && labels[labels.Length - 1].Length == 2
                        && _secondLevels.Contains(labels[labels.Length - 2]) ? 3 : 2;
            return string.Join(".", labels.Skip(labels.Length - count));
        }
    }
}
