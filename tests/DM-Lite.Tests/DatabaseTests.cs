/*
 * Runs SQL through the shared app fixture's Post calls and reads the answer's nested "data"
 * fields. The first test checks that a bound parameter value is stored and matched as plain data.
 * The second checks that a failing statement comes back as exception text in the answer, and that
 * a failing DML batch is rolled back as a whole.
 */
using System.Collections.Generic;
using SqliteUtils.Models;
using Xunit;

namespace DMLite.Tests
{
    /// <summary>
    /// The rules the page relies on, through the local web host as the page reaches the database.
    /// </summary>
    [Collection("app")]
    public class DatabaseTests
    {
        private readonly AppFixture _app;
        public DatabaseTests(AppFixture app) { _app = app; }

        [Fact]
        public void ValueHoldingSqlStaysData()
        {
            // The value holds a quote and a statement terminator, so it must round-trip unchanged
            // through a bound parameter.
            const string name = "O'Brien'); DROP TABLE people;--";
            _app.Post("DatabaseExecuteNonQuery", new SqlTemplate { Sql = "CREATE TABLE IF NOT EXISTS people (name TEXT)" });
            var inserted = _app.Post("DatabaseExecuteNonQuery", new SqlTemplate { Sql = "INSERT INTO people (name) VALUES (@name)", Params = new Dictionary<string, object> { { "name", name } } });
            // The insert marks the parameter with @ and this query marks it with $, and both are
            // bound from the same key "name".
            var rows = _app.Post("DatabaseQueryJson", new SqlTemplate { Sql = "SELECT name FROM people WHERE name = $name", Params = new Dictionary<string, object> { { "name", name } } });

            Assert.Equal(1, (int)inserted["data"]["data"]);
            Assert.Equal(name, (string)rows["data"]["data"][0]["name"]);
        }

        [Fact]
        public void FailingStatementIsAnsweredAsErrorAndDmlBatchIsOneTransaction()
        {
            _app.Post("DatabaseExecuteNonQuery", new SqlTemplate { Sql = "CREATE TABLE IF NOT EXISTS ledger (id INTEGER PRIMARY KEY)" });
            var failed = _app.Post("DatabaseExecuteNonQuery", new SqlTemplate { Sql = "INSERT INTO missing VALUES (1)" });
            var batch = _app.Post("DatabaseExecuteDML", new[]
            {
                new SqlTemplate { Sql = "INSERT INTO ledger (id) VALUES (1)" },
                new SqlTemplate { Sql = "INSERT INTO ledger (id) VALUES (1)" }
            });
            var count = _app.Post("DatabaseExecuteScalar", new SqlTemplate { Sql = "SELECT COUNT(*) FROM ledger" });

            Assert.Contains("no such table", (string)failed["data"]["exception"]);
            Assert.Contains("UNIQUE", (string)batch["data"]["exception"]);
            // Zero holds only if ledger starts empty. The first insert in the batch succeeded, and
            // only a rollback of the whole batch after the UNIQUE failure removes it again.
            Assert.Equal(0, (int)count["data"]["data"]);
        }
    }
}
