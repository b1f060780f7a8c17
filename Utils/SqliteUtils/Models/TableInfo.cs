using Newtonsoft.Json;

namespace SqliteUtils.Models
{
    /// <summary>
    /// The table that JSON rows are written to; when Columns is given only those fields are taken
    /// from each row, otherwise every field of the row is.
    /// </summary>
    public class TableInfo
    {
        [JsonProperty("tableName")]
        public string TableName { get; set; }

        [JsonProperty("columns")]
        public string[] Columns { get; set; }
    }
}
