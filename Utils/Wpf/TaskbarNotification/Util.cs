using System.Drawing;
using System.Windows.Media;
using H.NotifyIcon;

namespace Valrivan.ZenlaLia.Utils.Wpf.TaskbarNotification
{
    public static class Util
    {
        /// <summary>
        /// A System.Drawing.Icon of <paramref name="imageSource"/> (an .ico or any bitmap), for the
        /// TaskbarIcon's Icon property.
        /// </summary>
        public static Icon ToIcon(ImageSource imageSource)
        {
            return imageSource.ToIcon();
        }
    }
}
