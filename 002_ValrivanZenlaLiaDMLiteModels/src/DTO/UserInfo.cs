/*
 * JSON model of a user: a name and that user's menu settings tree.
 */
using Newtonsoft.Json;

namespace Valrivan.ZenlaLia.DM_Lite.Models.DTO
{
    public class UserInfo
    {
        [JsonProperty("name")]
        public string Name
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
    }
}
