/*
 * Result of a database call: a data value of any shape or an exception message.
 */
using Newtonsoft.Json;

namespace Valrivan.ZenlaLia.DM_Lite.Models.DTO
{
    public class DatabaseResponse
    {
        [JsonProperty("data")]
        public object Data { get; set; }

        [JsonProperty("exception")]
        public string Exception { get; set; }
    }
}
