/*
 * Runs a localhost HTTP endpoint that accepts Base64-encoded JSON requests and checks the caller's
 * user agent against user settings. It then sends each request by action name to a handler that
 * works through DatabaseService. Initialize must run first: it builds the WebServer on the
 * configured port, fills the action table and starts listening, and Stop shuts the server down.
 * Every request ends as an HttpLocalResponse serialized to JSON. Rejected or unparseable input
 * gets Code -1 and any other exception gets Code -2. The fill handlers can also download gzip
 * payloads by URL, optionally AES-decrypt them, and insert or replace the rows into a table.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using Valrivan.ZenlaLia.DM_Lite.Models.DTO;
using Valrivan.ZenlaLia.DM_Lite.Providers;
using Valrivan.ZenlaLia.Utils.Helpers;
using log4net;
using Newtonsoft.Json;
using SqliteUtils.Models;

namespace Valrivan.ZenlaLia.DM_Lite.Services
{
    public class LocalWebHostService
    {
        /// <summary>
        /// Created eagerly, and the private constructor leaves Instance as the only way to reach
        /// it, so the handler table and web server are shared by the whole process.
        /// </summary>
        private static readonly LocalWebHostService _instance = new LocalWebHostService();

        public static LocalWebHostService Instance
        {
            get
            {
                return _instance;
            }
        }

        private readonly HttpService _httpService = HttpService.Instance;

        private readonly DatabaseService _databaseService = DatabaseService.Instance;

        private readonly LoggerAdapter _logger = new LoggerAdapter(LogManager.GetLogger(typeof(LocalWebHostService)));

        /// <summary>
        /// Maps lower-cased action names to handlers; SendResponseInternal trims and lower-cases
        /// the incoming action before lookup, so every key must be stored lower-case to be
        /// reachable.
        /// </summary>
        internal readonly IDictionary<string, Func<string, HttpLocalResponse>> _requestHandleDict = new ConcurrentDictionary<string, Func<string, HttpLocalResponse>>();

        /// <summary>
        /// Returned for recognized rejections: no body, wrong user agent, undecodable body or
        /// payload, or an unknown action.
        /// </summary>
        private readonly int _knownIssueCode = -1;

        /// <summary>
        /// Returned by the outer catch in SendResponseInternal for any exception that escapes
        /// dispatch, with the exception text as the message.
        /// </summary>
        private readonly int _unKnownIssueCode = -2;

        /// <summary>
        /// Key bytes for EncryptHelper.AesDecrypt; they are converted to a string with UTF-8 on
        /// each call rather than passed as bytes.
        /// </summary>
        private readonly byte[] _key = new byte[] { 22, 48, 23, 125, 127, 59, 50, 15, 40, 20, 14, 127, 91, 33, 103, 6 };

        /// <summary>
        /// Assigned in Initialize, so Stop requires Initialize to have run first.
        /// </summary>
        private WebServer _webServer;

        private readonly UserSettingsService _userSettingsService = UserSettingsService.Instance;

        private LocalWebHostService()
        { }

        public void Initialize()
        {
            try
            {
                _logger.LogMethodEnter();

                var url = String.Format("http://localhost:{0}/", _userSettingsService.UserSettings.LocalPort);

                // SendResponse is handed to WebServer as the callback that produces each response
                // body.
                _webServer = new WebServer(SendResponse, new string[] { url });

                // Keys are lower-cased to match the lookup in SendResponseInternal; Add throws on
                // a duplicate key, so a second Initialize call fails here after _webServer has
                // already been replaced.
                _requestHandleDict.Add("DatabaseCreateTableIfNotExists".ToLower(), HandleDatabaseCreateTableIfNotExists);

                _requestHandleDict.Add("DatabaseExecuteDML".ToLower(), HandleDatabaseExecuteDML);

                _requestHandleDict.Add("DatabaseExecuteNonQuery".ToLower(), HandleDatabaseExecuteNonQuery);

                _requestHandleDict.Add("DatabaseExecuteScalar".ToLower(), HandleDatabaseExecuteScalar);

                _requestHandleDict.Add("DatabaseQueryJson".ToLower(), HandleDatabaseQueryJson);

                _requestHandleDict.Add("DatabaseQueryJsons".ToLower(), HandleDatabaseQueryJsons);

                _requestHandleDict.Add("DatabaseFillTableWithJson".ToLower(), HandleDatabaseFillTableWithJson);

                _requestHandleDict.Add("DatabaseFillTableWithJsonUrl".ToLower(), HandleDatabaseFillTableWithJsonUrl);

                // The two encrypted-fill actions are served by handlers whose names differ from
                // their keys.
                _requestHandleDict.Add("DatabaseFillTableWithJsonUrlEncrypt".ToLower(), HandleDatabaseFillWithJsonUrlEncrypt);

                _requestHandleDict.Add("DatabaseFillTableWithBatchJsonUrlEncrypt".ToLower(), HandleDatabaseFillWithBatchJsonUrlEncrypt);

                // Started last so the handler table is complete before requests are served.
                _webServer.Run();
            }
            catch (Exception ex)
            {
                // Failures are logged, reported through HttpService.PushError and rethrown so the
                // caller sees that startup failed.
                _logger.LogMethodException(ex);
                _httpService.PushError(ex, "LocalWebHostService.Run", true);
                throw ex;
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }

        public void Stop()
        {
            try
            {
                _logger.LogMethodEnter();
                _webServer.Stop();
            }
            catch (Exception ex)
            {
                // Same log, report and rethrow sequence as Initialize.
                _logger.LogMethodException(ex);
                _httpService.PushError(ex, "LocalWebHostService.Stop", true);
                throw ex;
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }

        /// <summary>
        /// Errors reach the client as a serialized HttpLocalResponse with a code and message,
        /// because SendResponseInternal catches exceptions instead of letting them through.
        /// </summary>
        private string SendResponse(HttpListenerRequest request)
        {
            var data = SendResponseInternal(request);
            return JsonConvert.SerializeObject(data);
        }

        /// <summary>
        /// Checks run in order: body present, user agent match, Base64 and JSON decode, then action
        /// lookup; the first failing check returns Code -1 without running a handler.
        /// </summary>
        private HttpLocalResponse SendResponseInternal(HttpListenerRequest request)
        {
            try
            {
                if (!request.HasEntityBody)
                {
                    return new HttpLocalResponse
                    {
                        Code = _knownIssueCode,
                        Message = "Cannot resolve content."
                    };
                }

                var userAgent = request.UserAgent;
                // Compared case-insensitively; a request without a User-Agent header gives null,
                // which Equals treats as unequal, while a null configured value throws and comes
                // back as Code -2.
                if (!_userSettingsService.UserSettings.UserAgent.Equals(userAgent, StringComparison.OrdinalIgnoreCase))
                {
                    return new HttpLocalResponse
                    {
                        Code = _knownIssueCode,
                        Message = "Authorization error"
                    };
                }

                string content = "";
                using (var ops = request.InputStream)
                {
                    // The text is read with the request's declared content encoding before it is
                    // Base64-decoded.
                    using (var reader = new StreamReader(ops, request.ContentEncoding))
                    {
                        content = reader.ReadToEnd();
                    }
                }

                HttpLocalRequest httpRequest;
                try
                {
                    // base64 解密
                    byte[] bytes = Convert.FromBase64String(content);
                    // The decoded bytes are read as UTF-8 JSON and mapped to HttpLocalRequest; a
                    // failure in any of these steps returns Code -1 instead of -2.
                    String decodedString = Encoding.UTF8.GetString(bytes);
                    httpRequest = JsonConvert.DeserializeObject<HttpLocalRequest>(decodedString);
                }
                catch (Exception ex)
                {
                    var response = new HttpLocalResponse();
                    response.Code = _knownIssueCode;
                    response.Message = "Cannot convert request body content.";
                    _logger.LogMethodException(ex);
                    return response;
                }
                // For example " DatabaseQueryJson " becomes "databasequeryjson" and matches its
                // key. A missing Action becomes an empty string and reaches the not-found branch.
                // A body that decodes to JSON null leaves httpRequest null, and the resulting
                // exception is returned as Code -2.
                var action = (httpRequest.Action ?? string.Empty).Trim().ToLower();
                if (_requestHandleDict.ContainsKey(action))
                {
                    var handler = _requestHandleDict[action];
                    // Data is passed on as a raw JSON string, and each handler deserializes it
                    // into its own request type.
                    var result = handler(httpRequest.Data);
                    return result;
                }
                else
                {
                    // The message echoes the action as sent, before trimming and lower-casing.
                    return new HttpLocalResponse
                    {
                        Code = _knownIssueCode,
                        Message = String.Format("Cannot find action: {0}", httpRequest.Action)
                    };
                }
            }
            catch (Exception ex)
            {
                // Also covers exceptions from a handler after its payload parsed, such as database
                // or download errors, so they return -2 rather than -1.
                return new HttpLocalResponse
                {
                    Code = _unKnownIssueCode,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Follows the pattern shared by all the handlers: deserialize Data into a request type,
        /// return Code -1 with a logged message if that fails, otherwise call DatabaseService and
        /// put its result in Data. Exceptions from DatabaseService are not caught here and become
        /// Code -2 in SendResponseInternal.
        /// </summary>
        private HttpLocalResponse HandleDatabaseCreateTableIfNotExists(string data)
        {
            try
            {
                _logger.LogMethodEnter();

                var response = new HttpLocalResponse();
                CreateTableTemplate createTableTemplate;
                try
                {
                    createTableTemplate = JsonConvert.DeserializeObject<CreateTableTemplate>(data);
                }
                catch
                {
                    response.Code = _knownIssueCode;
                    response.Message = "Cannot convert to \"CreateTableTemplate\"";
                    var errorMsg = String.Format("HandleDatabaseCreateTableIfNotExists: Cannot convert to \"CreateTableTemplate\", data: {0}", data);
                    _logger.LogMethodException(new Exception(errorMsg));
                    return response;
                }

                var executeResult = _databaseService.CreateTableIfNotExistsInternal(createTableTemplate);
                // The result object is serialized together with the rest of the response in
                // SendResponse.
                response.Data = executeResult;

                return response;
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }

        /// <summary>
        /// Runs one SqlTemplate query; HandleDatabaseQueryJsons is the array form.
        /// </summary>
        private HttpLocalResponse HandleDatabaseQueryJson(string data)
        {
            var response = new HttpLocalResponse();
            SqlTemplate sqlTemplate;
            try
            {
                sqlTemplate = JsonConvert.DeserializeObject<SqlTemplate>(data);
            }
            catch
            {
                response.Code = _knownIssueCode;
                response.Message = "Cannot convert to \"SqlTemplate\"";
                var errorMsg = String.Format("HandleDatabaseQueryJson: Cannot convert to \"SqlTemplate\", data: {0}", data);
                _logger.LogMethodException(new Exception(errorMsg));
                return response;
            }

            var executeResult = _databaseService.QueryDataInternal(sqlTemplate);
            response.Data = executeResult;

            return response;
        }

        /// <summary>
        /// Data must be a JSON array of SqlTemplate objects, and the whole array goes to
        /// QueryDatasInternal in one call.
        /// </summary>
        private HttpLocalResponse HandleDatabaseQueryJsons(string data)
        {
            var response = new HttpLocalResponse();
            SqlTemplate[] sqlTemplates;
            try
            {
                sqlTemplates = JsonConvert.DeserializeObject<SqlTemplate[]>(data);
            }
            catch
            {
                response.Code = _knownIssueCode;
                response.Message = "Cannot convert to \"SqlTemplate\"";
                var errorMsg = String.Format("HandleDatabaseQueryJsons: Cannot convert to \"SqlTemplate\", data: {0}", data);
                _logger.LogMethodException(new Exception(errorMsg));
                return response;
            }

            var executeResult = _databaseService.QueryDatasInternal(sqlTemplates);
            response.Data = executeResult;

            return response;
        }

        /// <summary>
        /// Same shape as HandleDatabaseQueryJson but calls ExecuteNonQueryInternal.
        /// </summary>
        private HttpLocalResponse HandleDatabaseExecuteNonQuery(string data)
        {
            var response = new HttpLocalResponse();
            SqlTemplate sqlTemplate;
            try
            {
                sqlTemplate = JsonConvert.DeserializeObject<SqlTemplate>(data);
            }
            catch
            {
                response.Code = _knownIssueCode;
                response.Message = "Cannot convert to \"SqlTemplate\"";
                var errorMsg = String.Format("HandleDatabaseExecuteNonQuery: Cannot convert to \"SqlTemplate\", data: {0}", data);
                _logger.LogMethodException(new Exception(errorMsg));
                return response;
            }

            var executeResult = _databaseService.ExecuteNonQueryInternal(sqlTemplate);
            response.Data = executeResult;

            return response;
        }

        /// <summary>
        /// Same shape as HandleDatabaseQueryJson but calls ExecuteScalarInternal, whose single
        /// value becomes Data.
        /// </summary>
        private HttpLocalResponse HandleDatabaseExecuteScalar(string data)
        {
            var response = new HttpLocalResponse();
            SqlTemplate sqlTemplate;
            try
            {
                sqlTemplate = JsonConvert.DeserializeObject<SqlTemplate>(data);
            }
            catch
            {
                response.Code = _knownIssueCode;
                response.Message = "Cannot convert to \"SqlTemplate\"";
                var errorMsg = String.Format("HandleDatabaseExecuteScalar: Cannot convert to \"SqlTemplate\", data: {0}", data);
                _logger.LogMethodException(new Exception(errorMsg));
                return response;
            }

            var executeResult = _databaseService.ExecuteScalarInternal(sqlTemplate);
            response.Data = executeResult;

            return response;
        }

        /// <summary>
        /// Takes an array, so even one statement must be sent wrapped as a one-element JSON array.
        /// </summary>
        private HttpLocalResponse HandleDatabaseExecuteDML(string data)
        {
            var response = new HttpLocalResponse();
            SqlTemplate[] sqlTemplates;
            try
            {
                sqlTemplates = JsonConvert.DeserializeObject<SqlTemplate[]>(data);
            }
            catch
            {
                response.Code = _knownIssueCode;
                response.Message = "Cannot convert to \"SqlTemplate[]\"";
                var errorMsg = String.Format("HandleDatabaseExecuteDML: Cannot convert to \"SqlTemplate[]\", data: {0}", data);
                _logger.LogMethodException(new Exception(errorMsg));
                return response;
            }

            var executeResult = _databaseService.ExecuteDMLInternal(sqlTemplates);
            response.Data = executeResult;

            return response;
        }

        /// <summary>
        /// Rows arrive inline as a JSON array of objects, each read as a column-name-to-value
        /// dictionary, and are inserted or replaced into the table described by TableInfo.
        /// </summary>
        private HttpLocalResponse HandleDatabaseFillTableWithJson(string data)
        {
            var response = new HttpLocalResponse();
            DatabaseFillTableWithJsonRequestBody requestBody;
            try
            {
                requestBody = JsonConvert.DeserializeObject<DatabaseFillTableWithJsonRequestBody>(data);
            }
            catch
            {
                response.Code = _knownIssueCode;
                response.Message = "Cannot convert to \"DatabaseFillTableWithJsonRequestBody\"";
                var errorMsg = String.Format("HandleDatabaseFillTableWithJson: Cannot convert to \"DatabaseFillTableWithJsonRequestBody\", data: {0}", data);
                _logger.LogMethodException(new Exception(errorMsg));
                return response;
            }

            var executeResult = _databaseService.InsertOrReplaceDatasInternal(requestBody.TableInfo, requestBody.JsonArray);
            response.Data = executeResult;

            return response;
        }

        /// <summary>
        /// Like HandleDatabaseFillTableWithJson, but the rows are downloaded from JsonUrl as gzip
        /// bytes. Download, decompression and parse errors are not caught here and come back as
        /// Code -2.
        /// </summary>
        private HttpLocalResponse HandleDatabaseFillTableWithJsonUrl(string data)
        {
            try
            {
                _logger.LogMethodEnter();
                var response = new HttpLocalResponse();
                DatabaseFillTableWithJsonUrlRequestBody requestBody;
                try
                {
                    requestBody = JsonConvert.DeserializeObject<DatabaseFillTableWithJsonUrlRequestBody>(data);
                }
                catch
                {
                    response.Code = _knownIssueCode;
                    response.Message = "Cannot convert to \"HandleDatabaseFillTableWithJsonUrlRequestBody\"";
                    var errorMsg = String.Format("HandleDatabaseFillTableWithJsonUrl: Cannot convert to \"HandleDatabaseFillTableWithJsonUrlRequestBody\", data: {0}", data);
                    _logger.LogMethodException(new Exception(errorMsg));
                    return response;
                }

                var bytes = _httpService.GetBytesFromGzipUrl(requestBody.JsonUrl);

                var json = IOHelper.DecompressGzFile(bytes);
                // The decompressed text must be a JSON array of objects, and each object becomes
                // one column-to-value dictionary.
                var jsonArray = JsonConvert.DeserializeObject<IEnumerable<Dictionary<string, object>>>(json);

                var executeResult = _databaseService.InsertOrReplaceDatasInternal(requestBody.TableInfo, jsonArray);

                response.Data = executeResult;

                return response;
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }

        /// <summary>
        /// Same as HandleDatabaseFillTableWithJsonUrl with one more step: the downloaded bytes are
        /// AES-decrypted before decompression, so the file at the URL must be gzip data that was
        /// then encrypted.
        /// </summary>
        private HttpLocalResponse HandleDatabaseFillWithJsonUrlEncrypt(string data)
        {
            try
            {
                _logger.LogMethodEnter();
                var response = new HttpLocalResponse();
                DatabaseFillTableWithJsonUrlRequestBody requestBody;
                try
                {
                    requestBody = JsonConvert.DeserializeObject<DatabaseFillTableWithJsonUrlRequestBody>(data);
                }
                catch
                {
                    response.Code = _knownIssueCode;
                    response.Message = "Cannot convert to \"HandleDatabaseFillTableWithJsonUrlRequestBody\"";
                    var errorMsg = String.Format("HandleDatabaseFillWithJsonUrlEncrypt: Cannot convert to \"DatabaseFillTableWithJsonUrlRequestBody\", data: {0}", data);
                    _logger.LogMethodException(new Exception(errorMsg));
                    return response;
                }

                var bytes = _httpService.GetBytesFromGzipUrl(requestBody.JsonUrl);

                // Decryption must come before decompression; in the other order the gzip reader
                // would get ciphertext.
                bytes = EncryptHelper.AesDecrypt(bytes, Encoding.UTF8.GetString(_key));

                var json = IOHelper.DecompressGzFile(bytes);
                var jsonArray = JsonConvert.DeserializeObject<IEnumerable<Dictionary<string, object>>>(json);

                var executeResult = _databaseService.InsertOrReplaceDatasInternal(requestBody.TableInfo, jsonArray);

                response.Data = executeResult;

                return response;
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }

        /// <summary>
        /// Loads several encrypted gzip files into one table, running the steps of
        /// HandleDatabaseFillWithJsonUrlEncrypt for each URL. Data holds a list with one result per
        /// URL.
        /// </summary>
        private HttpLocalResponse HandleDatabaseFillWithBatchJsonUrlEncrypt(string data)
        {
            try
            {
                _logger.LogMethodEnter();
                HttpLocalResponse response = new HttpLocalResponse();
                DatabaseFillWithBatchJsonUrlEncryptRequestBody requestBody;
                try
                {
                    requestBody = JsonConvert.DeserializeObject<DatabaseFillWithBatchJsonUrlEncryptRequestBody>(data);
                }
                catch
                {
                    response.Code = _knownIssueCode;
                    response.Message = "Cannot convert to \"DatabaseFillWithBatchJsonUrlEncryptRequestBody\"";
                    var errorMsg = String.Format("HandleDatabaseFillWithBatchJsonUrlEncrypt: Cannot convert to \"DatabaseFillWithBatchJsonUrlEncryptRequestBody\", data: {0}", data);
                    _logger.LogMethodException(new Exception(errorMsg));
                    return response;
                }

                // PLINQ runs the per-URL pipelines on several threads, so
                // InsertOrReplaceDatasInternal can be called concurrently for the same table.
                // Without AsOrdered, the order of the result list is not tied to the order of
                // JsonUrls. An exception for any URL fails the whole call (PLINQ wraps it in an
                // AggregateException) and the response is Code -2.
                var executeResults = requestBody.JsonUrls.AsParallel().Select(jsonUrl =>
                {
                    var bytes = _httpService.GetBytesFromGzipUrl(jsonUrl);

                    var bytes2 = EncryptHelper.AesDecrypt(bytes, Encoding.UTF8.GetString(_key));

                    var json = IOHelper.DecompressGzFile(bytes2);
                    var jsonArray = JsonConvert.DeserializeObject<IEnumerable<Dictionary<string, object>>>(json);
                    var executeResult = _databaseService.InsertOrReplaceDatasInternal(requestBody.TableInfo, jsonArray);

                    return executeResult;
                }).ToList();

                response.Data = executeResults;

                return response;
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }
    }

    /// <summary>
    /// Body for the DatabaseFillTableWithJson action. JsonArray is a public field rather than a
    /// property, and Json.NET still maps it to "jsonArray" through the attribute.
    /// </summary>
    public class DatabaseFillTableWithJsonRequestBody
    {
        [JsonProperty("tableInfo")]
        public TableInfo TableInfo { get; set; }

        [JsonProperty("jsonArray")]
        public IEnumerable<Dictionary<string, object>> JsonArray;
    }

    /// <summary>
    /// Body for both single-URL fill actions, plain and encrypted.
    /// </summary>
    public class DatabaseFillTableWithJsonUrlRequestBody
    {
        [JsonProperty("tableInfo")]
        public TableInfo TableInfo { get; set; }

        [JsonProperty("jsonUrl")]
        public string JsonUrl { get; set; }
    }

    /// <summary>
    /// Body for the batch encrypted fill; every URL loads into the one table given by TableInfo.
    /// </summary>
    public class DatabaseFillWithBatchJsonUrlEncryptRequestBody
    {
        [JsonProperty("tableInfo")]
        public TableInfo TableInfo { get; set; }

        [JsonProperty("jsonUrls")]
        public string[] JsonUrls { get; set; }
    }
}
