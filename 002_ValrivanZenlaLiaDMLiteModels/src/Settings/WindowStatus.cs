/*
 * Plain window state record: size, position, a pin flag and the window state as an integer. No
 * checks are made, so any values are kept as set.
 */
namespace Valrivan.ZenlaLia.DM_Lite.Models.Settings
{
    public class WindowStatus
    {
        public double Width
        {
            get;
            set;
        }

        public double Height
        {
            get;
            set;
        }

        public double Top
        {
            get;
            set;
        }

        public double Left
        {
            get;
            set;
        }

        public bool IsPin
        {
            get;
            set;
        }

        public int WindowState
        {
            get;
            set;
        }
    }
}
