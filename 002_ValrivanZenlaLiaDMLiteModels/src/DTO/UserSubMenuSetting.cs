/*
 * JSON model of a sub-menu entry with a name, a title and a URL.
 */
using Newtonsoft.Json;


namespace Valrivan.ZenlaLia.DM_Lite.Models.DTO
{
    public class UserSubMenuSetting
    {
        [JsonProperty("name")]
        public string Name
        {
            get;
            set;
        }

        [JsonProperty("title")]
        public string Title
        {
            get;
            set;
        }

        [JsonProperty("url")]
        public string Url
        {
            get;
            set;
        }
    }
}
