using System;
using System.Text.RegularExpressions;

namespace Valrivan.ZenlaLia.Utils.Extensions
{
    public static class StringExtensions
    {
        private const string RandomParameter = "_r";

        /// <summary>
        /// <paramref name="url"/> with a fresh random query parameter "_r" (so no cache answers it):
        /// an "_r" the URL already has is replaced, the parameter is joined with '&amp;' when the URL has
        /// a '?' and goes before any '#' fragment. Throws on null.
        /// </summary>
        public static string GetUrlWithRandom(this string url)
        {
            var hashIndex = url.IndexOf('#');
            var fragment = hashIndex < 0 ? string.Empty : url.Substring(hashIndex);
            var main = hashIndex < 0 ? url : url.Substring(0, hashIndex);
            main = Regex.Replace(main, "([?&])" + RandomParameter + "=[^&]*(&|$)", m => m.Groups[2].Value.Length > 0 ? m.Groups[1].Value : string.Empty);
            var separator = main.Contains("?") ? (main.EndsWith("?") || main.EndsWith("&") ? string.Empty : "&") : "?";
            return main + separator + RandomParameter + "=" + Guid.NewGuid().ToString("N") + fragment;
        }
    }
}
