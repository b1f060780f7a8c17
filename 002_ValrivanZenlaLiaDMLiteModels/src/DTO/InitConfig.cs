/*
 * JSON startup configuration: user info, menu settings, ads and a default menu setting. Menu
 * settings arrive both here and inside UserInfo.
 */
using Newtonsoft.Json;

namespace Valrivan.ZenlaLia.DM_Lite.Models.DTO
{
    public class InitConfig
    {
        [JsonProperty("userInfo")]
        public UserInfo UserInfo
        {
            get;
            set;
        }

        [JsonProperty("menuSettings")]
        public MenuSetting[] MenuSettings
        {
            get;
            set;
        }

        [JsonProperty("ads")]
        public Advertisement[] Ads
        {
            get;
            set;
        }

        /// <summary>
        /// A single MenuSetting, unlike the MenuSettings array.
        /// </summary>
        [JsonProperty("defaultMenuSetting")]
        public MenuSetting DefaultMenuSetting
        {
            get;
            set;
        }
    }
}
