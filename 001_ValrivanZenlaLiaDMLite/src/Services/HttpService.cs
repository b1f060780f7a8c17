/*
 * Holds a single shared HTTP client that sends requests through libcurl using the user's proxy
 * settings, and that batches application errors and posts them to a remote error-log API.
 * Initialize must run before any other member, because it sets up libcurl, the curl wrapper, the
 * flush timer and the log-file adapter that the other methods use. PushError turns an exception
 * into an error record, queues it under its message text and restarts a ten-second timer. When the
 * timer fires, the queued records are published on a background task, and a bearer token is
 * fetched first if none is held or the held one counts as stale. CleanUp releases libcurl's global
 * state once.
 */
using Valrivan.ZenlaLia.DM_Lite.Models;
using Valrivan.ZenlaLia.DM_Lite.Models.DTO;
using Valrivan.ZenlaLia.DM_Lite.Providers;
using Valrivan.ZenlaLia.Utils.Helpers;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json;
using SeasideResearch.LibCurlNet;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading.Tasks;
using System.Timers;

namespace Valrivan.ZenlaLia.DM_Lite.Services
{
    public class HttpService
    {
        /// <summary>
        /// Base address of the error service, taken from app settings with its trailing slash
        /// trimmed so that the "{0}/{1}" formats below produce one slash; a missing or blank
        /// setting falls back to the built-in host.
        /// </summary>
        private readonly string _errorUrlHost = string.IsNullOrWhiteSpace(System.Configuration.ConfigurationManager.AppSettings[AppSettingKeys.ApiBaseUrl]) ? "http://api.errorlog.example" : System.Configuration.ConfigurationManager.AppSettings[AppSettingKeys.ApiBaseUrl].TrimEnd('/');
        private readonly LoggerAdapter _logger = new LoggerAdapter(LogManager.GetLogger(typeof(HttpService)));
        /// <summary>
        /// Records waiting for the next flush, keyed by exception message, so that concurrent
        /// PushError calls and the flush task can share it.
        /// </summary>
        private readonly ConcurrentDictionary<string, ErrorLogDTO> _pendingErrors = new ConcurrentDictionary<string, ErrorLogDTO>();
        private readonly MemoryCacheService _memoryCacheService = MemoryCacheService.Instance;

        private CurlHttpService _curlHttpService;
        private System.Timers.Timer _errTimer;
        private Log4netFileAppenderAdapter _log4netFileAppenderAdapter;
        /// <summary>
        /// Bearer token from the last successful login; it stays null until LoginToErrorService
        /// succeeds and is replaced only when a new login returns a token.
        /// </summary>
        private TokenResponseModel _httpToken;
        private bool _isInited;
        private readonly object _syncInit = new object();
        private bool isCleanUped;

        /// <summary>
        /// singleton
        /// </summary>
        private  HttpService()
        {
        }

        private static readonly HttpService _instance = new HttpService();
        /// <summary>
        /// Null until Initialize has run.
        /// </summary>
        public CurlHttpService Curl
        {
            get
            {
                return _curlHttpService;
            }
        }

        public static HttpService Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Double-checked lock: the unlocked test keeps later calls cheap, and the second test
        /// inside the lock stops two threads that raced past the first from initializing twice.
        /// </summary>
        public void Initialize()
        {
            if (!_isInited)
            {
                lock (_syncInit)
                {
                    if (!_isInited)
                    {
                        InitInternal();
                    }
                }
            }
        }

