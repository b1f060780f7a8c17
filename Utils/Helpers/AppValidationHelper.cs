using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace Valrivan.ZenlaLia.Utils.Helpers
{
    /// <summary>
    /// Identifies the machine for logs and error reports.
    /// </summary>
    public static class AppValidationHelper
    {
        /// <summary>
        /// The MAC address (12 hex digits) of the first network interface that is up and not a
        /// loopback or tunnel, else of any interface that has one; an empty string when none is found.
        /// </summary>
        public static string TryGetMac()
        {
            try
            {
                var interfaces = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(x => x.NetworkInterfaceType != NetworkInterfaceType.Loopback
                                && x.NetworkInterfaceType != NetworkInterfaceType.Tunnel
                                && x.GetPhysicalAddress().GetAddressBytes().Length > 0)
                    .OrderBy(x => x.OperationalStatus == OperationalStatus.Up ? 0 : 1);
                var first = interfaces.FirstOrDefault();
                return first == null ? string.Empty : first.GetPhysicalAddress().ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The operating system, its bitness and the CLR version, e.g.
        /// "Microsoft Windows NT 10.0.19045.0 64-bit, CLR 4.0.30319.42000"; an empty string on failure.
        /// </summary>
        public static string TryGetPlatform()
        {
            try
            {
                return string.Format("{0} {1}, CLR {2}", Environment.OSVersion.VersionString,
                    Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit", Environment.Version);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
