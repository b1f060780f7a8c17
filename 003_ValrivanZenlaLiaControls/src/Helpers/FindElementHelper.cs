using System.Windows;
using System.Windows.Media;

namespace Valrivan.ZenlaLia.Controls.Helpers
{
    public static class FindElementHelper
    {
        /// <summary>
        /// First element of type T in the visual tree under obj, depth first; obj itself counts
        /// when includeSelf is true. Null when there is none.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject obj, bool includeSelf) where T : DependencyObject
        {
            if (obj == null)
            {
                return null;
            }
            if (includeSelf && obj is T)
            {
                return (T)obj;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var found = FindVisualChild<T>(VisualTreeHelper.GetChild(obj, i), true);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
