using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SqliteUtils.Models;
using Valrivan.ZenlaLia.DM_Lite.Models.DTO;
using Valrivan.ZenlaLia.DM_Lite.Providers;

namespace Valrivan.ZenlaLia.DM_Lite.Services
{
    /// <summary>
    /// The page's local SQLite database under %AppData%\DM-Lite. Every call takes one lock, so the
    /// parallel fills of LocalWebHostService run one after another on the single connection. A
    /// call never throws: its result, or the error text, comes back in a DatabaseResponse, which
    /// callers put into HttpLocalResponse.Data or send to the page with Shell_DatabaseResponse.
    /// </summary>
    public class DatabaseService
    {
        #region singleton
        private static readonly DatabaseService _instance = new DatabaseService();
        private DatabaseService() { }
        public static DatabaseService Instance
        {
            get { return _instance; }
        }
        #endregion

        private static readonly string _fileDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DM-Lite");
        private static readonly string _databasePath = Path.Combine(_fileDir, "dmlite.db");
        private static readonly string _backupPath = Path.Combine(_fileDir, "dmlite.backup.db");

        private readonly LoggerAdapter _logger = new LoggerAdapter(log4net.LogManager.GetLogger(typeof(DatabaseService)));
        private readonly object _sync = new object();
        private SqliteConnection _connection;

        public void Initialize()
        {
            try
            {
                _logger.LogMethodEnter();
                lock (_sync)
                {
                    if (_connection != null) return;
                    SQLitePCL.Batteries_V2.Init();
                    Directory.CreateDirectory(_fileDir);
                    _connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = _databasePath }.ToString());
                    _connection.Open();
                }
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }

