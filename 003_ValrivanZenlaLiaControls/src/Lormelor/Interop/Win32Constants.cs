/*
 * Declares Win32 window style and extended window style bit flags as [Flags] enums backed by long,
 * so 0x80000000 stays a positive value and members combine with bitwise OR. Some members share a
 * bit value with another, a few are zero, and others are composites built from the rest.
 */
using System;

namespace Lormelor.Interop
{
    #region WindowStyles (WS__)
    /// <summary>
    /// 窗口类型样式. 
    /// https://msdn.microsoft.com/en-us/library/windows/desktop/ms632600%28v=vs.85%29.aspx
    /// </summary>
    [Flags]
    public enum WindowStyles : long
    {
        /// <summary>
        /// 带边框，不可改变边框粗细，恒为1像素
        /// </summary>
        WS_BORDER = 0x00800000L,
        /// <summary>
        /// 带标题栏有边框
        /// </summary>
        WS_CAPTION       = 0x00C00000L,
        WS_CHILD         = 0x40000000L,
        WS_CLIPCHILDREN  = 0x02000000L,
        WS_CLIPSIBLINGS  = 0x04000000L,
        WS_DISABLED      = 0x08000000L,
        WS_DLGFRAME      = 0x00400000L,
        /// <summary>
        /// WS_GROUP has the same value as WS_MINIMIZEBOX, and WS_TABSTOP the same as
        /// WS_MAXIMIZEBOX, so enum formatting may print either name for those bits.
        /// </summary>
        WS_GROUP         = 0x00020000L,
        WS_HSCROLL       = 0x00100000L,
        WS_MAXIMIZE      = 0x01000000L,
        WS_MAXIMIZEBOX   = 0x00010000L,
        WS_MINIMIZE      = 0x20000000L,
        WS_MINIMIZEBOX   = 0x00020000L,
        /// <summary>
        /// 带标题栏无边框(normal window)
        /// </summary>
        WS_OVERLAPPED   = 0x00000000L,
        /// <summary>
        /// Combines to 0x00CF0000; WS_OVERLAPPED is zero and adds no bits, and a member may refer
        /// to ones declared later in the same enum.
        /// </summary>
        WS_OVERLAPPEDWINDOW = WS_OVERLAPPED | WS_CAPTION | WS_SYSMENU | WS_SIZEFRAME | WS_MINIMIZEBOX | WS_MAXIMIZEBOX,
        /// <summary>
        /// 带边框(使用WS_DLGFRAME创建，不带标题)
        /// </summary>
        WS_POPUP = 0x80000000L, 
        /// <summary>
        /// Combines WS_BORDER, WS_POPUP and WS_SYSMENU into 0x80880000.
        /// </summary>
        WS_POPUPWINDOW = WS_BORDER | WS_POPUP | WS_SYSMENU,
        WS_SIZEFRAME    = 0x00040000L,
        WS_SYSMENU      = 0x00080000L,
        WS_TABSTOP      = 0x00010000L,
        WS_VISIBLE      = 0x10000000L,
        WS_VSCROLL      = 0x00200000L,
        /// <summary>
        /// 与WS_SIZEFRAME的值相同。有边框，可以改变窗口大小。
        /// </summary>
        WS_THICKFRAME = 0x00040000L,
        // New Window Styles
        WS_DMWindow = 0x00030000L,
    }
    #endregion
    #region WindowStylesEx(Wx和WSx)
    /// <summary>
    /// 扩展窗口类型样式. 
    /// https://msdn.microsoft.com/en-us/library/windows/desktop/ff700543%28v=vs.85%29.aspx
    /// </summary>
    [Flags]
    public enum  WindowStylesEx : long
    {
        WS_EX_ACCEPTFILES     = 0x00000010L,
        WS_EX_APPWINDOW       = 0x00040000L,
        WS_EX_CLIENTEDGE      = 0x00000200L,
        WS_EX_COMPOSITED      = 0x02000000L,
        WS_EX_CONTEXTHELP     = 0x00000400L,
        WS_EX_CONTROLPARENT   = 0x00010000L,
        WS_EX_DLGMODALFRAME   = 0x00000001L,
        WS_EX_LAYERED         = 0x00080000L,
        WS_EX_LAYOUTRTL       = 0x00400000L,
        /// <summary>
        /// WS_EX_LEFT, WS_EX_LTRREADING and WS_EX_RIGHTSCROLLBAR are zero, so HasFlag with any of
        /// them is true for every value and they cannot be detected by masking.
        /// </summary>
        WS_EX_LEFT            = 0x00000000L,
        WS_EX_LEFTSCROLLBAR   = 0x00004000L,
        WS_EX_LTRREADING      = 0x00000000L,
        WS_EX_MDICHILD        = 0x00000040L,
        WS_EX_NOACTIVATE      = 0x08000000L,
        WS_EX_NOINHERITLAYOUT = 0x00100000L,
        WS_EX_NOPARENTNOTIFY  = 0x00000004L,
        /// <summary>
        /// Composites: WS_EX_OVERLAPPEDWINDOW works out to 0x300 and WS_EX_PALETTEWINDOW to 0x188.
        /// </summary>
        WS_EX_OVERLAPPEDWINDOW = WS_EX_WINDOWEDGE | WS_EX_CLIENTEDGE,   
        WS_EX_PALETTEWINDOW    = WS_EX_WINDOWEDGE | WS_EX_TOOLWINDOW | WS_EX_TOPMOST, 
        WS_EX_RIGHT           = 0x00001000L,
        WS_EX_RIGHTSCROLLBAR  = 0x00000000L,
        WS_EX_RTLREADING      = 0x00002000L,
        WS_EX_STATICEDGE      = 0x00020000L,
        WS_EX_TOOLWINDOW      = 0x00000080L,
        WS_EX_TOPMOST         = 0x00000008L,
        WS_EX_TRANSPARENT     = 0x00000020L,
        WS_EX_WINDOWEDGE      = 0x00000100L,
    }
    #endregion
}
