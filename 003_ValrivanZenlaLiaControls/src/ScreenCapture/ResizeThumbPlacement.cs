/*
 * Lists resize handle positions clockwise from the top-left corner, with None as the zero default
 * meaning no handle.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valrivan.ZenlaLia.Controls.ScreenCapture
{
    public enum ResizeThumbPlacement
    {
        None,
        LeftTop,
        TopCenter,
        RightTop,
        RightCenter,
        RightBottom,
        BottomCenter,
        LeftBottom,
        LeftCenter
    }
}
