/*
 * Starts the desktop app and also serves as the entry point of the CEF subprocesses it spawns. A
 * system-wide named mutex picks out the first instance, which configures logging, caches settings,
 * shows a splash window on its own STA thread and waits for its result. It then loads CEF,
 * registers the script-callable functions and runs the WPF App. A process started with
 * "--no-sandbox" that does not get the mutex skips the splash and App, and ends with the code
 * returned by CefRuntime.ExecuteProcess. Any other later launch returns without doing anything.
 */
using Valrivan.ZenlaLia.DM_Lite.Models;
using Valrivan.ZenlaLia.DM_Lite.Providers;
using Valrivan.ZenlaLia.DM_Lite.Services;
using Valrivan.ZenlaLia.DM_Lite.Views;
using Valrivan.ZenlaLia.Utils.CefGlue;
using Valrivan.ZenlaLia.Utils.Helpers;
using log4net.Config;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Xilium.CefGlue;
using log4net;
using System.Windows.Threading;
using System.Runtime.ExceptionServices;
using System.Security.Permissions;

namespace Valrivan.ZenlaLia.DM_Lite
{
    public class EntryPoint
    {
        /// <summary>
        /// Shared logger for the static startup methods. The exception handlers and Main's catch
        /// build their own LoggerAdapter instead.
        /// </summary>
        private static readonly LoggerAdapter _logger = new LoggerAdapter(LogManager.GetLogger(typeof(EntryPoint)));
        /// <summary>
        /// Kept in a static field so the handle stays alive for the whole run and CleanUp can
        /// release it after the App has exited.
        /// </summary>
        private static Mutex _instanceMutex = null;
        private static Thread splashThread;
        /// <summary>
        /// Handed to SplashService.Initialize on the splash thread. Initialize reads splashResult
        /// only after WaitOne on this event returns.
        /// </summary>
        private static ManualResetEvent resetSplashCreated;
        private static Action ff;
        
        /// <summary>
        /// STA is required for the WPF windows created on this thread.
        /// HandleProcessCorruptedStateExceptions lets the catch below also see corrupted-state
        /// exceptions on .NET Framework. Anything escaping Initialize is logged and swallowed, so
        /// Main returns normally, and a failure of the logging itself is ignored too.
        /// </summary>
        [STAThread]
        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        public static void Main(string[] args)
        {
            try
            {
                // Registered before any other work so that exceptions on other threads, such as
                // the splash thread, still get logged. The runtime still terminates the process
                // after this event for such exceptions.
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                 // Only fires for exceptions raised on a Windows Forms message loop; WPF
                 // dispatcher exceptions do not arrive here.
                 System.Windows.Forms.Application.ThreadException += Application_ThreadException;
                 Initialize(args);
            }
            catch (Exception ex)
            {
                try
                {
                    LoggerAdapter loger = new LoggerAdapter(LogManager.GetLogger(typeof(EntryPoint)));
                    loger.LogMethodException(ex);
                }
                catch (Exception logException) { }
            }
        }


