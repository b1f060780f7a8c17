/*
 * Holds the flag values for the User32 SetWindowPos call as int constants; they combine with
 * bitwise OR, e.g. NOSIZE | NOMOVE gives 0x0003.
 */
namespace Valrivan.ZenlaLia.Controls
{
    /// <summary>
    /// 使用 User32 的 SetWindowPos 方法重新调整其位置或者层叠关系
    /// </summary>
    internal class SetWindowPos
    {
        public const int NOSIZE = 0x0001;
        public const int NOMOVE = 0x0002;
        public const int NOZORDER = 0x0004;
        public const int NOREDRAW = 0x0008;
        public const int NOACTIVATE = 0x0010;
        public const int DRAWFRAME = 0x0020;
        /// <summary>
        /// Shares 0x0020 with DRAWFRAME, just as NOREPOSITION shares 0x0200 with NOOWNERZORDER.
        /// </summary>
        public const int FRAMECHANGED = 0x0020;
        public const int SHOWWINDOW = 0x0040;
        public const int HIDEWINDOW = 0x0080;
        public const int NOCOPYBITS = 0x0100;
        public const int NOOWNERZORDER = 0x0200;
        public const int NOREPOSITION = 0x0200;
        public const int NOSENDCHANGING = 0x0400;
        public const int DEFERERASE = 0x2000;
        public const int ASYNCWINDOWPOS = 0x4000;
    }
}