        private void InitInternal()
        {
            _logger.LogMethodEnter();
            // libcurl's global init has to come before the CurlHttpService below is built and
            // before any request is made.
            SeasideResearch.LibCurlNet.Curl.GlobalInit((int)CURLinitFlag.CURL_GLOBAL_ALL);
            // The timer is created stopped with a ten-second interval; only RestTimer starts it.
            _errTimer = new Timer(10000);
            _errTimer.Elapsed += ErrTimer_Elapsed;

            var proxyInfo = UserSettingsService.Instance.UserSettings.ProxyInfo;
            CurlHttpConfig config = null;
            // With no proxy info, or with a proxy type not matched below, config stays null and
            // that null goes to the CurlHttpService constructor.
            if (proxyInfo != null)
            {
                // A missing port is passed as 0.
                uint port = (proxyInfo.Port.HasValue ? proxyInfo.Port.Value : 0u);
                _logger.Log.InfoFormat("HttpService proxy type: {0}", proxyInfo.ProxyType);
                switch (proxyInfo.ProxyType)
                {
                    case ProxyType.None:
                        config = new CurlHttpConfig();
                        break;
                    case ProxyType.Http:
                        config = new CurlHttpConfig(CurlHttpProxyType.HTTP, proxyInfo.Address, port,
                            proxyInfo.UserName, proxyInfo.Password);
                        break;
                    case ProxyType.Socks5:
                        config = new CurlHttpConfig(CurlHttpProxyType.SOCKS5, proxyInfo.Address, port,
                            proxyInfo.UserName, proxyInfo.Password);
                        break;

                }
            }
            _curlHttpService = new CurlHttpService(config);
            // The appender name comes from the cached setting, falling back to
            // "RollingLogFileAppender", and is matched case-insensitively against the root
            // logger's file appenders; if none matches, the adapter gets null.
            string logAppender = (_memoryCacheService.ReadSetting("Log4netAppenderKey") ?? "RollingLogFileAppender").ToString();
            var appender = ((Hierarchy)LogManager.GetRepository()).Root.Appenders.OfType<FileAppender>().FirstOrDefault(x => logAppender.Equals(x.Name, StringComparison.OrdinalIgnoreCase));
            _log4netFileAppenderAdapter = new Log4netFileAppenderAdapter(appender);
            // Set last: Initialize skips the lock once it is set, so the fields above must be ready.
            _isInited = true;
            _logger.LogMethodExit();
        }

        void LogHttpRequest(string msg)
        {
            _logger.Log.Info(msg);
        }

        /// <summary>
        /// Runs its body at most once after a success. The flag is set only after the cleanup call
        /// returns, so if GlobalCleanup throws, a later call tries again. libcurl is cleaned up
        /// only if Initialize ran.
        /// </summary>
        public void CleanUp()
        {
            if (!isCleanUped)
            {
                try
                {
                    _logger.LogMethodEnter();
                    if (_isInited)
                    {
                        SeasideResearch.LibCurlNet.Curl.GlobalCleanup();
                    }
                    isCleanUped = true;
                }
                catch (Exception e)
                {
                    _logger.LogMethodException(e);
                }
                finally
                {
                    _logger.LogMethodExit();
                }
            }
        }

