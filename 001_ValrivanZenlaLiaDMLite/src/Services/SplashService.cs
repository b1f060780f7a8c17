/*
 * Runs the application's start-up sequence on a background task while a splash window shows
 * progress, then wakes the thread that waits for it. Initialize takes the wait handle, window and
 * result object once, and DoAction brings up the services in a fixed order, adding a message
 * before each step and reporting progress after it. Whatever happens, the window is told loading
 * is complete and the event is set, and the result's ResultType tells the waiter whether start-up
 * succeeded. The last step launches an external updater with proxy, pipe and version arguments
 * built from settings and escaped for the Windows command line.
 */
using System;
using System.Threading;
using System.Text;
using System.IO;
using System.Media;
using System.Reflection;
using System.Timers;
using System.Threading.Tasks;
using System.Diagnostics;

using Timer = System.Timers.Timer;

using Valrivan.ZenlaLia.Utils.Helpers;
using Valrivan.ZenlaLia.DM_Lite.Providers;
using Valrivan.ZenlaLia.DM_Lite.Models;
using Valrivan.ZenlaLia.DM_Lite.Views;

namespace Valrivan.ZenlaLia.DM_Lite.Services
{
    public class SplashService
    {
        public static readonly SplashService _instance = new SplashService();

        private readonly LoggerAdapter _logger = new LoggerAdapter(log4net.LogManager.GetLogger(typeof(SplashService)));

        /// <summary>
        /// Used to turn the proxy password, held as a SecureString, back into plain text for the
        /// updater's command line.
        /// </summary>
        protected readonly SecureStringHelper _secureStringHelper = new SecureStringHelper("SECURE_STRING_KEY_PLACEHOLDER");

        #region Fields

        /// <summary>
        /// Guards the one-time setup in Initialize against concurrent callers.
        /// </summary>
        private readonly object _syncInit = new object();

        private bool _isinited;
        private ManualResetEvent _manualResetEvent;
        private ISplashWindow _splashWindow;
        private SplashResult _splashResult;

        #endregion

        #region Public Properties
        public static SplashService Instance
        {
            get
            {
                return _instance;
            }
        }
        #endregion

        #region ctor

        private SplashService()
        {
        }

        #endregion
        
        #region Public Methods

        /// <summary>
        /// Only the first call takes effect: the double-checked flag under the lock ensures
        /// DoAction starts once, and later calls are ignored along with their arguments.
        /// </summary>
        public void Initialize(ManualResetEvent manualResetEvent, ISplashWindow splashWindow, SplashResult splashResult)
        {
            if (!_isinited)
            {
                lock (_syncInit)
                {
                    if (!_isinited)
                    {
                        _isinited = true;
                        _manualResetEvent = manualResetEvent;
                        _splashWindow = splashWindow;
                        _splashResult = splashResult;

                        // DoAction runs on a thread-pool task; the caller learns of completion
                        // only through the ManualResetEvent.
                        Task.Factory.StartNew(DoAction);
                    }
                }
            }
        }
         
        /// <summary>
        /// Builds a framed, timestamped text block for an exception; when ex is null the fallback
        /// text backStr is printed instead of type, message and stack.
        /// </summary>
        public static string GetExceptionMsg(Exception ex, string backStr)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("****************************异常文本****************************");
            sb.AppendLine("【出现时间】：" + DateTime.Now.ToString());
            if (ex != null)
            {
                sb.AppendLine("【异常类型】：" + ex.GetType().Name);
                sb.AppendLine("【异常信息】：" + ex.Message);
                sb.AppendLine("【堆栈调用】：" + ex.StackTrace);
            }
            else
            {
                sb.AppendLine("【未处理异常】：" + backStr);
            }
            sb.AppendLine("***************************************************************");
            return sb.ToString();
        }
        #endregion

