/*
 * Uploads Windows Application event log entries that concern this product, sending only those
 * newer than the last successful upload. Initialize runs once and loads the last upload time from
 * local settings. It then starts a ten-minute timer and runs a first check on a background task.
 * Each check reads matching Error and Warning entries newest first, keeps those later than the
 * stored time, and packs them into an ErrorLogDTO with compressed text. After publishing the DTO,
 * it stores the newest entry's time in memory and in settings. The timer thread and the startup
 * task share that stored time.
 */
using Valrivan.ZenlaLia.DM_Lite.Models.DTO;
using Valrivan.ZenlaLia.DM_Lite.Providers;
using Valrivan.ZenlaLia.Utils.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Timers;

namespace Valrivan.ZenlaLia.DM_Lite.Services
{
    public class EventLogService
    {
        #region singleton
        private static readonly EventLogService _instance = new EventLogService();
        private EventLogService() { }
        public static EventLogService Instance
        {
            get { return _instance; }
        }
        #endregion

        private readonly LoggerAdapter _logger = new LoggerAdapter(log4net.LogManager.GetLogger(typeof(EventLogService)));
        private readonly HttpService _httpService = HttpService.Instance;
        private readonly LocalStorageService _localStorageService = LocalStorageService.Instance;
        private readonly MemoryCacheService _memoryCacheService = MemoryCacheService.Instance;
        /// <summary>
        /// Setting name under which the last upload time is saved as text, so it survives restarts.
        /// </summary>
        private readonly string _lastestSuccessPublishEventLogTimeKey = "lastestSuccessPublishEventLogTime";
        private Timer _checkTimer;
        /// <summary>
        /// Null means nothing has been uploaded yet, so the next check treats every matching entry
        /// as new.
        /// </summary>
        private DateTime? _lastestSuccessPublishEventLogTime = null;
        /// <summary>
        /// Set only after InitInternal returns, and InitInternal catches its own exceptions. So a
        /// failed start still counts as initialised and is not retried.
        /// </summary>
        private bool _isInited = false;
        private readonly object _syncInit = new object();

        /// <summary>
        /// Stored lower-cased because each entry's source is trimmed and lower-cased before an
        /// exact match against this list.
        /// </summary>
        private readonly string[] _eventSources = new[] 
        {
            ".NET Runtime".ToLower(),
            "Application Error".ToLower(),
        };

        /// <summary>
        /// An entry qualifies when its lower-cased message contains any one of these as a
        /// substring.
        /// </summary>
        private readonly string[] _messageKeywords = new[]
        {
            "ZenlaLia".ToLower(),
            "DM_Lite".ToLower(),
            "DM-Lite".ToLower(),
            "DMLite".ToLower(),
        };

        /// <summary>
        /// The check outside the lock skips locking once started. The repeat inside the lock stops
        /// two racing callers from both starting a timer.
        /// </summary>
        public void Initialize()
        {
            if (_isInited) return;

            lock (_syncInit)
            {
                if (_isInited) return;
                InitInternal();
                _isInited = true;
            }
        }