        /// <summary>
        /// Copies the database to dmlite.backup.db; a failure is only logged.
        /// </summary>
        public void BackupDatabaseToLocal()
        {
            try
            {
                _logger.LogMethodEnter();
                lock (_sync)
                {
                    if (_connection == null) return;
                    using (var backup = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = _backupPath }.ToString()))
                    {
                        backup.Open();
                        _connection.BackupDatabase(backup);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogMethodException(ex);
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }

        /// <summary>
        /// CREATE TABLE IF NOT EXISTS from the template; names are quoted, a type may hold only
        /// letters, digits, spaces, parentheses and commas. Data: true.
        /// </summary>
        public DatabaseResponse CreateTableIfNotExistsInternal(CreateTableTemplate template)
        {
            return Run(() =>
            {
                if (template.Columns == null || template.Columns.Length == 0)
                {
                    throw new ArgumentException("columns can't be empty");
                }
                var columns = template.Columns.Select(c =>
                {
                    var type = c.Type ?? string.Empty;
                    if (!Regex.IsMatch(type, @"^[\w\s(),]*$"))
                    {
                        throw new ArgumentException(string.Format("invalid column type: {0}", type));
                    }
                    return (QuoteName(c.Name) + " " + type).Trim();
                }).ToList();
                if (template.PrimaryKey != null && template.PrimaryKey.Length > 0)
                {
                    columns.Add(string.Format("PRIMARY KEY ({0})", string.Join(", ", template.PrimaryKey.Select(QuoteName))));
                }
                var sql = string.Format("CREATE TABLE IF NOT EXISTS {0} ({1})", QuoteName(template.TableName), string.Join(", ", columns));
                NonQuery(new SqlTemplate { Sql = sql }, null);
                return true;
            });
        }

        /// <summary>
        /// Data: the rows, each an object of column name to value.
        /// </summary>
        public DatabaseResponse QueryDataInternal(SqlTemplate sqlTemplate)
        {
            return Run(() => Query(sqlTemplate));
        }

        /// <summary>
        /// Data: one row list per template, in order.
        /// </summary>
        public DatabaseResponse QueryDatasInternal(SqlTemplate[] sqlTemplates)
        {
            return Run(() => sqlTemplates.Select(Query).ToList());
        }

        /// <summary>
        /// Data: the number of rows changed.
        /// </summary>
        public DatabaseResponse ExecuteNonQueryInternal(SqlTemplate sqlTemplate)
        {
            return Run(() => NonQuery(sqlTemplate, null));
        }

        /// <summary>
        /// Data: the first column of the first row, or null.
        /// </summary>
        public DatabaseResponse ExecuteScalarInternal(SqlTemplate sqlTemplate)
        {
            return Run(() =>
            {
                using (var command = CreateCommand(sqlTemplate, null))
                {
                    return command.ExecuteScalar();
                }
            });
        }

        /// <summary>
        /// Runs the statements in one transaction: all of them or, on an error, none. Data: the
        /// number of rows each one changed.
        /// </summary>
        public DatabaseResponse ExecuteDMLInternal(SqlTemplate[] sqlTemplates)
        {
            return Run(() => InTransaction(transaction =>
                sqlTemplates.Select(t => NonQuery(t, transaction)).ToList()));
        }

        /// <summary>
        /// INSERT OR REPLACE of every row in one transaction; the columns are TableInfo.Columns or,
        /// when it has none, the fields of each row. Nested objects and arrays are stored as JSON
        /// text. Data: the number of rows written.
        /// </summary>
        public DatabaseResponse InsertOrReplaceDatasInternal(TableInfo tableInfo, IEnumerable<Dictionary<string, object>> rows)
        {
            return Run(() => InTransaction(transaction =>
            {
                var count = 0;
                foreach (var row in rows ?? Enumerable.Empty<Dictionary<string, object>>())
                {
                    var columns = tableInfo.Columns != null && tableInfo.Columns.Length > 0 ? tableInfo.Columns : row.Keys.ToArray();
                    var sql = string.Format("INSERT OR REPLACE INTO {0} ({1}) VALUES ({2})",
                        QuoteName(tableInfo.TableName),
                        string.Join(", ", columns.Select(QuoteName)),
                        string.Join(", ", columns.Select((c, i) => "@p" + i)));
                    var parameters = columns.Select((c, i) => new { c, i })
                        .ToDictionary(x => "@p" + x.i, x => row.ContainsKey(x.c) ? row[x.c] : null);
                    count += NonQuery(new SqlTemplate { Sql = sql, Params = parameters }, transaction);
                }
                return count;
            }));
        }

        private DatabaseResponse Run(Func<object> action)
        {
            try
            {
                lock (_sync)
                {
                    if (_connection == null)
                    {
                        throw new InvalidOperationException("database is not initialized");
                    }
                    return new DatabaseResponse { Data = action() };
                }
            }
            catch (Exception ex)
            {
                _logger.LogMethodException(ex);
                return new DatabaseResponse { Exception = ex.Message };
            }
        }

        private T InTransaction<T>(Func<SqliteTransaction, T> action)
        {
            using (var transaction = _connection.BeginTransaction())
            {
                var result = action(transaction);
                transaction.Commit();
                return result;
            }
        }

        private int NonQuery(SqlTemplate sqlTemplate, SqliteTransaction transaction)
        {
            using (var command = CreateCommand(sqlTemplate, transaction))
            {
                return command.ExecuteNonQuery();
            }
        }

        private List<Dictionary<string, object>> Query(SqlTemplate sqlTemplate)
        {
            var rows = new List<Dictionary<string, object>>();
            using (var command = CreateCommand(sqlTemplate, null))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = new Dictionary<string, object>();
                    for (var i = 0; i < reader.FieldCount; i++)
                    {
                        row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }

        /// <summary>
        /// The template's values are bound as parameters; a name without a prefix matches @name,
        /// $name or :name in the SQL.
        /// </summary>
        private SqliteCommand CreateCommand(SqlTemplate sqlTemplate, SqliteTransaction transaction)
        {
            var command = _connection.CreateCommand();
            command.CommandText = sqlTemplate.Sql;
            command.Transaction = transaction;
            if (sqlTemplate.Params != null)
            {
                foreach (var param in sqlTemplate.Params)
                {
                    var value = param.Value is JToken ? ((JToken)param.Value).ToString(Formatting.None) : param.Value;
                    command.Parameters.AddWithValue(param.Key, value ?? DBNull.Value);
                }
            }
            return command;
        }

        private static string QuoteName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("table or column name can't be empty");
            }
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}