        /// <summary>
        /// Logs the exception and then returns, so the Windows Forms loop that raised it keeps
        /// running.
        /// </summary>
        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            try
            {
                LoggerAdapter loger = new LoggerAdapter(LogManager.GetLogger(typeof(EntryPoint)));
                loger.LogMethodException(e.Exception);
            }
            catch { }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                LoggerAdapter loger = new LoggerAdapter(LogManager.GetLogger(typeof(EntryPoint)));
                // ExceptionObject need not derive from Exception; non-Exception objects are
                // silently not logged.
                var ex = e.ExceptionObject as Exception;
                if (ex != null)
                {
                    loger.LogMethodException(ex);
                }
            }
            catch { }
        }

        /// <summary>
        /// Builds a framed text block with the current time, then either the exception's type,
        /// message and stack trace, or backStr when ex is null. For example, passing (null, "x")
        /// yields the header, the time line, a line ending in "x" and the footer.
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
            return sb.ToString(); ;
        }

        private static void Initialize(string[] args)
        {
            // The "Global\" prefix makes the mutex visible across all sessions on the machine, so
            // the single-instance rule is per machine, not per logged-on user.
            const string mutexName = @"Global\DM-lite";
            var createdNew = false;
            // With initiallyOwned true, this thread owns the mutex only when createdNew comes back
            // true; a later process gets the existing mutex without ownership.
            _instanceMutex = new Mutex(true, mutexName, out createdNew);
            var isBrowser = args.Contains("--no-sandbox");//启动浏览器

            // Created on every path but filled in only by the first instance's splash. A
            // subprocess never reads it, because the check below also requires createdNew.
            var splashResult = new SplashResult();
            if (createdNew)
            {
                // Only the first instance configures log4net, and it does so before LogAppInfo so
                // that those startup entries reach the configured appenders.
                XmlConfigurator.Configure();
                LogAppInfo();

                resetSplashCreated = new ManualResetEvent(false);

                // The splash runs its own dispatcher loop on a separate thread, so it keeps
                // painting while the main thread blocks on CEF loading. Dispatcher.Run does not
                // return until that dispatcher is shut down.
                splashThread = new Thread(new ThreadStart(
                        () =>
                        {
                            var sw = new SplashWindow();
                            sw.Show();
                            SplashService.Instance.Initialize(resetSplashCreated, sw, splashResult);

                            Dispatcher.Run();
                        }));
                splashThread.SetApartmentState(ApartmentState.STA);
                // Background, so this thread alone cannot keep the process alive after the main
                // thread finishes.
                splashThread.IsBackground = true;
                splashThread.Name = "Splash screen";
                splashThread.Start();
                // Blocks until the event is signalled. The event is disposed right after because
                // nothing else waits on it.
                resetSplashCreated.WaitOne();
                resetSplashCreated.Dispose();
            }

            // A plain second launch (no mutex, no "--no-sandbox") skips this block entirely and
            // returns, leaving the running instance alone.
            if (createdNew || isBrowser)
            {
                try
                {
                    // A failed splash result stops startup before any CEF work. The return still
                    // runs CleanUp through the finally below.
                    if (createdNew && splashResult.ResultType != SplashResultType.Success)
                    {
                        _logger.Log.ErrorFormat("splashResult: {0}", splashResult.ResultType);
                        MessageBox.Show("初始化程序出错，未能启动程序。", "初始化错误", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    int exitCode = InitializeCEF(createdNew, isBrowser, args);
                    // Non-zero covers both the failure codes 1 to 4 from InitializeCEF and a
                    // subprocess's own exit code. For example, a DllNotFoundException during Load
                    // shows its message, returns 1 and then exits the process with code 1 here.
                    if (exitCode != 0)
                    {
                        MessageBox.Show(string.Format("CEF ExitCode: {0}", exitCode));
                        Environment.Exit(exitCode);
                    }

                    // A subprocess that came back with 0 does not start the App and goes straight
                    // to CleanUp.
                    if (createdNew)
                    {
                        var application = new App();
                        application.InitializeComponent();

                        //关闭所有 window 窗口，但是进程不结束，随即就执行下面的等方法。不然无法缓存．
                        application.Run();
                        // These three calls run only after Run has returned, so they see the final
                        // in-memory state. They must stay after Run and before CleanUp.
                        UserSettingsService.Instance.CacheSettings();
                        LocalStorageService.Instance.SaveSettings();
                        DatabaseService.Instance.BackupDatabaseToLocal();
                    }
                }
                finally
                {
                    // Runs on normal completion, on the early return after a splash failure and
                    // when an exception propagates toward Main.
                    CleanUp();
                }
            }
        }

        /// <summary>
        /// All three steps share one try, so an exception in any step skips the steps after it and
        /// is then swallowed.
        /// </summary>
        private static void CleanUp()
        {
            try
            {
                HttpService.Instance.CleanUp();
                if (_instanceMutex != null)
                    _instanceMutex.ReleaseMutex();
                CefRuntime.Shutdown();
            }
            catch { }
        }

        /// <summary>
        /// 初始化 CejGlue 框架
        /// </summary>
        /// <param name="createdNew"></param>
        /// <param name="isBrowser"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private static int InitializeCEF(bool createdNew, bool isBrowser, string[] args)
        {
            #region 初始化 CEF Runtime

            // Load must succeed before any other CefRuntime call. Each failure kind maps to its
            // own return code: 1 for a missing native library, 2 for a CEF runtime error and 3 for
            // anything else.
            try
            {
                _logger.LogMethodEnter();
                _logger.Log.Info("CefRuntime.Load() start");
                CefRuntime.Load();
                _logger.Log.Info("CefRuntime.Load() end");
            }
            catch (DllNotFoundException ex)
            {
                _logger.LogMethodException(ex);
                ShowCefError(ex.Message);
                return 1;
            }
            catch (CefRuntimeException ex)
            {
                _logger.LogMethodException(ex);
                ShowCefError(ex.Message);
                return 2;
            }
            catch (Exception ex)
            {
                _logger.LogMethodException(ex);
                ShowCefError(ex.ToString());
                return 3;
            }

            #endregion

            #region 设置 JS 与 .NET 映射

            // The raw command-line arguments are passed through so CEF can read its own switches,
            // including the subprocess type.
            var cefMainArgs = new CefMainArgs(args);
            var simpleCefAppArgs = new SimpleCefAppArgs();

            // Each AddFuncMapping pairs a string name with a JsFuncMappingService method. The
            // table is built before ExecuteProcess, so subprocesses get the same set, and changing
            // a name string changes what page scripts must call.
            var jsFuncMappingConfig = new JsFuncMappingConfig("dmlite");
            jsFuncMappingConfig.AddFuncMapping("GetAppInfo", JsFuncMappingService.Instance.GetAppInfo);
            jsFuncMappingConfig.AddFuncMapping("GetThemeType", JsFuncMappingService.Instance.GetThemeType);
            jsFuncMappingConfig.AddFuncMapping("GetCurrentProcessId", JsFuncMappingService.Instance.GetCurrentProcessId);
            jsFuncMappingConfig.AddFuncMapping("ProcessStartUrl", JsFuncMappingService.Instance.ProcessStartUrl);
            jsFuncMappingConfig.AddFuncMapping("Log", JsFuncMappingService.Instance.Log);
            jsFuncMappingConfig.AddFuncMapping("PushError", JsFuncMappingService.Instance.PushError);
            jsFuncMappingConfig.AddFuncMapping("OpenBrowser", JsFuncMappingService.Instance.OpenBrowser);
            jsFuncMappingConfig.AddFuncMapping("ResizeBrowserWindow", JsFuncMappingService.Instance.ResizeBrowserWindow);
            jsFuncMappingConfig.AddFuncMapping("OpenTab", JsFuncMappingService.Instance.OpenTab);
            jsFuncMappingConfig.AddFuncMapping("ExecBrowserFunc", JsFuncMappingService.Instance.ExecBrowserFunc);
            jsFuncMappingConfig.AddFuncMapping("FlashWindow", JsFuncMappingService.Instance.FlashWindow);
            jsFuncMappingConfig.AddFuncMapping("ActiveWindow", JsFuncMappingService.Instance.ActiveWindow);
            jsFuncMappingConfig.AddFuncMapping("CloseWindow", JsFuncMappingService.Instance.CloseWindow);
            jsFuncMappingConfig.AddFuncMapping("CloseCurrentBrowser", JsFuncMappingService.Instance.CloseCurrentBrowser);
            jsFuncMappingConfig.AddFuncMapping("ReloadBrowser", JsFuncMappingService.Instance.ReloadBrowser);
            jsFuncMappingConfig.AddFuncMapping("RemoveTrayMessage", JsFuncMappingService.Instance.RemoveTrayMessage);
            jsFuncMappingConfig.AddFuncMapping("CopyToClipboard", JsFuncMappingService.Instance.CopyToClipboard);
            jsFuncMappingConfig.AddFuncMapping("AddTrayMessageRequest", JsFuncMappingService.Instance.AddTrayMessageRequest);
            jsFuncMappingConfig.AddFuncMapping("LocalHttpRequest", JsFuncMappingService.Instance.LocalHttpRequest);
            jsFuncMappingConfig.AddFuncMapping("ScreenCaptureRequest", JsFuncMappingService.Instance.ScreenCaptureRequest);
            jsFuncMappingConfig.AddFuncMapping("BalloonRequest", JsFuncMappingService.Instance.BalloonRequest);
            jsFuncMappingConfig.AddFuncMapping("GetBrowserListRequest", JsFuncMappingService.Instance.GetBrowserListRequest);
            jsFuncMappingConfig.AddFuncMapping("GetWindowActiveRequest", JsFuncMappingService.Instance.GetWindowActiveRequest);
            jsFuncMappingConfig.AddFuncMapping("InitAppContent", JsFuncMappingService.Instance.InitAppContent);
            jsFuncMappingConfig.AddFuncMapping("InitAppSingleContent", JsFuncMappingService.Instance.InitAppSingleContent);
            jsFuncMappingConfig.AddFuncMapping("ShutdownApp", JsFuncMappingService.Instance.ShutdownApp);
            jsFuncMappingConfig.AddFuncMapping("RestartApp", JsFuncMappingService.Instance.RestartApp);
            jsFuncMappingConfig.AddFuncMapping("LogoutApp", JsFuncMappingService.Instance.LogoutApp);
            jsFuncMappingConfig.AddFuncMapping("DatabaseQueryJsonRequest", JsFuncMappingService.Instance.DatabaseQueryJsonRequest);
            jsFuncMappingConfig.AddFuncMapping("DatabaseQueryJsonsRequest", JsFuncMappingService.Instance.DatabaseQueryJsonsRequest);
            jsFuncMappingConfig.AddFuncMapping("DatabaseExecuteNonQueryRequest", JsFuncMappingService.Instance.DatabaseExecuteNonQueryRequest);
            jsFuncMappingConfig.AddFuncMapping("DatabaseExecuteScalarRequest", JsFuncMappingService.Instance.DatabaseExecuteScalarRequest);
            jsFuncMappingConfig.AddFuncMapping("DatabaseExecuteDMLRequest", JsFuncMappingService.Instance.DatabaseExecuteDMLRequest);
            jsFuncMappingConfig.AddFuncMapping("DatabaseCreateTableTemplateRequest", JsFuncMappingService.Instance.DatabaseCreateTableTemplateRequest);
            jsFuncMappingConfig.AddFuncMapping("DatabaseFillWithJsonRequest", JsFuncMappingService.Instance.DatabaseFillWithJsonRequest);
            jsFuncMappingConfig.AddFuncMapping("DatabaseFillWithJsonUrlRequest", JsFuncMappingService.Instance.DatabaseFillWithJsonUrlRequest);
            jsFuncMappingConfig.AddFuncMapping("DatabaseFillWithJsonUrlEncryptRequest", JsFuncMappingService.Instance.DatabaseFillWithJsonUrlEncryptRequest);
            jsFuncMappingConfig.AddFuncMapping("DatabaseFillWithBatchJsonUrlEncryptRequest", JsFuncMappingService.Instance.DatabaseFillWithBatchJsonUrlEncryptRequest);
            #endregion

            // Only the first instance applies the user's proxy. Any ProxyType other than Http or
            // Socks5 leaves CefProxyInfo unset, so no proxy is given to CEF.
            if (createdNew)
            {
                _logger.Log.Info("set proxy info start");
                var proxyInfo = UserSettingsService.Instance.UserSettings.ProxyInfo;
                _logger.Log.InfoFormat("proxyType: {0}", proxyInfo.ProxyType);
                switch (proxyInfo.ProxyType)
                {
                    case ProxyType.Http:
                        simpleCefAppArgs.CefProxyInfo = new CefProxyInfo(CefProxyType.Http, proxyInfo.Address, (uint?)proxyInfo.Port);
                        break;
                    case ProxyType.Socks5:
                        simpleCefAppArgs.CefProxyInfo = new CefProxyInfo(CefProxyType.Socks5, proxyInfo.Address, (uint?)proxyInfo.Port);
                        break;
                }
                _logger.Log.Info("set proxy info end");
            }
            simpleCefAppArgs.JsFuncMappingConfig = jsFuncMappingConfig;
            var simpleCefApp = new SimpleCefApp(simpleCefAppArgs);
            // CEF returns -1 in the main browser process. In a subprocess it returns that
            // subprocess's exit code when it finishes, and the method hands that code back
            // unchanged.
            var exitCode = CefRuntime.ExecuteProcess(cefMainArgs, simpleCefApp, IntPtr.Zero);
            if (exitCode != -1)
            {
                return exitCode;
            }

            // Resolves to the roaming AppData folder plus "DM-Lite\logs". CreateDirectory also
            // creates any missing parent folders.
            string logDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DM-Lite", "logs");
            if (!Directory.Exists(logDir))
            {
                Directory.CreateDirectory(logDir);
            }
            var logPath = Path.Combine(logDir, "DM_lite_Cef.log");

            // MultiThreadedMessageLoop lets CEF run its own UI thread, so the WPF dispatcher does
            // not have to pump CEF work. UserAgent and CachePath come from the user settings
            // loaded by UserSettingsService. BackgroundColor takes alpha first, so (255, 51, 51,
            // 51) is an opaque dark grey.
            var settings = new CefSettings
            {
                SingleProcess = false,
                WindowlessRenderingEnabled = true,
                MultiThreadedMessageLoop = true,
                LogSeverity = CefLogSeverity.Warning,
                LogFile = logPath,
                UserAgent = UserSettingsService.Instance.UserSettings.UserAgent,

                NoSandbox = true,
                Locale = "zh-cn",
                CachePath = UserSettingsService.Instance.UserSettings.CacheLocation,

                IgnoreCertificateErrors = false,// 校验网页中的ssl证书。

                BackgroundColor = new CefColor(255, 51, 51, 51),

                // Production opens no remote debugging port (0 turns it off); other environments keep
                // 8088 for the Shift+F11 debugging window.
                RemoteDebuggingPort = "prod".Equals(ConfigurationManager.AppSettings["environment"], StringComparison.OrdinalIgnoreCase) ? 0 : 8088,
            };
            // Only CefRuntimeException is mapped to code 4. Any other exception propagates through
            // Initialize's finally to Main's catch, where it is logged.
            try
            {
                CefRuntime.Initialize(cefMainArgs, settings, simpleCefApp, IntPtr.Zero);
            }
            catch (CefRuntimeException ex)
            {
                ShowCefError(ex.ToString());
                return 4;
            }

            // 0 tells Initialize this is the browser process and CEF is ready, so the WPF App may
            // start.
            return 0;
        }

        /// <summary>
        /// Kept out of InitializeCEF, so that method also runs where WPF can't be loaded (the tests).
        /// </summary>
        private static void ShowCefError(string message)
        {
            MessageBox.Show(message, "错误!", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// 程序初始化
        /// </summary>
        private static void LogAppInfo()
        {
            // The separator line marks the start of a run in the log. The method fills the memory
            // cache through CachePcInfo, reads selected values back from it and logs them.
            // Exceptions are logged and never rethrown, and the exit entry is written in every
            // case.
            try
            {
                _logger.Log.Info("===========================================================================================================");
                _logger.LogMethodEnter();
                CachePcInfo();
                string productName = MemoryCacheService.Instance.ReadSetting("productName") as string;
                string environment = MemoryCacheService.Instance.ReadSetting("environment") as string;
                string stamac = MemoryCacheService.Instance.ReadSetting("mac") as string;
                // The "version" entry is read into stradd and logged under the "version" label.
                string stradd = MemoryCacheService.Instance.ReadSetting("version") as string;
                string indexUrl = MemoryCacheService.Instance.ReadSetting("indexUrl") as string;
                string helpUrl = MemoryCacheService.Instance.ReadSetting("helpUrl") as string;
                string aboutUsUrl = MemoryCacheService.Instance.ReadSetting("aboutUsUrl") as string;
                string feedbackUrl = MemoryCacheService.Instance.ReadSetting("feedbackUrl") as string;
                _logger.Log.InfoFormat("productName: {0}", productName);
                _logger.Log.InfoFormat("environment: {0}", environment);
                _logger.Log.InfoFormat("version: {0}", stradd);
                _logger.Log.InfoFormat("mac: {0}", stamac);
                _logger.Log.InfoFormat("indexUrl: {0}", indexUrl);
                _logger.Log.InfoFormat("helpUrl: {0}", helpUrl);
                _logger.Log.InfoFormat("aboutUsUrl: {0}", aboutUsUrl);
                _logger.Log.InfoFormat("feedbackUrl: {0}", feedbackUrl);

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
        /// 读取当前Pc 信息到内存缓存
        /// 快速读取，同步
        /// </summary>
        private static void CachePcInfo()
        {
            try
            {
                _logger.LogMethodEnter();

                // AppSettings returns null for a missing key, and that null is cached as-is below.
                var productName = ConfigurationManager.AppSettings["productName"];

                var environment = ConfigurationManager.AppSettings["environment"];

                var configAppender = ConfigurationManager.AppSettings["logFileAppender"];

                string mac = AppValidationHelper.TryGetMac();
                string stradd = AppService.Instance.GetAppVersion();
                string indexUrl = ConfigurationManager.AppSettings["indexUrl"];
                string helpUrl = ConfigurationManager.AppSettings["helpUrl"];
                string feedbackUrl = ConfigurationManager.AppSettings["feedbackUrl"];
                string aboutUsUrl = ConfigurationManager.AppSettings["aboutUsUrl"];
                string updateUrl = ConfigurationManager.AppSettings["rootUpdater"];
                var rootLauncher = ConfigurationManager.AppSettings["rootLauncher"];
                string checkUpdateInterval = ConfigurationManager.AppSettings["checkUpdateInterval"];
                int interval = 0;
                // TryParse leaves 0 on a missing or non-numeric value, so "abc" caches an interval
                // of 0. In the same way, hideUpdate becomes false unless the setting parses as a
                // boolean.
                int.TryParse(checkUpdateInterval, out interval);
                string hideUpdate = ConfigurationManager.AppSettings["hideUpdate"];
                bool val;
                bool.TryParse(hideUpdate,out val);

                MemoryCacheService.Instance.AddUpdateSetting("productName", productName);
                MemoryCacheService.Instance.AddUpdateSetting("rootUpdater", updateUrl);
                MemoryCacheService.Instance.AddUpdateSetting("rootLauncher", rootLauncher);
                MemoryCacheService.Instance.AddUpdateSetting("hideUpdate", val);
                // The interval is stored under the key exactly as written here. Code that reads it
                // must use the same spelling.
                MemoryCacheService.Instance.AddUpdateSetting("checkUpateInterval", interval);
                MemoryCacheService.Instance.AddUpdateSetting("environment", environment);
                MemoryCacheService.Instance.AddUpdateSetting("mac", mac);
                MemoryCacheService.Instance.AddUpdateSetting("version", stradd);
                MemoryCacheService.Instance.AddUpdateSetting("Log4netAppenderKey", configAppender);
                MemoryCacheService.Instance.AddUpdateSetting("indexUrl", indexUrl);
                MemoryCacheService.Instance.AddUpdateSetting("helpUrl", helpUrl);
                MemoryCacheService.Instance.AddUpdateSetting("feedbackUrl", feedbackUrl);
                MemoryCacheService.Instance.AddUpdateSetting("aboutUsUrl", aboutUsUrl);
                _logger.Log.InfoFormat("cache base info completed.");

                // The helper is built from the "entropy" setting and then cached, so later code
                // can reuse it. If either decryption throws, the base values above are already
                // cached, but the error-reporter entries and the platform lookup are skipped and
                // the exception is logged.
                SecureStringHelper secureStringHelper = new SecureStringHelper(ConfigurationManager.AppSettings["entropy"]);
                var errorReporterUser = secureStringHelper.DecryptStringWithAES(ConfigurationManager.AppSettings["errorReporter"]);
                var errorReporterToken = secureStringHelper.DecryptStringWithAES(ConfigurationManager.AppSettings["errorToken"]);
                MemoryCacheService.Instance.AddUpdateSetting("errorUser", errorReporterUser);
                MemoryCacheService.Instance.AddUpdateSetting("errorPwd", errorReporterToken);
                MemoryCacheService.Instance.AddUpdateSetting("secureStringHelper", secureStringHelper);
                _logger.Log.InfoFormat("cache error reporter info completed");

                // The platform lookup runs on the thread pool and is not awaited. Code reading
                // "platform" right after startup may therefore not find it in the cache yet.
                Task.Factory.StartNew(() =>
                {
                    var platform = AppValidationHelper.TryGetPlatform();
                    MemoryCacheService.Instance.AddUpdateSetting("platform", platform);
                    _logger.Log.InfoFormat("platform: {0}", platform);
                    _logger.Log.InfoFormat("cache specfic pc info completed");
                });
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
