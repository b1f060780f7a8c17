// Stand-in for libcurl.NET (SeasideResearch.LibCurlNet), which is not served here: the global
// set-up and clean-up of the machine's libcurl, called once by the app.
namespace SeasideResearch.LibCurlNet
{
    /// <summary>
    /// Flags for curl_global_init.
    /// </summary>
    public enum CURLinitFlag
    {
        CURL_GLOBAL_ALL = 3
    }

    public static class Curl
    {
        /// <summary>
        /// curl_global_init; returns the CURLcode (0 is success).
        /// </summary>
        public static int GlobalInit(int flags)
        {
            return NativeMethods.curl_global_init(new System.IntPtr(flags));
        }

        public static void GlobalCleanup()
        {
            NativeMethods.curl_global_cleanup();
        }
    }
}
