using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Linq;

namespace Valrivan.ZenlaLia.Utils.Helpers
{
    /// <summary>
    /// Walks the visual and logical trees, and builds objects from XAML.
    /// </summary>
    public static class XamlHelper
    {
        /// <summary>
        /// The first element of type T below <paramref name="obj"/> in the visual tree (depth first),
        /// or <paramref name="obj"/> itself when <paramref name="includeSelf"/> and it is a T; null if none.
        /// </summary>
        public static T FindVisualChild<T>(this DependencyObject obj, bool includeSelf = false) where T : DependencyObject
        {
            if (obj == null)
            {
                return null;
            }
            if (includeSelf && obj is T)
            {
                return (T)obj;
            }
            int count = VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < count; i++)
            {
                var found = FindVisualChild<T>(VisualTreeHelper.GetChild(obj, i), true);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Every element of type T below <paramref name="obj"/> in the visual tree, depth first.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject obj) where T : DependencyObject
        {
            if (obj == null)
            {
                yield break;
            }
            int count = VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                if (child is T)
                {
                    yield return (T)child;
                }
                foreach (var descendant in FindVisualChildren<T>(child))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// The nearest ancestor of type T in the visual tree (the logical parent where an element
        /// has no visual one), or <paramref name="obj"/> itself when <paramref name="includeSelf"/>
        /// and it is a T; null if none.
        /// </summary>
        public static T FindVisualParent<T>(this DependencyObject obj, bool includeSelf = false) where T : DependencyObject
        {
            var current = includeSelf ? obj : GetParent(obj);
            while (current != null && !(current is T))
            {
                current = GetParent(current);
            }
            return (T)current;
        }

        /// <summary>
        /// The nearest ancestor of type T in the logical tree, or <paramref name="obj"/> itself when
        /// <paramref name="includeSelf"/> and it is a T; null if none.
        /// </summary>
        public static T FindLogicalParent<T>(this DependencyObject obj, bool includeSelf = false) where T : DependencyObject
        {
            var current = includeSelf || obj == null ? obj : LogicalTreeHelper.GetParent(obj);
            while (current != null && !(current is T))
            {
                current = LogicalTreeHelper.GetParent(current);
            }
            return (T)current;
        }

        /// <summary>
        /// Loads the XAML of <paramref name="element"/> (which declares its own xmlns) with XamlReader.
        /// </summary>
        public static T ConvertXmlToObject<T>(XElement element)
        {
            return (T)XamlReader.Parse(element.ToString(SaveOptions.DisableFormatting));
        }

        private static DependencyObject GetParent(DependencyObject obj)
        {
            if (obj == null)
            {
                return null;
            }
            var parent = obj is Visual || obj is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(obj) : null;
            return parent ?? LogicalTreeHelper.GetParent(obj);
        }
    }
}
