/*
 * JSON model for one advertisement: its type, navigation source, title and id, image URL and popup
 * URL, each bound to a camelCase key.
 */
using Newtonsoft.Json;

namespace Valrivan.ZenlaLia.DM_Lite.Models.DTO
{
    public class Advertisement

    {
        /// <summary>
        /// Json.NET reads the AdvertType enum from either its number or its member name.
        /// </summary>
        [JsonProperty("type")]
        public AdvertType Type
        {
            get;
            set;
        }

        [JsonProperty("navSource")]
        public string NavSource
        {
            get;
            set;
        }

        [JsonProperty("navTitle")]
        public string NavTitle
        {
            get;
            set;
        }

        [JsonProperty("navId")]
        public string NavId
        {
            get;
            set;
        }

        [JsonProperty("imageUrl")]
        public string ImageUrl
        {
            get;
            set;
        }

        [JsonProperty("popupUrl")]
        public string PopupUrl
        {
            get;
            set;
        }
    }
}
