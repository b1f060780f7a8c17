using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Lormelor.Interop;

namespace Valrivan.ZenlaLia.Controls
{
    /// <summary>
    /// Base window of the application's windows. Reads no application resources, so it can be
    /// built on a thread of its own before any Application exists (the splash screen).
    /// </summary>
    public class DMWindow : Window
    {
        private const int GWL_STYLE = -16;

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        private static extern bool SetWindowPosition(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, int flags);

        /// <summary>
        /// A window without a border loses its minimise and maximise boxes, so the taskbar could
        /// no longer minimise or restore it. They are given back as far as ResizeMode allows, and
        /// the frame is refreshed so the new style takes effect.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            if (WindowStyle != WindowStyle.None || ResizeMode == ResizeMode.NoResize)
            {
                return;
            }
            var bits = ResizeMode == ResizeMode.CanMinimize ? WindowStyles.WS_MINIMIZEBOX : WindowStyles.WS_DMWindow;
            var hwnd = new WindowInteropHelper(this).Handle;
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) | (int)bits);
            SetWindowPosition(hwnd, IntPtr.Zero, 0, 0, 0, 0, SetWindowPos.NOMOVE | SetWindowPos.NOSIZE | SetWindowPos.NOZORDER | SetWindowPos.FRAMECHANGED);
        }
    }
}
