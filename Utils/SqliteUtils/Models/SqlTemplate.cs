using System.Collections.Generic;
using Newtonsoft.Json;

namespace SqliteUtils.Models
{
    /// <summary>
    /// One SQL statement sent by the page; the values in Params are bound as named parameters
    /// ("@name", "$name" or ":name" in the SQL), never pasted into the text.
    /// </summary>
    public class SqlTemplate
    {
        [JsonProperty("sql")]
        public string Sql { get; set; }

        [JsonProperty("params")]
        public Dictionary<string, object> Params { get; set; }
    }
}
