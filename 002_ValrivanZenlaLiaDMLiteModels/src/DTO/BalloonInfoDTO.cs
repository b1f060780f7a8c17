/*
 * JSON model for a balloon popup with snake_case keys: browser id, title, HTML content, line
 * height, action, URL and cached data.
 */
using Newtonsoft.Json;

namespace Valrivan.ZenlaLia.DM_Lite.Models.DTO
{
    public class BalloonInfoDTO
    {
        [JsonProperty("browser_id")]
        public string browserId { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// Nullable, so a missing line_height stays null rather than 0.
        /// </summary>
        [JsonProperty("line_height")]
        public double? LineHeight { get; set; }

        [JsonProperty("html_content")]
        public string HtmlContent { get; set; }

        [JsonProperty("action")]
        public BalloonAction Action { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("cache_data")]
        public string CacheData { get; set; }
    }
}
