using System;
using System.Windows.Media.Imaging;

namespace Valrivan.ZenlaLia.Controls.ScreenCapture
{
    /// <summary>
    /// The selected region of the screen, at screen pixels.
    /// </summary>
    public class ScreenCaputredEventArgs : EventArgs
    {
        public ScreenCaputredEventArgs(BitmapSource bmp)
        {
            Bmp = bmp;
        }

        public BitmapSource Bmp { get; private set; }
    }
}