        /// <summary>
        /// Each step calls ReportProgress once when it completes, ten in all; the updater step
        /// reports no progress.
        /// </summary>
        private void DoAction()
        {
            try
            {
                _logger.LogMethodEnter();

                // Order matters: user settings come before HttpService and the updater, which read
                // them. Any exception stops the remaining steps and marks the result as Failed.
                _splashWindow.AddMessage("加载本地缓存...");
                LocalStorageService.Instance.Initialize();
                _logger.Log.Info("LocalStorageService Initialize completed");
                _splashWindow.ReportProgress();

                _splashWindow.AddMessage("加载用户配置...");
                UserSettingsService.Instance.Initialize();
                _logger.Log.Info("UserSettingsService Initialize completed");
                _splashWindow.ReportProgress();

                _splashWindow.AddMessage("初始化接口访问...");
                HttpService.Instance.Initialize();
                _logger.Log.Info("HttpService Initialize completed");
                _splashWindow.ReportProgress();

                _splashWindow.AddMessage("初始化进程间通信...");
                PipeService.Instance.Initialize();
                _logger.Log.Info("PipeService Initialize completed");
                _splashWindow.ReportProgress();

                _splashWindow.AddMessage("登录服务器...");
                HttpService.Instance.LoginToErrorService();
                _logger.Log.Info("LoginToErrorService completed");
                _splashWindow.ReportProgress();

                _splashWindow.AddMessage("检查上次错误...");
                EventLogService.Instance.Initialize();
                _logger.Log.Info("EventLogService Initialize completed");
                _splashWindow.ReportProgress();

                _splashWindow.AddMessage("显示服务初始化...");
                CefBrowserService.Instance.Initialize();
                _logger.Log.Info("CefBrowserService Initialize completed");
                _splashWindow.ReportProgress();

                _splashWindow.AddMessage("检查开机启动...");
                AppService.Instance.CheckAutoRun();
                _logger.Log.Info("AppService CheckAutoRun completed");
                _splashWindow.ReportProgress();

                _splashWindow.AddMessage("准备本地数据...");
                DatabaseService.Instance.Initialize();
                _logger.Log.Info("DatabaseService Initialize completed");
                _splashWindow.ReportProgress();

                _splashWindow.AddMessage("准备本地Host服务...");
                LocalWebHostService.Instance.Initialize();
                _logger.Log.Info("LocalWebHostService Initialize completed");
                _splashWindow.ReportProgress();
                
                _splashWindow.AddMessage("启动更新...");
                StartUpdater();
                // Success is recorded only once every step has returned; StartUpdater handles its
                // own exceptions, so a failed updater launch does not mark start-up as failed.
                _splashResult.ResultType = SplashResultType.Success;
            }
            catch (Exception ex)
            {
                _splashResult.ResultType = SplashResultType.Failed;
                _logger.LogMethodException(ex);
            }
            finally
            {
                // Runs on success and failure alike, so the waiting thread is always released and
                // must read ResultType to know the outcome.
                _splashWindow.LoadComplete();
                _manualResetEvent.Set();
                _logger.LogMethodExit();
            }
        }
        /// <summary>
        /// Wraps AppService.CheckAutoRun so its exceptions are logged and not rethrown.
        /// </summary>
        private void CheckAutoRun()
        {
            try
            {
                _logger.LogMethodEnter();
                AppService.Instance.CheckAutoRun();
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
        /// Escapes a value for a double-quoted Windows command-line argument: backslashes before a
        /// quote are doubled and one more is added to escape the quote, and trailing backslashes
        /// are doubled so they do not escape the closing quote. Other backslashes stay as they are.
        /// Example: a\"b becomes a\\\"b, and C:\dir\ becomes C:\dir\\. Null is returned as null.
        /// </summary>
        private static String EscapeArgument(String value)
        {
            if (value == null)
            {
                return value;
            }
            var sb = new StringBuilder();
            int backslashes = 0;
            foreach (char ch in value)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Backslashes are counted rather than copied straight away, because how many to
                // write depends on whether a quote follows.
                sb.Append('\\', ch == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(ch);
            }
            // The caller appends a closing quote after the value, so trailing backslashes are
            // doubled to keep that quote closing the argument.
            sb.Append('\\', backslashes * 2);
            return sb.ToString();
        }

        private void StartUpdater()
        {
            try
            {
                _logger.LogMethodEnter();

                // The updater location is read from the cached settings as a path relative to the
                // application root; without it no updater is started.
                var rootUdpater = MemoryCacheService.Instance.ReadSetting("rootUpdater") as String;

                if (String.IsNullOrWhiteSpace(rootUdpater))
                {
                    _logger.Log.WarnFormat("{0} can't get updater from app.", rootUdpater);
                    return;
                }

                var binPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); //bin
                // The root is the parent of the folder holding the executing assembly.
                var rootPath = Directory.GetParent(binPath).FullName; //dm_lite

                var updaterPath = Path.Combine(rootPath, rootUdpater);

                if (!File.Exists(updaterPath))
                {
                    _logger.Log.WarnFormat("cannot find update path: {0}", updaterPath);
                    return;
                }

                var proxyInfo = UserSettingsService.Instance.UserSettings.ProxyInfo;
                var processInfo = new ProcessStartInfo(updaterPath);

                var arguments = new System.Collections.Generic.List<String>();

                //-proxyaddress="socks5://127.0.0.1:2081"
                switch (proxyInfo.ProxyType)
                {
                    case ProxyType.Http:
                        arguments.Add(String.Format("-proxyaddress=\"http://{0}:{1}\"", EscapeArgument(proxyInfo.Address), proxyInfo.Port));
                        break;
                    case ProxyType.Socks5:
                        arguments.Add(String.Format("-proxyaddress=\"socks5://{0}:{1}\"", EscapeArgument(proxyInfo.Address), proxyInfo.Port));
                        break;
                }

                //-proxyuser="username"
                if (!String.IsNullOrWhiteSpace(proxyInfo.UserName))
                {
                    arguments.Add(String.Format("-proxyuser=\"{0}\"", EscapeArgument(proxyInfo.UserName)));
                }

                //-proxypwd="password"
                if (proxyInfo.Password != null)
                {
                    // The password is added whenever it is set, even if empty, and passes through
                    // the same escaping as the other values.
                    arguments.Add(String.Format("-proxypwd=\"{0}\"", EscapeArgument(_secureStringHelper.ToInsecureString(proxyInfo.Password))));
                }

                //-pipename="testpipe"
                arguments.Add(String.Format("-pipename=\"{0}\"", "dmlite"));

                //-autorun
                arguments.Add(String.Format("-autorun=\"{0}\"", true));
                 // appversion
                arguments.Add(String.Format("-appversion=\"{0}\"", System.Windows.Forms.Application.ProductVersion));

                //-checkupdateinterval="3000"
                object temp = MemoryCacheService.Instance.ReadSetting("checkUpateInterval");
                // The interval is passed only when the cached value is stored as an int; any other
                // type, such as a string, is skipped.
                if (temp is int)
                {
                    arguments.Add(String.Format("-checkupdateinterval=\"{0}\"", (int)temp));
                }

                //-hideupdate="false"
                object tempHideUpdate = MemoryCacheService.Instance.ReadSetting("hideUpdate");
                // Likewise only a cached bool is passed on.
                if (tempHideUpdate is bool)
                {
                    arguments.Add(String.Format("-hideupdate=\"{0}\"", (bool)tempHideUpdate));
                }

                // Each argument already carries its own quotes, so joining with single spaces
                // yields a command line the updater can split back into the same pieces.
                processInfo.Arguments = String.Join(" ", arguments);
                
                var updaterProcess = Process.Start(processInfo);

                _logger.Log.InfoFormat("update run success, process id: {0}", updaterProcess.Id);

                // The process is kept in the memory cache under updaterProcess so other code can
                // find the running updater.
                MemoryCacheService.Instance.AddUpdateSetting("updaterProcess", updaterProcess);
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
    }
}
