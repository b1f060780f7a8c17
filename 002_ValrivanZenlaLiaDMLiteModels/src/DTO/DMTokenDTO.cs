/*
 * JSON model of a token made of a random value, a timestamp and a signature, all kept as strings.
 */
using Newtonsoft.Json;

namespace Valrivan.ZenlaLia.DM_Lite.Models.DTO
{
    public class DMTokenDTO
    {
        [JsonProperty("rand")]
        public string Rand { get; set; }

        [JsonProperty("timestamp")]
        public string Timestamp { get; set; }

        [JsonProperty("signature")]
        public string signature { get; set; }
    }
}
