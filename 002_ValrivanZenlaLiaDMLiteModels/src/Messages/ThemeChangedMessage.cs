/*
 * Message carrying the new theme as an integer code, set once in the constructor.
 */
namespace Valrivan.ZenlaLia.DM_Lite.Models.Messages
{
    public class ThemeChangedMessage
    {
        public int ThemeType
        {
            get;
            private set;
        }

        public ThemeChangedMessage(int themeType)
        {
            ThemeType = themeType;
        }
    }
}
