using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using CommandLine;
using GalaSoft.MvvmLight.Threading;
using Valrivan.ZenlaLia.DM_Lite.Models.CommandArgs;
using Valrivan.ZenlaLia.DM_Lite.Providers;

namespace Valrivan.ZenlaLia.DM_Lite.Services
{
    /// <summary>
    /// Version, restart, shutdown and the autorun entry. Autorun and restart are done by the
    /// launcher program (app setting rootLauncher, beside the bin folder), started with the
    /// command line of the CommandArgs classes; the launcher records whether autorun is on in
    /// %AppData%\DM-Lite\autoRun.txt, which BasicSettingsWindow reads.
    /// </summary>
    public class AppService
    {
        #region singleton
        private static readonly AppService _instance = new AppService();
        private AppService() { }
        public static AppService Instance
        {
            get { return _instance; }
        }
        #endregion

        private readonly LoggerAdapter _logger = new LoggerAdapter(log4net.LogManager.GetLogger(typeof(AppService)));

        private static string AppFilePath
        {
            get { return typeof(AppService).Assembly.Location; }
        }

        public string GetAppVersion()
        {
            return typeof(AppService).Assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// Asks the launcher to start the app again once this process has gone, then shuts down.
        /// </summary>
        public void RestartApp()
        {
            StartLauncher(new RestartArgs { AppFilePath = AppFilePath, Interval = 1000 }, false);
            ShutdownApp();
        }

        /// <summary>
        /// Ends through Application.Shutdown on the UI thread, so EntryPoint saves the settings and
        /// backs up the database after Application.Run returns.
        /// </summary>
        public void ShutdownApp()
        {
            try
            {
                _logger.LogMethodEnter();
                DispatcherHelper.CheckBeginInvokeOnUI(() => Application.Current.Shutdown());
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
        /// Lets the launcher check the autorun entry and record the result in autoRun.txt.
        /// </summary>
        public void CheckAutoRun()
        {
            StartLauncher(new CheckAutoRunArgs { AutoRunName = GetAutoRunName(), StartPath = AppFilePath }, false);
        }

        /// <summary>
        /// Sets or deletes the autorun entry through the launcher; waitForExit blocks until the
        /// launcher is done, so autoRun.txt holds the outcome.
        /// </summary>
        public void SetMeAutoStart(bool autoRun, bool waitForExit)
        {
            ArgsBase args = autoRun
                ? (ArgsBase)new SetAutoRunArgs { AutoRunName = GetAutoRunName(), StartPath = AppFilePath }
                : new DeleteAutoRunArgs { StartPath = AppFilePath };
            StartLauncher(args, waitForExit);
        }

        private string GetAutoRunName()
        {
            return (MemoryCacheService.Instance.ReadSetting(MemoryCacheService.ProductNameKey) as string) ?? "DM-Lite";
        }

        /// <summary>
        /// A missing launcher setting or file is only logged, as for the updater.
        /// </summary>
        private bool StartLauncher(ArgsBase args, bool waitForExit)
        {
            try
            {
                _logger.LogMethodEnter();
                _logger.Log.InfoFormat("launcher args: {0}", args.ToLogString());
                var rootLauncher = MemoryCacheService.Instance.ReadSetting(MemoryCacheService.RootLauncherKey) as string;
                if (string.IsNullOrWhiteSpace(rootLauncher))
                {
                    _logger.Log.Warn("can't get launcher from app.");
                    return false;
                }

                var rootPath = Directory.GetParent(Path.GetDirectoryName(AppFilePath)).FullName;
                var launcherPath = Path.Combine(rootPath, rootLauncher);
                if (!File.Exists(launcherPath))
                {
                    _logger.Log.WarnFormat("cannot find launcher path: {0}", launcherPath);
                    return false;
                }

                var process = Process.Start(new ProcessStartInfo(launcherPath, Parser.Default.FormatCommandLine(args)));
                if (waitForExit)
                {
                    process.WaitForExit();
                }
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogMethodException(ex);
                return false;
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }
    }
}
