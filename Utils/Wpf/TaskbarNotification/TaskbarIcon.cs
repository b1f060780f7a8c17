using System;

namespace Valrivan.ZenlaLia.Utils.Wpf.TaskbarNotification
{
    /// <summary>
    /// The tray icon, handed on to H.NotifyIcon.Wpf's TaskbarIcon (TrayPopupResolved,
    /// ShowCustomBalloon, CloseBalloon, Dispose, Icon...).
    /// </summary>
    public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
    {
        /// <summary>
        /// H.NotifyIcon shows the icon only once the element is loaded into a visual tree; an icon
        /// declared as a resource never is, so it is shown as soon as it is built from XAML.
        /// Like H.NotifyIcon's own Loaded handler, a failure (no taskbar yet) is ignored: the icon
        /// is added again when the taskbar announces itself.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            try
            {
                ForceCreate(false);
            }
            catch (Exception)
            {
            }
        }
    }
}
