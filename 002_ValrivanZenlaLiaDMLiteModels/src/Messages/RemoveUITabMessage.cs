/*
 * Message carrying, by reference, the menu setting of a UI tab to remove.
 */
using Valrivan.ZenlaLia.DM_Lite.Models.DTO;

namespace Valrivan.ZenlaLia.DM_Lite.Models.Messages
{
    public class RemoveUITabMessage
    {
        public MenuSetting MenuSetting
        {
            get;
            private set;
        }

        public RemoveUITabMessage(MenuSetting menuSetting)
        {
            MenuSetting = menuSetting;
        }
    }
}
