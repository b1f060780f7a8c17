/*
 * Runs the WPF application's lifecycle: it hooks up the tray icon, the colour theme and global
 * exception logging, and reacts to messenger requests while the app runs. The constructor
 * subscribes to balloon, close-balloon and theme messages. OnStartup initialises the dispatcher
 * helper, then installs the exception handlers, sets the thread culture, resolves the tray icon
 * resource and applies the saved theme. Balloon messages are marshalled onto the UI thread and
 * shown on, or closed from, that tray icon. OnExit disposes the icon, cleans up its view model and
 * kills any updater process cached in memory. Unhandled UI and task exceptions are logged and
 * pushed through HttpService.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Valrivan.ZenlaLia.DM_Lite.Models;
using Valrivan.ZenlaLia.DM_Lite.Models.Messages;
using Valrivan.ZenlaLia.DM_Lite.Providers;
using Valrivan.ZenlaLia.DM_Lite.Services;
using Valrivan.ZenlaLia.DM_Lite.ViewModels;
using Valrivan.ZenlaLia.DM_Lite.Views.Tray;
using Valrivan.ZenlaLia.Utils;
using Valrivan.ZenlaLia.Utils.Helpers;
using Valrivan.ZenlaLia.Utils.Wpf;
using Valrivan.ZenlaLia.Utils.Wpf.TaskbarNotification;
using log4net;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Valrivan.ZenlaLia.DM_Lite
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : System.Windows.Application
    {
        #region 属性

        public ResourceDictionary ThemeDictionary
        {
            // Treats the first merged dictionary of the application resources as the theme
            // container whose contents ChangeTheme replaces, so indexing throws if the app
            // resources declare no merged dictionaries.
            get { return Resources.MergedDictionaries[0]; }
        }

        #endregion

        #region 变量

        private readonly LoggerAdapter _logger = new LoggerAdapter(LogManager.GetLogger(typeof (App)));
        private TaskbarIcon _notifyIcon;
        private readonly HttpService _httpService = HttpService.Instance;
        private readonly JsFuncGeneratorService _jsFuncGeneratorService = JsFuncGeneratorService.Instance;
        private readonly UserSettingsService _userSettingsService = UserSettingsService.Instance;

        #endregion

        /// <summary>
        /// Registering here means the handlers are in place as soon as the App object exists,
        /// before OnStartup has run.
        /// </summary>
        public App()
        {
            //注册消息
            Messenger.Default.Register<BalloonRequestMessage>(this, BalloonRequest);
            Messenger.Default.Register<CloseBalloonMessage>(this, CloseBalloon);
            Messenger.Default.Register<ThemeChangedMessage>(this, HandleThemechanged);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            _logger.LogMethodEnter();
            base.OnStartup(e);
            // Captures the UI dispatcher that BalloonRequest and CloseBalloon rely on through
            // CheckBeginInvokeOnUI, so it has to run before any balloon message is handled.
            DispatcherHelper.Initialize();
            InitializeApp();
            _logger.LogMethodExit();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            CleanUp();
            base.OnExit(e);
        }


        #region Private Methods

        //加载各种属性
        private void InitializeApp()
        {
            _logger.LogMethodEnter();
            // Installed before the remaining setup so that exceptions raised later in start-up on
            // the UI thread are also logged and reported.
            DispatcherUnhandledException += HandleUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            ThreadHelper.SetCultureToCurrentThread(CultureInfos.Zh_Hans);
            // FindResource throws if no resource has this key, and _notifyIcon must be assigned
            // before BindingTrayProperty dereferences it.
            _notifyIcon = (TaskbarIcon)FindResource("NotifyIcon");
            ViewModelLocator.NotifyIconViewModel.Initialize();
            BindingTrayProperty();
            // Applies the saved theme through the same method that runtime ThemeChangedMessage
            // requests use.
            ChangeTheme(_userSettingsService.UserSettings.ThemeType);
            _logger.LogMethodExit();
        }

        private void BindingTrayProperty()
        {
            _logger.LogMethodEnter();
            var notifyViewModel = ViewModelLocator.NotifyIconViewModel;
            // TrayPopupResolved can be null when the icon has no popup; StaysOpen true keeps the
            // popup open when it loses focus.
            if (_notifyIcon.TrayPopupResolved != null)
            {
                _notifyIcon.TrayPopupResolved.StaysOpen = true;
            }
            _logger.LogMethodExit();
        }

        private void CleanUp()
        {
            try
            {
                _logger.LogMethodEnter();
                // The icon can still be null if start-up failed before FindResource, and the view
                // model is only cleaned up in the case where the icon existed.
                if (_notifyIcon != null)
                {
                    _notifyIcon.Dispose();
                    ViewModelLocator.NotifyIconViewModel.Cleanup();
                }
                // Runs whether or not a tray icon was created.
                CloseUpdater();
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

        private void CloseUpdater()
        {
            try
            {
                _logger.LogMethodEnter();
                // The updater process object is read from the memory cache under the key
                // "updaterProcess"; a missing entry or one that is not a Process yields null and
                // is only logged, while a failing Kill is caught below.
                var updaterProcess = MemoryCacheService.Instance.ReadSetting("updaterProcess") as Process;
                if (updaterProcess != null)
                {
                    updaterProcess.Kill();
                }
                else
                {
                    _logger.Log.InfoFormat("can not find updater process");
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

        #region 异常处理

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            HandleException(e.Exception, "TaskScheduler");
        }

        private void HandleUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the application running after a UI-thread
            // exception instead of letting it terminate.
            e.Handled = true;
            HandleException(e.Exception, "UI");
        }

        private void HandleException(Exception ex, string description)
        {
            _logger.LogMethodException(ex);
            _httpService.PushError(ex, string.Format("App.HandleException: {0}", description), true);
        }

        #endregion 异常处理

        #region 消息收发
        private void BalloonRequest(BalloonRequestMessage message)
        {
            try
            {
                _logger.LogMethodEnter();
                // Messages can be sent from any thread, so the work is marshalled onto the UI
                // thread; this try only catches exceptions thrown synchronously, for example when
                // the sender is already on the UI thread.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    if (_notifyIcon != null)
                    {
                        var balloon = new BalloonView(message);
                        // Duration is in seconds and the balloon timeout is in milliseconds, so a
                        // Duration of 2.5 becomes 2500.
                        _notifyIcon.ShowCustomBalloon(balloon, PopupAnimation.Slide,
                            Convert.ToInt32(message.Duration * 1000));
                    }
                });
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

        private void CloseBalloon(CloseBalloonMessage message)
        {
            try
            {
                _logger.LogMethodEnter();
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    if (_notifyIcon != null)
                    {
                        _notifyIcon.CloseBalloon();
                    }
                });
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

        private void HandleThemechanged(ThemeChangedMessage message)
        {
            ChangeTheme(message.ThemeType);
        }
        #endregion 消息收发

        #region 主题

        /// <summary>
        /// 切换主题
        /// </summary>
        /// <param name="themeType">主题类型,0黑色</param>
        public void ChangeTheme(int themeType)
        {
            _logger.LogMethodEnter();
            _logger.Log.InfoFormat("theme： {0}", themeType);
            // Clearing first leaves exactly one theme dictionary merged: 0 selects Black.xaml and
            // every other value, for example 1 or -1, selects White.xaml.
            ThemeDictionary.MergedDictionaries.Clear();
            if (themeType == 0)
            {
                ThemeDictionary.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("Resources/Theme/Black.xaml", UriKind.Relative) });
            }
            else
            {
                ThemeDictionary.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("Resources/Theme/White.xaml", UriKind.Relative) });
            }
            _logger.LogMethodExit();
        }

        #endregion

        #endregion
    }
}
