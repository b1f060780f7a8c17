using Newtonsoft.Json;

namespace SqliteUtils.Models
{
    /// <summary>
    /// A table the page wants created when it is missing: its columns and, optionally, the
    /// columns of its primary key.
    /// </summary>
    public class CreateTableTemplate
    {
        [JsonProperty("tableName")]
        public string TableName { get; set; }

        [JsonProperty("columns")]
        public ColumnInfo[] Columns { get; set; }

        [JsonProperty("primaryKey")]
        public string[] PrimaryKey { get; set; }
    }

    /// <summary>
    /// A column name and its SQLite type, such as "TEXT" or "INTEGER"; an empty type is allowed.
    /// </summary>
    public class ColumnInfo
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
