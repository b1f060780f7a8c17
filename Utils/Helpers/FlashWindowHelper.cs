/*
 * Flashes a WPF window through the Win32 FlashWindowEx call. Start and Stop differ only in the
 * flags and count they pass to Flash, which gets the window's handle, fills the FLASHWINFO struct
 * and makes the call. No state is kept between calls, so Stop can be called for any window.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Valrivan.ZenlaLia.Utils.Helpers
{
    /// <summary>
    /// Flashes a window's caption and taskbar button (FlashWindowEx).
    /// </summary>
    public static class FlashWindowHelper
    {
        /// <summary>
        /// Sequential layout keeps these fields in the order and sizes the native function reads,
        /// so reordering or retyping them would break the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        private const uint FLASHW_STOP = 0;
        private const uint FLASHW_ALL = 3;
        private const uint FLASHW_TIMERNOFG = 12;

        /// <summary>
        /// Flashes <paramref name="window"/> until it comes to the foreground or Stop is called.
        /// </summary>
        public static void Start(Window window)
        {
            Flash(window, FLASHW_ALL | FLASHW_TIMERNOFG, uint.MaxValue);
        }

        /// <summary>
        /// Stops the flashing of <paramref name="window"/>.
        /// </summary>
        public static void Stop(Window window)
        {
            Flash(window, FLASHW_STOP, 0);
        }

        private static void Flash(Window window, uint flags, uint count)
        {
            if (window == null)
            {
                return;
            }
            var handle = new WindowInteropHelper(window).Handle;
            // A window that has not been shown yet has no handle (IntPtr.Zero), so flashing it is
            // skipped.
            if (handle == IntPtr.Zero)
            {
                return;
            }
            var info = new FLASHWINFO
            {
                hwnd = handle,
                dwFlags = flags,
                uCount = count,
                dwTimeout = 0
            };
            // FlashWindowEx expects cbSize to hold the struct's size in bytes, measured here from
            // the filled instance.
            info.cbSize = (uint)Marshal.SizeOf(info);
            FlashWindowEx(ref info);
        }
    }
}
