/*
 * Message carrying one menu setting for a new UI tab, held by reference.
 */
using Valrivan.ZenlaLia.DM_Lite.Models.DTO;

namespace Valrivan.ZenlaLia.DM_Lite.Models.Messages
{
    public class AddUITabMessage
    {
        public MenuSetting MenuSetting
        {
            get;
            private set;
        }

        public AddUITabMessage(MenuSetting menuSetting)
        {
            MenuSetting = menuSetting;
        }
    }
}
