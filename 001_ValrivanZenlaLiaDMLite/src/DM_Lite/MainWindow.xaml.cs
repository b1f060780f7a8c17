/*
 * Runs the application's main window, which shows one of two panes in a two-column grid. One pane
 * is a preload browser opened at the configured index URL; the other holds the application
 * content, either a single browser or a multi-tab view. Content changes arrive as MVVM Light
 * messages registered in the constructor. Each init message disposes the previous tab content,
 * installs the new content and hides the preload column. Logout clears cookies, then shows the
 * preload pane again and rebuilds its browser. Closing may hide the window instead, depending on
 * user settings; a real close cleans up both panes and shuts down the application.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using Valrivan.ZenlaLia.Controls;
using Valrivan.ZenlaLia.DM_Lite.Controls;
using Valrivan.ZenlaLia.DM_Lite.Models;
using Valrivan.ZenlaLia.DM_Lite.Models.DTO;
using Valrivan.ZenlaLia.DM_Lite.Models.Messages;
using Valrivan.ZenlaLia.DM_Lite.Providers;
using Valrivan.ZenlaLia.DM_Lite.Services;
using Valrivan.ZenlaLia.DM_Lite.ViewModels;
using Valrivan.ZenlaLia.DM_Lite.Views;
using Valrivan.ZenlaLia.Utils;
using Valrivan.ZenlaLia.Utils.CefGlue;
using Xilium.CefGlue;

using System.Windows.Data;
using GalaSoft.MvvmLight.Threading;
using Newtonsoft.Json;
using System.Windows.Interop;
using Valrivan.ZenlaLia.Utils.Helpers;

namespace DM_Lite
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : EnhancedDMWindow
    {
        /// <summary>
        /// Receives the method enter, exit and exception records that the handlers below write.
        /// </summary>
        readonly LoggerAdapter _logger = new LoggerAdapter(
            log4net.LogManager.GetLogger(typeof(MainWindow)));

        /// <summary>
        /// Singleton services shared with the rest of the application. Settings read here come from
        /// the memory cache by string key.
        /// </summary>
        readonly MemoryCacheService _memoryCacheService = MemoryCacheService.Instance;
        readonly PackageLogService _packageLogService = PackageLogService.Instance;
        readonly UserSettingsService _userSettingsService = UserSettingsService.Instance;
        readonly HttpService _httpService = HttpService.Instance;

        readonly CefBrowserService _cefBrowserService = CefBrowserService.Instance;

        /// <summary>
        /// Returns the live settings object, so the closing logic and the browsers' zoom binding
        /// always read current values.
        /// </summary>
        public UserSettings UserSettings
        {
            get { return _userSettingsService.UserSettings; }
        }

        public MainWindow()
        {
            InitializeComponent();

            this.Name = "browser_main";
            // Builds the preload browser before the window is shown. If that fails, the catch
            // block in InitializeUI shuts the application down.
            InitializeUI();
            // Loaded announces this window as active. HandleActiveMain, registered below, receives
            // that message, so the window comes to the front when it first appears.
            this.Loaded += MainWindow_Loaded;

            this.KeyDown += MainWindow_KeyDown;

            // Each registration uses this window as recipient. The handlers carry out content
            // swaps, logout and activation.
            Messenger.Default.Register<InitAppSingleContentMessage>(this, HandleInitAppSingleContentMessage);
            Messenger.Default.Register<InitAppConfigMessage>(this, HandleInitAppConfigMessage);
            Messenger.Default.Register<LogoutMessage>(this, HandleLogout);
            Messenger.Default.Register<ActiveWindowMessage>(this, HandleActiveMain);
        }

        /// <summary>
        /// Debug shortcuts. Each test compares Modifiers for equality with Shift alone, so
        /// combinations such as Ctrl+Shift do not trigger them.
        /// </summary>
        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // debug gc
            if (Keyboard.Modifiers == ModifierKeys.Shift && e.Key == Key.G)
            {
                _logger.Log.InfoFormat("call force gc");
                // The second Collect reclaims the objects whose finalizers ran during the wait.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }

            // debug remote debugging url
            if (Keyboard.Modifiers == ModifierKeys.Shift && e.Key == Key.F11)
            {
                string url = "http://localhost:8088";
                // Opens the page in a separate 800x600 window through the browser service, not in
                // either pane.
                CefBrowserService.Instance.OpenBrowser("remoteDebug", "remoteDebug", url, "remoteDebug", 800, 600, false);
            }

            // debug main browser
            if (Keyboard.Modifiers == ModifierKeys.Shift && e.Key == Key.M)
            {
                // Only the browser the visual-tree search finds under the preload host is
                // inspected. If the host holds none, the key does nothing.
                var browser = XamlHelper.FindVisualChild<EnhancedCefBrowser>(Browser_Preload_Host);
                if (browser != null)
                {
                    browser.OpenDevTool();
                }
            }

            // debug tab browser
            if (Keyboard.Modifiers == ModifierKeys.Shift && e.Key == Key.F12)
            {
                // When the host holds a tab view, this reaches whichever browser the search meets
                // first, which may not be the selected tab.
                var browser = XamlHelper.FindVisualChild<EnhancedCefBrowser>(Browser_TabView_Host);
                if (browser != null)
                {
                    browser.OpenDevTool();
                }
            }

        }

        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Goes to every ActiveWindowMessage recipient, including this window's own
            // HandleActiveMain.
            var message = new ActiveWindowMessage("main");
            Messenger.Default.Send<ActiveWindowMessage>(message);
        }

        #region Methods
        /// <summary>
        /// Creates the preload browser. It runs at construction and again after logout, so a
        /// browser already in the preload host is cleaned up before it is replaced.
        /// </summary>
        private void InitializeUI()
        {
            try
            {
                _logger.LogMethodEnter();

                string initUrl = _memoryCacheService.ReadSetting("indexUrl") as string;
                string env = _memoryCacheService.ReadSetting("environment") as string;
                Run_Version.Text = System.Windows.Forms.Application.ProductVersion;
                // Example: an environment of prod, in any case, gives an empty suffix; test gives
                // _test; a missing setting gives just an underscore, because a null argument
                // formats as empty.
                Run_Env.Text = "prod".Equals(env, StringComparison.OrdinalIgnoreCase) ? "" : string.Format("_{0}", env);

                _logger.Log.InfoFormat("url: {0}", initUrl);

                var browser = Browser_Preload_Host.Content as EnhancedCefBrowser;
                if (browser != null)
                {
                    browser.CleanUp();
                    browser = null;
                }

                browser = new EnhancedCefBrowser();
                // Loaded is hooked before the browser enters the tree, so the zoom binding
                // attaches as soon as it loads.
                browser.Loaded += EnhancedCefBrowser_Loaded;

                browser.BrowserId = "browser_main";
                browser.Url = initUrl;

                Browser_Preload_Host.Content = browser;
            }
            catch (Exception ex)
            {
                _httpService.PushError(ex, "MainWindow.InitializeUI()", true);
                _logger.LogMethodException(ex);
                // Any failure here is fatal: the error is pushed through the HTTP service, shown
                // to the user, and the application exits.
                MessageBox.Show("主窗口初始化异常！", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown();
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }

        /// <summary>
        /// Without the ignore-warning setting, a confirmation dialog runs first, and a false or
        /// dismissed result cancels the close. After confirmation, or when warnings are ignored,
        /// action type 1 hides the window and cancels the close. Any other type lets the close
        /// continue to OnClosed.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (!UserSettings.MainCloseIfIgnoreWarning)
            {
                var dialog = new CloseMainWarningWindow() { Owner = this };
                var result = dialog.ShowDialog();

                if (result.HasValue && result.Value)
                {
                    if (UserSettings.MainCloseActionType == 1)
                    {
                        e.Cancel = true;
                        // The window is hidden rather than closed, so its browsers keep running.
                        // An ActiveWindowMessage for main makes it visible again.
                        Visibility = Visibility.Hidden;
                        return;
                    }
                }
                else
                {
                    // ShowDialog gives null or false when the dialog is dismissed without
                    // confirming, so the window stays open.
                    e.Cancel = true;
                    return;
                }
            }
            else
            {
                if (UserSettings.MainCloseActionType == 1)
                {
                    e.Cancel = true;
                    Visibility = Visibility.Hidden;
                    return;
                }
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Runs only for a real close. CleanUp runs on both panes before the application shuts
            // down.
            base.OnClosed(e);
            CleanUp();
            Application.Current.Shutdown();
        }
        #endregion
        #region Handlers
        #region Menu
        private void ProxySettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _logger.LogMethodEnter();

                // Closes the popup menu that owns the clicked item before the modal dialog opens,
                // so the menu is not left open behind it.
                ClosePopup(sender as MenuItem);

                var dialog = new ProxySettingsWindow() { Owner = this };
                dialog.ShowDialog();
            }
            catch (Exception ex)
            {
                // Errors in menu handlers are logged and pushed but not shown to the user, and the
                // window stays usable.
                _logger.LogMethodException(ex);
                _httpService.PushError(ex, "proxySetting_click", true);
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }

        private void BasicSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _logger.LogMethodEnter();

                ClosePopup(sender as MenuItem);

                var dialog = new BasicSettingsWindow() { Owner = this };
                dialog.ShowDialog();
            }
            catch (Exception ex)
            {
                _logger.LogMethodException(ex);
                _httpService.PushError(ex, "BasicSettings_Click", true);
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }

        /// <summary>
        /// Refreshes only the pane whose grid column is currently star-sized. The tab host holds
        /// either a browser or a tab view, so at most one of the last two branches matches its
        /// content.
        /// </summary>
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _logger.LogMethodEnter();

                var preloadBrowser = (Browser_Preload_Host.Content as EnhancedCefBrowser);
                var tabBrowser = (Browser_TabView_Host.Content as EnhancedCefBrowser);

                if (preloadBrowser != null && IsShowPreloading())
                {
                    preloadBrowser.Refresh();
                }

                if (tabBrowser != null && IsShowTabView())
                {
                    tabBrowser.Refresh();
                }

                var tabView = Browser_TabView_Host.Content as BrowserTabView;
                if (tabView != null && IsShowTabView())
                {
                    tabView.RefreshCurrentTab();
                }

            }
            catch (Exception ex)
            {
                _logger.LogMethodException(ex);
                _httpService.PushError(ex, "RefreshButton_Click", true);
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }

        private void OpenAboutUs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _logger.LogMethodEnter();

                ClosePopup(sender as MenuItem);

                // The URL is read from the cache on each click, so a changed value takes effect
                // the next time the window opens.
                string aboutUsUrl = _memoryCacheService.ReadSetting("aboutUsUrl") as string;
                _logger.Log.InfoFormat("aboutUsUrl: {0}", aboutUsUrl);

                // Adds terminal=dm_client to the query; see UrlWithTerminal.
                string useUrl = UrlWithTerminal(aboutUsUrl);
                _logger.Log.InfoFormat("useUrl: {0}", useUrl);

                // Opens in its own 800x600 window keyed aboutUs through the shared browser
                // service.
                _cefBrowserService.OpenBrowser("aboutUs", "关于我们", useUrl, "aboutUs", 800, 600, false);
            }
            catch (Exception ex)
            {
                _logger.LogMethodException(ex);
                _httpService.PushError(ex, "OpenAboutUs_Click", true);
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }

        private void OpenHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _logger.LogMethodEnter();

                ClosePopup(sender as MenuItem);

                string helpUrl = _memoryCacheService.ReadSetting("helpUrl") as string;
                _logger.Log.InfoFormat("helpUrl: {0}", helpUrl);

                // Same pattern as About Us: the cached URL gets the terminal parameter and opens
                // in its own window.
                _cefBrowserService.OpenBrowser("help", "帮助", UrlWithTerminal(helpUrl), "help", 800, 600, false);
            }
            catch (Exception ex)
            {
                _logger.LogMethodException(ex);
                _httpService.PushError(ex, "OpenHelp_Click", true);
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }

        private void OpenFeedback_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _logger.LogMethodEnter();

                ClosePopup(sender as MenuItem);

                string feedbackUrl = _memoryCacheService.ReadSetting("feedbackUrl") as string;
                _logger.Log.InfoFormat("feedbackUrl: {0}", feedbackUrl);

                string useUrl = UrlWithTerminal(feedbackUrl);
                _logger.Log.InfoFormat("useUrl: {0}", useUrl);

                _cefBrowserService.OpenBrowser("feedback", "反馈", useUrl, "feedback", 800, 600, false);
            }
            catch (Exception ex)
            {
                _logger.LogMethodException(ex);
                _httpService.PushError(ex, "OpenFeedback_Click", true);
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }

        private void PackageLog_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _logger.LogMethodEnter();
                string desktopFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                // The timestamp, down to the second, keeps packages made at different times from
                // overwriting each other.
                string zipFileName = string.Format("{0}_{1}.zip", "dm_lite_logs", DateTime.Now.ToString("yyyyMMddHHmmss"));
                string zipFilePath = Path.Combine(desktopFolderPath, zipFileName);

                // If packaging throws, the success message is skipped and the catch shows a
                // failure box instead.
                _packageLogService.PackageLog(zipFilePath);
                string message = string.Format("{0}{1}{2}", "成功日志打包到桌面，请联系客服。", Environment.NewLine, zipFilePath);
                MessageBox.Show(message, "打包日志", MessageBoxButton.OK, MessageBoxImage.Information);

            }
            catch (Exception ex)
            {
                _logger.LogMethodException(ex);
                _httpService.PushError(ex, "PackageLog_Click", true);
                MessageBox.Show("打包日志失败。", "打包日志", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }

        #endregion

        /// <summary>
        /// Walks the logical tree from the clicked item up to its enclosing Popup. A null sender,
        /// or an item outside any popup, is ignored.
        /// </summary>
        private void ClosePopup(MenuItem menuItem)
        {
            if (menuItem != null)
            {
                Popup popup = XamlHelper.FindLogicalParent<Popup>(menuItem);
                if (popup != null)
                {
                    popup.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// Appends terminal=dm_client and keeps the existing parameters. Example: a query of ?a=1
        /// becomes a=1&amp;terminal=dm_client, and an empty query becomes terminal=dm_client. A
        /// terminal parameter already present is not replaced, so it appears twice. A null URL
        /// makes the UriBuilder constructor throw, which the calling handlers catch.
        /// </summary>
        private string UrlWithTerminal(string url)
        {
            UriBuilder uriBuilder = new UriBuilder(url);
            // The parameter is added to the query the URL already has (Query starts with "?").
            var query = uriBuilder.Query.TrimStart('?');
            uriBuilder.Query = string.Format("{0}{1}={2}", query.Length > 0 ? query + "&" : "", "terminal", "dm_client");
            return uriBuilder.ToString();
        }

        /// <summary>
        /// Cookie clearing reports through a callback that may run off the UI thread. The result is
        /// therefore handled on the dispatcher before any UI is touched or dialog shown.
        /// </summary>
        private void ClearCookie_Click(object sender, RoutedEventArgs e)
        {
            EnhancedWinformCefBrowser.ClearAllCookies(ex =>
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {

                    if (ex == null)
                    {
                        // After the cookies are gone, recipients handling main are asked to
                        // reload.
                        RefreshBrowserMessage refreshBrowserMessage = new RefreshBrowserMessage("main", true);
                        Messenger.Default.Send<RefreshBrowserMessage>(refreshBrowserMessage);
                        MessageBox.Show(this, "清理缓存成功。", "清理", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        _logger.Log.ErrorFormat("ClearCookie_Click.ClearAllCookies: {0}", ex.ToString());
                        MessageBox.Show(this, "清理缓存失败，请再次尝试。", "清理", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }));
        }

        /// <summary>
        /// The message handlers only unpack the payload; the content swap happens in
        /// InitAppSingleContent and InitAppContent.
        /// </summary>
        private void HandleInitAppSingleContentMessage(InitAppSingleContentMessage message)
        {
            string url = message.Url;
            InitAppSingleContent(url);
        }

        private void HandleInitAppConfigMessage(InitAppConfigMessage message)
        {
            InitAppContent(message.InitConfig);
        }

        /// <summary>
        /// Cookies are cleared first. Only if that succeeds is the preload pane shown, the tab
        /// content disposed and the preload browser rebuilt at the index URL. On failure nothing is
        /// torn down, and the user can retry.
        /// </summary>
        private void HandleLogout(LogoutMessage logoutMessage)
        {
            EnhancedWinformCefBrowser.ClearAllCookies(ex =>
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    if (ex == null)
                    {
                        ShowPreloading(true);
                        CleanUpBrowserTab();
                        InitializeUI();
                    }
                    else
                    {
                        _logger.Log.ErrorFormat("HandleLogout.ClearAllCookies: {0}", ex.ToString());
                        MessageBox.Show(this, "登出失败，请再次尝试。", "登出失败", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }));
        }

        private void HandleActiveMain(ActiveWindowMessage activeWindowMessage)
        {
            // The id is matched ignoring case; messages for other windows are ignored.
            if ("main".Equals(activeWindowMessage.BrowserId, StringComparison.OrdinalIgnoreCase))
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    // Restores a window hidden by OnClosing as well as a minimized one.
                    Visibility = Visibility.Visible;
                    if (WindowState == System.Windows.WindowState.Minimized)
                    {
                        this.WindowState = System.Windows.WindowState.Normal;
                    }
                    this.Activate();
                    if (!this.Topmost)
                    {
                        // Briefly making the window topmost forces it above other windows. The
                        // reset is queued at Background priority, so it runs after activation and
                        // leaves the window unpinned. A window already pinned with PinButton keeps
                        // Topmost as it is.
                        this.Topmost = true;
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.Topmost = false;
                        }), System.Windows.Threading.DispatcherPriority.Background);
                    }
                });
            }
        }

        private void PinButton_Click(object sender, RoutedEventArgs e)
        {
            // An unchecked or indeterminate toggle (null) unpins the window.
            this.Topmost = PinButton.IsChecked??false;
        }

        /// <summary>
        /// Column 0 holds the preload browser and column 1 the tab host. The shown column gets all
        /// the star space, and the other collapses to zero width.
        /// </summary>
        void ShowPreloading(bool isShow)
        {
            if (isShow)
            {
                Grid_Content.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                Grid_Content.ColumnDefinitions[1].Width = new GridLength(0);
            }
            else
            {
                Grid_Content.ColumnDefinitions[0].Width = new GridLength(0);
                Grid_Content.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
            }
        }

        /// <summary>
        /// A column counts as shown when its width is star-sized, as ShowPreloading sets it; a
        /// zero-pixel width reads as hidden.
        /// </summary>
        bool IsShowPreloading()
        {
            return Grid_Content.ColumnDefinitions[0].Width.IsStar;
        }

        bool IsShowTabView()
        {
            return Grid_Content.ColumnDefinitions[1].Width.IsStar;
        }

        /// <summary>
        /// Calls CleanUp on the preload browser; the host keeps the control as its content.
        /// </summary>
        void CleanUpPreloading()
        {
            var browser = (Browser_Preload_Host.Content as EnhancedCefBrowser);
            if (browser != null)
            {
                browser.CleanUp();
                browser = null;
            }
        }

        /// <summary>
        /// Disposes whatever the tab host holds. A single browser is cleaned up directly. A tab
        /// view is detached from its view model and removed from messaging, and then its view model
        /// is cleaned up.
        /// </summary>
        void CleanUpBrowserTab()
        {
            var tabBrowser = Browser_TabView_Host.Content as EnhancedCefBrowser;
            if (tabBrowser != null)
            {
                tabBrowser.CleanUp();
                tabBrowser = null;
            }

            // A tab view cleans up its browsers when its data context is cleared.
            var tabView = Browser_TabView_Host.Content as BrowserTabView;
            if (tabView != null)
            {
                var tabViewModel = tabView.DataContext as BrowserTabViewModel;
                tabView.DataContext = null;
                // The discarded view no longer receives messages meant for the content that
                // replaces it.
                Messenger.Default.Unregister(tabView);
                if (tabViewModel != null)
                {
                    tabViewModel.Cleanup();
                }
            }
        }

        /// <summary>
        /// Called from OnClosed to release both panes.
        /// </summary>
        void CleanUp()
        {
            CleanUpPreloading();
            CleanUpBrowserTab();
        }

        /// <summary>
        /// For single-URL content, a browser with id browser_tab replaces the previous tab content.
        /// The preload browser is not cleaned up here; it stays in its hidden column.
        /// </summary>
        void InitAppSingleContent(string url)
        {
            CleanUpBrowserTab();
            var browser = new EnhancedCefBrowser();
            browser.Loaded += EnhancedCefBrowser_Loaded;

            browser.BrowserId = "browser_tab";
            browser.Url = url;

            Browser_TabView_Host.Content = browser;

            ShowPreloading(false);
        }

        /// <summary>
        /// Multi-tab content replaces the tab browser the same way. The view is made before its view
        /// model, which announces its first tabs while it is built.
        /// </summary>
        void InitAppContent(InitConfig initConfig)
        {
            CleanUpBrowserTab();
            var tabView = new BrowserTabView();
            tabView.DataContext = new BrowserTabViewModel(initConfig);

            Browser_TabView_Host.Content = tabView;

            // The columns are switched last, so the preload pane stays visible until the new
            // content is in place.
            ShowPreloading(false);
        }
        #endregion

        /// <summary>
        /// Attached to the preload browser and the single tab browser created here. A one-way
        /// binding copies UserSettings.ZoomLevel into the browser and follows later changes to that
        /// setting.
        /// </summary>
        private void EnhancedCefBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            var browser = sender as EnhancedCefBrowser;
            if (browser != null)
            {
                Binding binding = new Binding()
                {
                    Source = UserSettings,
                    Mode = BindingMode.OneWay,
                    Path = new PropertyPath("ZoomLevel"),
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                };

                browser.SetBinding(EnhancedCefBrowser.ZoomLevelProperty, binding);
            }
        }
    }
}
