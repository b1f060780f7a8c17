/*
 * Local HTTP request with an action name and its payload kept as one raw string.
 */
using Newtonsoft.Json;

namespace Valrivan.ZenlaLia.DM_Lite.Models.DTO
{
    public class HttpLocalRequest
    {
        [JsonProperty("action")]
        public string Action { get; set; }

        [JsonProperty("data")]
        public string Data { get; set; }
    }
}
