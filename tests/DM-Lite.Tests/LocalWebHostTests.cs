/*
 * Drives the app's local web host end to end through the shared fixture's Post helper, which
 * returns the parsed JSON reply. One test creates a table, fills it from a JSON array and queries
 * it back, and each call relies on the table made by the one before. The other test checks that a
 * foreign user agent and an unknown action name each come back as error messages.
 */
using Newtonsoft.Json;
using SqliteUtils.Models;
using Xunit;

namespace DMLite.Tests
{
    /// <summary>
    /// The "app" collection gives each class in it one shared started fixture, and xUnit does not
    /// run those classes in parallel.
    /// </summary>
    [Collection("app")]
    public class LocalWebHostTests
    {
        private readonly AppFixture _app;
        public LocalWebHostTests(AppFixture app) { _app = app; }

        [Fact]
        public void HostCreatesFillsAndQueriesATable()
        {
            var created = _app.Post("DatabaseCreateTableIfNotExists", new CreateTableTemplate
            {
                TableName = "hostItems",
                Columns = new[] { new ColumnInfo { Name = "id", Type = "INTEGER" }, new ColumnInfo { Name = "name", Type = "TEXT" } },
                PrimaryKey = new[] { "id" }
            });
            var filled = _app.Post("DatabaseFillTableWithJson", new { tableInfo = new TableInfo { TableName = "hostItems" }, jsonArray = new[] { new { id = 1, name = "a" }, new { id = 2, name = "b" } } });
            var rows = _app.Post("DatabaseQueryJson", new SqlTemplate { Sql = "SELECT id, name FROM hostItems ORDER BY id" });

            Assert.True((bool)created["data"]["data"]);
            Assert.Equal(2, (int)filled["data"]["data"]);
            // The rows are compared as compact JSON text, so the ORDER BY and the selected column
            // order both shape the expected string.
            Assert.Equal("[{\"id\":1,\"name\":\"a\"},{\"id\":2,\"name\":\"b\"}]", rows["data"]["data"].ToString(Formatting.None));
        }

        [Fact]
        public void HostAnswersWrongUserAgentAndUnknownActionWithErrors()
        {
            var wrongAgent = _app.Post("DatabaseQueryJson", new SqlTemplate { Sql = "SELECT 1" }, "Mozilla/5.0 other");
            var unknown = _app.Post("NoSuchAction", new { });

            Assert.Equal("Authorization error", (string)wrongAgent["message"]);
            Assert.Equal("Cannot find action: NoSuchAction", (string)unknown["message"]);
        }
    }
}
