using System.Globalization;
using System.Threading;

namespace Valrivan.ZenlaLia.Utils.Helpers
{
    /// <summary>
    /// Culture names used by the app.
    /// </summary>
    public static class CultureInfos
    {
        public const string Zh_Hans = "zh-Hans";
    }

    public static class ThreadHelper
    {
        /// <summary>
        /// Sets the culture and UI culture of the current thread to <paramref name="cultureName"/>.
        /// </summary>
        public static void SetCultureToCurrentThread(string cultureName)
        {
            var culture = CultureInfo.GetCultureInfo(cultureName);
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }
    }
}