        /// <summary>
        /// Returns the time of one GET in milliseconds with a null exception; on failure it returns
        /// long.MaxValue with the exception, so a failed URL sorts as the slowest when results are
        /// compared.
        /// </summary>
        public Tuple<long, Exception> GetQueryTime(string url)
        {
            _logger.LogMethodEnter();
            Stopwatch timer = new Stopwatch();
            try
            {
                timer.Start();
                _curlHttpService.GetData(url);

                timer.Stop();
                return new Tuple<long, Exception>(timer.ElapsedMilliseconds, null);
            }
            catch (Exception e)
            {
                _logger.LogMethodException(e);
                return new Tuple<long, Exception>(long.MaxValue, e);
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }


        /// <summary>
        /// A null ex, or any failure while building the record, is logged by the catch below and
        /// nothing is queued.
        /// </summary>
        public void PushError(Exception ex, string description, bool needLocalLogs = true)
        {
            _logger.LogMethodEnter();
            try
            {
                var model = GenerateErrorLogDTO(ex, description, needLocalLogs);
                // Records are keyed by message and the update delegate keeps the old value. If two
                // errors with the same message arrive before a flush, only the first is sent.
                _pendingErrors.AddOrUpdate(ex.Message, model, (k, old) => old);
                // Restarting the timer on each push delays publishing until ten seconds after the
                // last push. Pushes at 0 s, 4 s and 9 s lead to a single flush at about 19 s.
                RestTimer();
            }
            catch (Exception e)
            {
                _logger.LogMethodException(e);
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }

        public byte[] GetBytesFromGzipUrl(string jsonGzipUrl)
        {
            var proxyInfo = UserSettingsService.Instance.UserSettings.ProxyInfo;
            // No proxy info is a direct connection, as InitInternal configures it.
            var proxyType = proxyInfo == null ? ProxyType.None : proxyInfo.ProxyType;
            if (proxyType == ProxyType.None)
            {
                return GetBytesFromGzipUrlWithoutProxy(jsonGzipUrl);
            }
            else
            {
                return GetBytesFromGzipUrlWithProxy(jsonGzipUrl);
            }
        }

        /// <summary>
        /// WebClient returns the response body bytes as received; they are not decompressed here.
        /// Download errors are not caught and reach the caller.
        /// </summary>
        private byte[] GetBytesFromGzipUrlWithoutProxy(string jsonGzipUrl)
        {
            _logger.LogMethodEnter();
            try
            {
                using (var client = new WebClient())
                {
                    var bytes = client.DownloadData(jsonGzipUrl);
                    return bytes;
                }
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }

        /// <summary>
        /// Goes through the curl wrapper, so the proxy set up in InitInternal applies;
        /// response.Result is returned as the byte array.
        /// </summary>
        private byte[] GetBytesFromGzipUrlWithProxy(string jsonGzipUrl)
        {
            _logger.LogMethodEnter();
            try
            {
                var response = _curlHttpService.GetFileBytes(jsonGzipUrl, 20, false);
                _logger.Log.InfoFormat("GetJsonFromGzipUrl get json success");
                var bytes = response.Result;
                return bytes;
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }

        /// <summary>
        /// Stop followed by Start resets the countdown to the full ten seconds, even if the timer
        /// was already running.
        /// </summary>
        private void RestTimer()
        {
            _errTimer.Stop();
            _errTimer.Start();
        }

        private void ErrTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer is stopped so it does not fire again while no new errors arrive; the next
            // PushError starts it again.
            _errTimer.Stop();
            Task.Factory.StartNew(DoPublishPendingErrors);

        }

        private void DoPublishPendingErrors()
        {
            try
            {
                _logger.LogMethodEnter();
                //get all PendingError
                var pendingErrors = _pendingErrors.ToArray();
                _pendingErrors.Clear();

                // With no token or an empty one, the service logs in before the batch is sent.
                if (_httpToken == null || string.IsNullOrWhiteSpace(_httpToken.AccessToken))
                {
                    _logger.Log.Warn("Can't find accessToken");
                    LoginToErrorService();
                }
                else if (!_httpToken.ExpiresAt.HasValue || _httpToken.ExpiresAt.Value <= DateTime.Now.AddDays(-1))
                {
                    _logger.Log.Warn("Token is Expires!");
                    _logger.Log.WarnFormat("ExpiresAt: {0}, currnetTime: {1}", _httpToken.ExpiresAt,
                        DateTime.Now.AddDays(-1));
                    LoginToErrorService();
                }
                // After a fresh login the errors taken above are still published, not dropped.

                foreach (var item in pendingErrors)
                {
                    // One error that fails to publish does not drop the rest of the batch.
                    try
                    {
                        PublishErrorLog(item.Value);
                    }
                    catch (Exception e)
                    {
                        _logger.LogMethodException(e);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogMethodException(e);
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }

        /// <summary>
        /// Public, so a caller can send one record directly, but a token must already be held,
        /// because this method does not log in by itself.
        /// </summary>
        public void PublishErrorLog(ErrorLogDTO errorLog)
        {
            _logger.LogMethodEnter();
            try
            {
                if (_httpToken == null || string.IsNullOrWhiteSpace(_httpToken.AccessToken))
                {
                    throw new ArgumentNullException("httpToken");
                }
                var requestContentStr = JsonConvert.SerializeObject(errorLog);
                // Posts to "<host>/api/errorlog" with the record serialized as JSON and the token
                // sent as an "Authorization: Bearer <token>" header line.
                var uri = string.Format("{0}/{1}", _errorUrlHost, "api/errorlog");
                var headers = new List<string>();
                var authorization = string.Format("{0}: {1} {2}", "Authorization", "Bearer", _httpToken.AccessToken);
                headers.Add(authorization);
                var response = _curlHttpService.PostJson(uri, headers, requestContentStr);

                _logger.Log.InfoFormat("ResponseCode: {0}", response.ResponseCode);
                // A refused error is not published: callers must not count it as sent.
                var exception = GenerateErrorResponseException(response);
                if (exception != null)
                {
                    throw exception;
                }
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }

        /// <summary>
        /// Only code 200 counts as success; any other code, 201 or 204 included, becomes an
        /// exception whose message has the code and the response body. A null response throws
        /// instead of returning.
        /// </summary>
        Exception GenerateErrorResponseException(CurlHttpResponse response)
        {
            if (response == null)
            {
                throw new ArgumentNullException("response");
            }
            if (response.ResponseCode != 200)
            {
                var errMsg = string.Format("ResonseCode: {0}\r\n {1}", response.ResponseCode, response.Result);
                var exception = new Exception(errMsg);
                return exception;
            }
            return null;
        }

        /// <summary>
        /// Builds the record from cached settings, with a fallback for each missing setting. With
        /// neither productName nor environment cached, ProductName becomes "dm-lite_unknown". Any
        /// failure is logged and yields null.
        /// </summary>
        private ErrorLogDTO GenerateErrorLogDTO(Exception ex, string description, bool needLocalLogs)
        {
            try
            {
                _logger.LogMethodEnter();
                string env = (_memoryCacheService.ReadSetting("environment") ?? "unknown").ToString();
                string productName = (_memoryCacheService.ReadSetting("productName") ?? "dm-lite").ToString();
                string mac = (_memoryCacheService.ReadSetting("mac") ?? "unknown").ToString();
                string platform = (_memoryCacheService.ReadSetting("platform") ?? "unknown").ToString();
                ErrorLogDTO model = new ErrorLogDTO();
                model.Id = Guid.NewGuid();
                model.ProductName = string.Format("{0}_{1}", productName, env);
                model.LogTime = DateTime.Now;
                model.UserID = mac;
                model.Platform = platform;
                model.ExceptionType = ex.GetType().FullName;
                // The stack trace, not ex.Source, is stored as the source.
                model.ExceptionSource = ex.StackTrace;
                model.Description = description;
                model.ExceptionMsg = ex.Message;
                // When asked for, the adapter's recent log text (GetRecentLogs with 5000) is
                // compressed by IOHelper.CompressString and stored in RecentLogsBase64.
                if (needLocalLogs)
                {
                    var recentLogStr =
                         _log4netFileAppenderAdapter.GetRecentLogs(5000);
                    var compressedStr = IOHelper.CompressString(recentLogStr);
                    model.RecentLogsBase64 = compressedStr;
                }

                return model;
            }
            catch (Exception e)
            {
                _logger.LogMethodException(e);
                return null;
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }
        /// <summary>
        /// Never throws: a timeout, missing credentials or a failed request is only logged, and the
        /// previous _httpToken is kept.
        /// </summary>
        public void LoginToErrorService()
        {
            try
            {
                _logger.LogMethodEnter();
                string siteUrl = string.Format("{0}/{1}", _errorUrlHost, "Token");
                // Credentials and the helper that reads them come from the memory cache; a missing
                // entry or one of the wrong type becomes null, and GetBearerToken then returns
                // null.
                var userSS = _memoryCacheService.ReadSetting("errorUser") as SecureString;
                var pwdSS = _memoryCacheService.ReadSetting("errorPwd") as SecureString;
                var _secureStringHelper = _memoryCacheService.ReadSetting("secureStringHelper") as SecureStringHelper;
                var httpToken = GetBearerToken(siteUrl, userSS, pwdSS, _secureStringHelper);
                if (httpToken != null)
                {
                    _logger.Log.Info("get token success");
                    _httpToken = httpToken;
                }
                else
                {
                    _logger.Log.Info("get token failed");
                }
            }
            catch (Exception e)
            {
                _logger.LogMethodException(e);
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }

        private TokenResponseModel GetBearerToken(string siteUrl, SecureString userSS, SecureString pwdSS, SecureStringHelper secureStringHelper)
        {
            // The request runs on its own task so that the wait below can stop after 20 seconds,
            // whatever timeout the curl call itself uses.
            var task = Task<TokenResponseModel>.Factory.StartNew(() =>
            {
                TokenResponseModel result = null;
                try
                {
                    _logger.LogMethodEnter();
                    if (userSS == null || pwdSS == null || secureStringHelper == null)
                    {
                        _logger.Log.WarnFormat("useSS or pwdSS or secureStringHelper is null");
                        return result;
                    }

                    // Builds a form-encoded password-grant body; each value is escaped so that
                    // characters like "&" or "=" in a user name or password do not break the
                    // fields.
                    string postData = "grant_type=password&username=" + Uri.EscapeDataString(secureStringHelper.ToInsecureString(userSS)) + "&password=" + Uri.EscapeDataString(secureStringHelper.ToInsecureString(pwdSS));
                    var response = Curl.PostData(siteUrl, postData, 20);
                    // The token endpoint's JSON body is mapped onto TokenResponseModel; a parse
                    // error is caught below and yields null.
                    result = JsonConvert.DeserializeObject<TokenResponseModel>(response.Result);

                    return result;
                }
                catch (Exception e)
                {
                    _logger.LogMethodException(e);
                    return result;
                }
                finally
                {
                    _logger.LogMethodExit();
                }
            });

            // If the task has not finished within 20 seconds, this throws a TimeoutException,
            // which LoginToErrorService catches and logs.
            if (task.Wait(TimeSpan.FromSeconds(20)))
            {
                return task.Result;
            }
            else
            {
                throw new TimeoutException("GetBearerToken");
            }
        }
        /// <summary>
        /// The "[httpoutput]" prefix marks these lines in the shared log.
        /// </summary>
        private void CurlDebugOutput(string message)
        {
            _logger.Log.InfoFormat("[httpoutput]: {0}", message);
        }
    }
}