        private void InitInternal()
        {
            try
            {
                var lastestSuccessPublishEventLogTimeStr = _localStorageService.ReadSetting(_lastestSuccessPublishEventLogTimeKey);
                _logger.Log.InfoFormat("LastestSuccessPublishEventLogTime: {0}", lastestSuccessPublishEventLogTimeStr);
                DateTime lastestSuccessPublishEventLogTime;
                // A blank or unparsable value leaves the time null, so the first check uploads
                // every matching entry in the log.
                if (!string.IsNullOrWhiteSpace(lastestSuccessPublishEventLogTimeStr) && DateTime.TryParse(lastestSuccessPublishEventLogTimeStr, out lastestSuccessPublishEventLogTime))
                {
                    _lastestSuccessPublishEventLogTime = lastestSuccessPublishEventLogTime;
                }

                // 10 minutes is 600000 ms. The timer repeats and raises Elapsed on a pool thread.
                _checkTimer = new Timer(TimeSpan.FromMinutes(10).TotalMilliseconds);
                _checkTimer.Elapsed += CheckTimer_Elapsed;
                _checkTimer.Start();

                // The first check runs right away on a pool thread, so Initialize does not wait
                // for the event log read.
                Task.Factory.StartNew(() => CheckEventLogs());
            }
            catch (Exception ex)
            {
                _logger.LogMethodException(ex);
                _httpService.PushError(ex, "EventLogService.InitInternal", true);
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }

        private void CheckEventLogs()
        {
            try
            {
                var logs = GetApplicationEventLogs();
                // Null means reading the log failed and was already logged, so nothing is sent.
                if (logs == null)
                {
                    return;
                }

                // Strictly later than the stored time, so the entry that set it is not resent.
                // With a stored time of 10:00, entries at 10:05, 10:00 and 09:50 leave only 10:05.
                var targetLogs = logs.Where(x => !_lastestSuccessPublishEventLogTime.HasValue || x.TimeGenerated > _lastestSuccessPublishEventLogTime.Value).ToArray();
                if (targetLogs.Length <= 0)
                {
                    return;
                }

                var errorLogDTO = GenerateErrorLogDTO(targetLogs);
                _httpService.PublishErrorLog(errorLogDTO);
                // Where keeps the newest-first order, so element 0 is the newest entry. The time
                // is saved only after PublishErrorLog returns, so a throw there leaves it
                // unchanged and the same entries are tried again on the next tick.
                _lastestSuccessPublishEventLogTime = targetLogs[0].TimeGenerated;
                _localStorageService.AddUpdateSetting(_lastestSuccessPublishEventLogTimeKey, _lastestSuccessPublishEventLogTime.ToString());
                _localStorageService.SaveSettings();
            }
            catch (Exception ex)
            {
                // Failures are only logged. The next timer tick simply checks again.
                _logger.LogMethodException(ex);
            }
        }

        private ErrorLogDTO GenerateErrorLogDTO(IEnumerable<EventLogEntry> logs)
        {
            try
            {
                _logger.LogMethodEnter();
                // Missing cache values fall back to defaults. With neither product name nor
                // environment cached, ProductName becomes "dm-lite_unknown".
                var environment = (_memoryCacheService.ReadSetting(MemoryCacheService.EnviromentKey) ?? "unknown").ToString();
                var productName = (_memoryCacheService.ReadSetting(MemoryCacheService.ProductNameKey) ?? "dm-lite").ToString();
                var mac = (_memoryCacheService.ReadSetting(MemoryCacheService.MacKey) ?? "unknown").ToString();
                var platform = (_memoryCacheService.ReadSetting(MemoryCacheService.PlatformKey) ?? "unknown").ToString();
                var result = new ErrorLogDTO
                {
                    Id = Guid.NewGuid(),
                    ProductName = string.Format("{0}_{1}", productName, environment),
                    LogTime = DateTime.Now,
                    UserID = mac,
                    Platform = platform,
                    Description = "eventlog error",
                };

                var logText = GenerateLogText(logs);
                var logBase64 = IOHelper.CompressString(logText);
                result.RecentLogsBase64 = logBase64;
                return result;
            }
            catch(Exception ex)
            {
                _logger.LogMethodException(ex);
                return null;
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }

        /// <summary>
        /// Gives the text of every matching entry regardless of upload time, without sending
        /// anything. If the log read fails, the null list makes GenerateLogText throw internally,
        /// and it returns null.
        /// </summary>
        public string GenerateLogText()
        {
            var logs = GetApplicationEventLogs();
            var logText = GenerateLogText(logs);
            return logText;
        }

        private void CheckTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            CheckEventLogs();
        }

        private IEnumerable<EventLogEntry> GetApplicationEventLogs()
        {
            try
            {
                // Setting Log to "Application" reads the Application log of the local machine.
                using (var log = new System.Diagnostics.EventLog())
                {
                    log.Log = "Application";

                    // A null Source or Message is treated as empty, so such entries fail the
                    // filter.
                    var filterLogs = log.Entries.Cast<EventLogEntry>()
                        .Where(x => _eventSources.Contains((x.Source ?? string.Empty).Trim().ToLower())
                            && _messageKeywords.Any(keyword => (x.Message ?? string.Empty).ToLower().Contains(keyword))
                            && (x.EntryType == EventLogEntryType.Error || x.EntryType == EventLogEntryType.Warning)
                        )
                        .OrderByDescending(x => x.TimeGenerated);

                    // Materialised before the EventLog is disposed, so callers get a fixed array.
                    return filterLogs.ToArray();
                }
            }
            catch (Exception ex)
            {
                _logger.LogMethodException(ex);
                return null;
            }
        }

        private string GenerateLogText(IEnumerable<EventLogEntry> logs)
        {
            try
            {
                var stringBuilder = new StringBuilder();
                foreach (EventLogEntry log in logs)
                {
                    // Each entry gives a header such as "[time]-[Error]-[1000]", a newline, the
                    // message and a newline. AppendLine then adds one more, leaving a blank line
                    // between entries.
                    var logLine = string.Format("[{0}]-[{1}]-[{2}]{3}{4}{5}", log.TimeGenerated, log.EntryType, log.InstanceId, Environment.NewLine, log.Message, Environment.NewLine);
                    stringBuilder.AppendLine(logLine);
                }

                var result = stringBuilder.ToString();
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogMethodException(ex);
                return null;
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }
    }
}
