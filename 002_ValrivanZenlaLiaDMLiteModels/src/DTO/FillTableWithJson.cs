/*
 * JSON request to fill a table, giving the table name, its field names and a list of JSON URLs.
 */
using Newtonsoft.Json;

namespace Valrivan.ZenlaLia.DM_Lite.Models.DTO
{
    public class FillTableWithJson
    {
        [JsonProperty("tableName")]
        public string TableName { get; set; }

        [JsonProperty("tableFields")]
        public string[] TableFields { get; set; }

        [JsonProperty("jsonUrls")]
        public string[] JsonUrls { get; set; }
    }
}
