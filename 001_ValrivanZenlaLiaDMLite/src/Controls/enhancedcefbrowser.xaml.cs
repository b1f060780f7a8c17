/*
 * Hosts a CefGlue WinForms browser inside a WPF user control and connects it to the rest of the
 * app through bindable properties, browser events and broadcast messages. The constructor wires
 * the browser events (InitBrowser) and the Messenger registrations (RegisterMessages), and CleanUp
 * detaches the same set, so CleanUp has to run before the control is dropped. Load events arrive
 * off the UI thread and are marshalled through DispatcherHelper, where they drive the busy
 * indicator, a 10-second loading timer and the error panel. The _isAlreadyLoadEnd and _isDownload
 * flags link those handlers. A broadcast message reaches this control only when "browser_" plus
 * the message's id equals BrowserId, ignoring case, or for some messages when the id is "all".
 */
namespace Valrivan.ZenlaLia.DM_Lite.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using Valrivan.ZenlaLia.Controls;
    using Valrivan.ZenlaLia.DM_Lite.CEF;
    using Valrivan.ZenlaLia.DM_Lite.Models;
    using Valrivan.ZenlaLia.DM_Lite.Models.EventArgs;
    using Valrivan.ZenlaLia.DM_Lite.Models.Messages;
    using Valrivan.ZenlaLia.DM_Lite.Providers;
    using Valrivan.ZenlaLia.DM_Lite.Services;
    using Valrivan.ZenlaLia.Utils.CefGlue;
    using Valrivan.ZenlaLia.Utils.CefGlue.Callbacks;
    using Valrivan.ZenlaLia.Utils.Helpers;
    using Xilium.CefGlue;
    using Xilium.CefGlue.WindowsForms;
    using GalaSoft.MvvmLight.Messaging;
    using GalaSoft.MvvmLight.Threading;
    using log4net;

    /// <summary>
    /// EnhancedCefBrowser.xaml 的交互逻辑
    /// </summary>
    public partial class EnhancedCefBrowser : UserControl
    {
        private readonly LoggerAdapter _logger = new LoggerAdapter(LogManager.GetLogger(typeof(EnhancedCefBrowser)));
        private readonly ScreenCaputreService _screenCaputreService = ScreenCaputreService.Instance;
        private readonly UserSettingsService _userSettingsService = UserSettingsService.Instance;
        private readonly HttpService _httpService = HttpService.Instance;
        private readonly CefBrowserService _cefBrowserService = CefBrowserService.Instance;
        /// <summary>
        /// Static, so every instance shares one helper. It is used only to turn the stored proxy
        /// password back into plain text in Browser_RequestProxyAuth.
        /// </summary>
        private static readonly SecureStringHelper _secureStringHelper = new SecureStringHelper("ENCRYPTION_KEY_PLACEHOLDER");
        /// <summary>
        /// Set on the UI thread by the first main-frame LoadEnd and never cleared in this file.
        /// After that, LoadStart no longer shows the busy indicator or restarts the timer, and
        /// LoadError no longer shows the error panel.
        /// </summary>
        private bool _isAlreadyLoadEnd;
        /// <summary>
        /// Set by Browser_OnBeforeDownload and never cleared here. Once it is true, main-frame load
        /// errors no longer show the error panel.
        /// </summary>
        private bool _isDownload;

        // Using a DependencyProperty as the backing store for Url.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty UrlProperty = DependencyProperty.Register(
            "Url",
            typeof(string),
            typeof(EnhancedCefBrowser),
            new PropertyMetadata(null));

        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Title.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title",
            typeof(string),
            typeof(EnhancedCefBrowser),
            new PropertyMetadata(null));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        // A dependency property so that a tab's template can bind it; the value is also kept in a
        // field because message handlers read it off the UI thread.
        public static readonly DependencyProperty BrowserIdProperty = DependencyProperty.Register(
            "BrowserId", typeof(string), typeof(EnhancedCefBrowser),
            new PropertyMetadata(null, (d, e) => ((EnhancedCefBrowser)d)._browserId = (string)e.NewValue));

        private string _browserId;

        /// <summary>
        /// The getter reads the field instead of calling GetValue, so message handlers can call it
        /// from any thread. The setter goes through SetValue, so the property-changed callback
        /// keeps the field in step. Handlers compare it with "browser_" + message id, so a matching
        /// value carries that prefix.
        /// </summary>
        public string BrowserId { get { return _browserId; } set { SetValue(BrowserIdProperty, value); } }

        // Using a DependencyProperty as the backing store for ZoomLevel.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ZoomLevelProperty = DependencyProperty.Register(
            "ZoomLevel",
            typeof(double),
            typeof(EnhancedCefBrowser),
            new PropertyMetadata(ZoomLevelPropertyChangedCallback));

        public double ZoomLevel
        {
            get { return (double)GetValue(ZoomLevelProperty); }
            set { SetValue(ZoomLevelProperty, value); }
        }

        /// <summary>
        /// Runs only when ZoomLevel actually changes and pushes the new value to the inner browser.
        /// Browser_LoadEnd also reapplies the current value after every frame load, so the level
        /// holds across navigations.
        /// </summary>
        private static void ZoomLevelPropertyChangedCallback(
          DependencyObject d,
          DependencyPropertyChangedEventArgs e)
        {
            var target = d as EnhancedCefBrowser;

            if (target != null)
            {
                target.SetZoomLevel((double)e.NewValue);
            }
        }

        private EnhancedWinformCefBrowser Browser
        {
            get { return this.browser; }
        }

        private Border LoadErrorBlock
        {
            get { return this.Border_LoadError; }
        }

        private EnhancedBusyIndicator BusyIndicator
        {
            get { return this.Busy_Indicator; }
        }

        private Window WindowHost
        {
            // Looked up on every access and null while the control is not inside a window, which
            // is why the message handlers check it before use.
            get { return Window.GetWindow(this); }
        }

        #region events

        /// <summary>
        /// Raised by ActiveWindow with the message's id, without the "browser_" prefix, and this
        /// control's DataContext.
        /// </summary>
        public event EventHandler<EnhancedCefBrowserEventArgs> ActiveBrowserView;

        /// <summary>
        /// Raised by CloseWindow with the message's unprefixed id, and by CloseCefBrowser with the
        /// full BrowserId. Both pass the DataContext.
        /// </summary>
        public event EventHandler<EnhancedCefBrowserEventArgs> CloseBrowserView;
        #endregion

        #region construction

        /// <summary>
        /// Loading timeout. Each main-frame LoadStart restarts it, and when it ticks after 10
        /// seconds it hides the busy indicator even if the page has not finished.
        /// </summary>
        readonly DispatcherTimer _loadingTimer = new DispatcherTimer();
        public EnhancedCefBrowser()
        {
            // InitializeComponent must run first, because InitBrowser subscribes to the named
            // browser element that it creates.
            this.InitializeComponent();
            this.InitBrowser();
            this.RegisterMessages();

            this._loadingTimer.Interval = TimeSpan.FromSeconds(10);
            this._loadingTimer.Tick += LoadingTimer_Tick;
        }
        /// <summary>
        /// Stops itself on the first tick, so the indicator is cleared once per restart instead of
        /// every 10 seconds.
        /// </summary>
        void LoadingTimer_Tick(object sender, System.EventArgs e)
        {
            this.BusyIndicator.IsBusy = false;
            this.StopLoadingTimer();
        }
        /// <summary>
        /// Undoes InitBrowser and RegisterMessages handler by handler, so that browser events and
        /// broadcast messages stop reaching this control. The inner browser is cleaned up last,
        /// after every handler has been detached.
        /// </summary>
        public void CleanUp()
        {
            this.Browser.OnProcessMessageReceived -= this._cefBrowserService.OnProcessMessageReceived;
            this.Browser.RequestProxyAuth -= this.Browser_RequestProxyAuth;
            this.Browser.LoadError -= this.Browser_LoadError;
            this.Browser.LoadStart -= this.Browser_LoadStart;
            this.Browser.LoadEnd -= this.Browser_LoadEnd;
            this.Browser.BeforePopup -= this.Browser_BeforePopup;
            this.Browser.OnBeforeDownload -= this.Browser_OnBeforeDownload;
            this._loadingTimer.Tick -= LoadingTimer_Tick;

            Messenger.Default.Unregister(this);
            this.Browser.CleanUp();
        }

        private void InitBrowser()
        {
            // Render-process messages go straight to the shared CefBrowserService, not to this
            // control.
            this.Browser.OnProcessMessageReceived += this._cefBrowserService.OnProcessMessageReceived;
            this.Browser.RequestProxyAuth += this.Browser_RequestProxyAuth;
            this.Browser.LoadError += this.Browser_LoadError;
            this.Browser.LoadStart += this.Browser_LoadStart;
            this.Browser.LoadEnd += this.Browser_LoadEnd;
            this.Browser.BeforePopup += this.Browser_BeforePopup;
            this.Browser.OnBeforeDownload += this.Browser_OnBeforeDownload;    //提前预下载
        }

        private void RegisterMessages()
        {
            Messenger.Default.Register<ExecBrowserJsMessage>(this, OnReceivedBoardcastExecJS);
            Messenger.Default.Register<FlashWindowMessage>(this, FlashWindow);
            Messenger.Default.Register<ActiveWindowMessage>(this, ActiveWindow);
            Messenger.Default.Register<ScreenCaptureRequestMessage>(this, ScreenCaptureRequest);
            Messenger.Default.Register<RefreshBrowserMessage>(this, RefreshBrowser);
            Messenger.Default.Register<ResizeBrowserWindowMessage>(this, ResizeBrowserWindow);
            Messenger.Default.Register<CloseWindowMessage>(this, CloseWindow);
            Messenger.Default.Register<CloseCefBrowserMessage>(this, CloseCefBrowser);
        }
        #endregion

        #region ui events
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            this.ReloadByClickRefresh();
        }

        private void ReloadByClickRefresh()
        {
            // Shows the browser view again and hides the error panel that Browser_LoadError may
            // have shown, then reloads while bypassing the cache.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                ((UIElement)this.Browser).Visibility = Visibility.Visible;
                this.LoadErrorBlock.Visibility = Visibility.Collapsed;
                this.Browser.ReloadBrowserIgnoreCache();
            });
        }

        #endregion

        #region browser event handles
        /// <summary>
        /// Answers CEF's proxy credential request with the proxy user name and decrypted password
        /// from the user settings. A failure is logged and reported through HttpService.
        /// </summary>
        private void Browser_RequestProxyAuth(object sender, RequestProxyAuthEventArgs e)
        {
            _logger.LogMethodEnter();
            try
            {
                var proxyInfo = this._userSettingsService.UserSettings.ProxyInfo;
                e.Callback.Continue(proxyInfo.UserName, _secureStringHelper.ToInsecureString(proxyInfo.Password));
            }
            catch (Exception ex)
            {
                _logger.LogMethodException(ex);
                _httpService.PushError(ex, "Browser_RequestProxyAuth", true);
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }
        private void Browser_LoadError(object sender, LoadErrorEventArgs e)
        {
            // Only a main-frame error raised before the first completed load and outside a
            // download gets past this check. Subframe errors are ignored here.
            if (e.Frame.IsMain && !this._isAlreadyLoadEnd && !this._isDownload)
            {
                Action action = () =>
                {
                    // An error with no failed URL, or a browser that has no URL yet, leaves the
                    // view unchanged and reports nothing.
                    if (string.IsNullOrWhiteSpace(e.FailedUrl))
                    {
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(this.Browser.Url))
                    {
                        return;
                    }

                    this.BusyIndicator.IsBusy = false;
                    ((UIElement)this.Browser).Visibility = Visibility.Collapsed;
                    this.LoadErrorBlock.Visibility = Visibility.Visible;

                    // Builds three lines: error code, error text and failed URL. They are wrapped
                    // in an Exception so they go through the same logging and PushError path as
                    // the other handlers.
                    var errMsg = string.Format("ErrorCode: {0}\r\nErrorText: {1}\r\nFailedUrl: {2}",
                        e.ErrorCode,
                        e.ErrorText,
                        e.FailedUrl);

                    var ex = new Exception(errMsg);
                    _logger.LogMethodException(ex);
                    _httpService.PushError(ex, "Browser_LoadError", true);
                };
                DispatcherHelper.CheckBeginInvokeOnUI(action);
            }
        }

        private void Browser_LoadStart(object sender, LoadStartEventArgs e)
        {
            // The flag is checked here and again on the UI thread, because a LoadEnd queued in
            // between can set it before this action runs.
            if (e.Frame.IsMain && !this._isAlreadyLoadEnd)
            {
                Action action = () =>
                {
                    if (!this._isAlreadyLoadEnd)
                    {
                        this.BusyIndicator.IsBusy = true;
                        this.ResetLoadingTimer();
                        this._logger.Log.InfoFormat("Browser_LoadStart: {0}", e.Frame.Url);

                        // Cookies are set when each main-frame load starts, so they track the URL
                        // being loaded.
                        this.SetLocalPortCookie(e.Frame.Url);
                    }
                };
                DispatcherHelper.CheckBeginInvokeOnUI(action);
            }
        }
        private void Browser_LoadEnd(object sender, LoadEndEventArgs e)
        {
            if (e.Frame.IsMain && !this._isAlreadyLoadEnd)
            {
                Action action = () =>
                {
                    this.BusyIndicator.IsBusy = false;
                    this._isAlreadyLoadEnd = true;
                    this._logger.Log.InfoFormat("Browser_LoadEnd: {0}", e.Frame.Url);
                };
                DispatcherHelper.CheckBeginInvokeOnUI(action);
            }

            // The source is fetched on every main-frame load, not only the first.
            // LoadHtmlSourceCompleted still keeps any Title that is already set.
            if (e.Frame.IsMain)
            {
                var visitor = new SourceVisitor(this.LoadHtmlSourceCompleted);
                e.Frame.GetSource(visitor);
            }
            // Runs for every frame's LoadEnd, including subframes, and reapplies the bound zoom
            // level.
            DispatcherHelper.CheckBeginInvokeOnUI(() => SetZoomLevel(this.ZoomLevel));
        }

        private void SetLocalPortCookie(string url)
        {
            CefCookieManager cookieManager = null;

            var action = new ActCefCompletionCallback(() =>
            {
                try
                {
                    // A relative or malformed URL makes the Uri constructor throw. The catch below
                    // logs it, and no cookie is written.
                    var uri = new Uri(url);
                    var domain = Valrivan.ZenlaLia.Utils.Net.GetDomain.GetDomainFromUrl(url);
                    var protocal = uri.Scheme;  //https
                    var domainUrl = string.Format("{0}://.{1}", protocal, domain);

                    // The callback can run before GetGlobal has returned and set cookieManager.
                    var manager = cookieManager ?? CefCookieManager.GetGlobal(null);

                    var localPortCookie = new CefCookie();
                    localPortCookie.Name = "localPort";
                    // The numeric port from the settings is stored as its decimal string.
                    localPortCookie.Value = this._userSettingsService.UserSettings.LocalPort.ToString();
                    manager.SetCookie(domainUrl, localPortCookie, null);

                    // The token goes only to the app's own site, the domain of indexUrl.
                    var indexUrl = MemoryCacheService.Instance.ReadSetting(MemoryCacheService.IndexUrlKey) as string;
                    if (indexUrl != null && domain.Equals(Valrivan.ZenlaLia.Utils.Net.GetDomain.GetDomainFromUrl(indexUrl), StringComparison.OrdinalIgnoreCase))
                    {
                        var localTokenCookie = new CefCookie();
                        localTokenCookie.Name = "localToken";
                        localTokenCookie.Value = this._userSettingsService.UserSettings.LocalToken;
                        // HttpOnly keeps the token cookie out of reach of page scripts. The port
                        // cookie does not set it.
                        localTokenCookie.HttpOnly = true;
                        manager.SetCookie(domainUrl, localTokenCookie, null);
                    }
                }
                catch (Exception ex)
                {
                    this._logger.LogMethodException(ex);
                }
            });

            // The completion callback fires when the store is initialized. That can happen before
            // this assignment completes, which is why the callback falls back to GetGlobal(null).
            cookieManager = CefCookieManager.GetGlobal(action);
        }
        /// <summary>
        /// SourceVisitor calls this with the main frame's HTML. It fills Title from the first title
        /// element only when Title is still empty, so a bound or earlier title wins.
        /// </summary>
        private void LoadHtmlSourceCompleted(string html)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (!string.IsNullOrWhiteSpace(this.Title))
                {
                    return;
                }

                // \s* drops leading whitespace, and the lazy group stops at the first closing tag.
                // For "<title>\n  Home\r\n</title>" the group is "Home\r\n", which the line-break
                // removal below turns into "Home".
                var match = System.Text.RegularExpressions.Regex.Match(html, @"\<title\b[^>]*\>\s*(?<Title>[\s\S]*?)\</title\>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                var title = match.Groups["Title"].Value;
                if (!string.IsNullOrWhiteSpace(title))
                {
                    var newLine = string.Empty;
                    this.Title = title.Replace("\r\n", newLine).Replace("\n", newLine).Replace("\r", newLine);
                }
            });
        }
        /// <summary>
        /// Marks the popup as handled, so CEF does not open its own window. The target opens
        /// instead as a new browser through CefBrowserService, with a new id made from a GUID
        /// without dashes (32 hex characters) and a size of 800 by 600.
        /// </summary>
        private void Browser_BeforePopup(object sender, BeforePopupEventArgs e)
        {
            e.Handled = true;

            var browserId = Guid.NewGuid().ToString().Replace("-", "");
            var targetUrl = e.TargetUrl;
            this._cefBrowserService.OpenBrowser(browserId, "", targetUrl, e.TargetFrameName, 800, 600, false);
        }

        /// <summary>
        /// Sets the download flag first, so that a main-frame error raised later does not show the
        /// error panel. It then restores the normal view right away.
        /// </summary>
        private void Browser_OnBeforeDownload(object sender, OnBeforeDownloadEventArgs e)
        {
            this._isDownload = true;

            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                this.BusyIndicator.IsBusy = false;
                ((UIElement)this.Browser).Visibility = Visibility.Visible;
                this.LoadErrorBlock.Visibility = Visibility.Collapsed;
            });
        }

        #endregion

        #region local events

        /// <summary>
        /// 重设加载超时倒数器
        /// </summary>
        private void ResetLoadingTimer()
        {
            // Stop followed by Start restarts the 10-second countdown from zero instead of keeping
            // the remaining time.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                this._loadingTimer.Stop();
                this._loadingTimer.Start();
            });
        }
        /// <summary>
        /// 关闭加载超时倒数器
        /// </summary>
        private void StopLoadingTimer()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                this._loadingTimer.Stop();
            });
        }

        #endregion

        #region boardcast messages events
        /// <summary>
        /// Acts only for the matching control. With IsHideCurrentBrowser set, it minimizes the host
        /// window before handing the message to the capture service.
        /// </summary>
        private void ScreenCaptureRequest(ScreenCaptureRequestMessage message)
        {
            if (string.IsNullOrWhiteSpace(message.BrowserId))
            {
                return;
            }

            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (this.WindowHost == null)
                {
                    return;
                }

                var currBrowserId = "browser_" + message.BrowserId;
                if (currBrowserId.Equals(this.BrowserId, StringComparison.OrdinalIgnoreCase))
                {
                    if (message.IsHideCurrentBrowser)
                    {
                        this.WindowHost.WindowState = System.Windows.WindowState.Minimized;
                    }
                    this._screenCaputreService.ScreenCaptureRequest(message);
                }
            });
        }

        /// <summary>
        /// Unlike the other handlers, this one trims the id and does the match before dispatching.
        /// It reads BrowserId through the field-backed getter, so the read is valid off the UI
        /// thread. The id "all" runs the script in every control.
        /// </summary>
        private void OnReceivedBoardcastExecJS(ExecBrowserJsMessage message)
        {
            if (string.IsNullOrWhiteSpace(message.BrowserId))
            {
                return;
            }

            var currBrowserId = "browser_" + message.BrowserId.Trim();
            if (currBrowserId.Equals(this.BrowserId, StringComparison.OrdinalIgnoreCase) ||
                "all".Equals(message.BrowserId, StringComparison.OrdinalIgnoreCase))
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    this.Browser.ExecuteJavaScript(message.ExecJsFunc));
            }
        }

        /// <summary>
        /// IgnoreCache picks a reload that bypasses the cache. Otherwise a normal reload is used.
        /// </summary>
        private void RefreshBrowser(RefreshBrowserMessage message)
        {
            if (string.IsNullOrWhiteSpace(message.BrowserId))
            {
                return;
            }

            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                var currBrowserId = "browser_" + message.BrowserId;
                if (currBrowserId.Equals(this.BrowserId, StringComparison.OrdinalIgnoreCase))
                {
                    if (message.IgnoreCache)
                    {
                        this.Browser.ReloadBrowserIgnoreCache();
                    }
                    else
                    {
                        this.Browser.ReloadBrowser();
                    }
                }
            });
        }
        /// <summary>
        /// Restores the window to Normal before resizing. Only positive sizes are applied, so a
        /// width or height of 0 or less leaves that side unchanged.
        /// </summary>
        private void ResizeBrowserWindow(ResizeBrowserWindowMessage message)
        {
            if (string.IsNullOrWhiteSpace(message.BrowserId))
            {
                return;
            }

            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                var currBrowserId = "browser_" + message.BrowserId;
                if (currBrowserId.Equals(this.BrowserId, StringComparison.OrdinalIgnoreCase) &&
                    this.WindowHost != null)
                {
                    this.WindowHost.WindowState = WindowState.Normal;
                    if (message.Width > 0)
                    {
                        this.WindowHost.Width = message.Width;
                    }

                    if (message.Height > 0)
                    {
                        this.WindowHost.Height = message.Height;
                    }
                }
            });
        }

        /// <summary>
        /// The id "all" starts or stops flashing on every control's window. IsFlash chooses between
        /// start and stop.
        /// </summary>
        private void FlashWindow(FlashWindowMessage message)
        {
            if (string.IsNullOrWhiteSpace(message.BrowserId))
            {
                return;
            }

            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (this.WindowHost == null)
                {
                    return;
                }

                var currBrowserId = "browser_" + message.BrowserId;
                if (currBrowserId.Equals(this.BrowserId, StringComparison.OrdinalIgnoreCase) ||
                    "all".Equals(message.BrowserId, StringComparison.OrdinalIgnoreCase))
                {
                    if (message.IsFlash)
                    {
                        FlashWindowHelper.Start(this.WindowHost);
                    }
                    else
                    {
                        FlashWindowHelper.Stop(this.WindowHost);
                    }
                }
            });
        }

        /// <summary>
        /// Raises ActiveBrowserView for the matching control, then makes its window visible,
        /// restores it from minimized and activates it.
        /// </summary>
        private void ActiveWindow(ActiveWindowMessage message)
        {
            if (string.IsNullOrWhiteSpace(message.BrowserId))
            {
                return;
            }

            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                var currBrowserId = "browser_" + message.BrowserId;
                if (currBrowserId.Equals(this.BrowserId, StringComparison.OrdinalIgnoreCase))
                {
                    if (this.ActiveBrowserView != null)
                    {
                        var args = new EnhancedCefBrowserEventArgs(message.BrowserId, this.DataContext);
                        this.ActiveBrowserView(this, args);
                    }

                    if (this.WindowHost != null)
                    {
                        this.WindowHost.Visibility = Visibility.Visible;
                        if (this.WindowHost.WindowState == System.Windows.WindowState.Minimized)
                        {
                            this.WindowHost.WindowState = System.Windows.WindowState.Normal;
                        }
                        this.WindowHost.Activate();

                        // Sets Topmost briefly and clears it again at Background priority, after
                        // pending UI work, so the window comes to the front without staying on
                        // top. A window that is already Topmost is left as it is, so that setting
                        // is not cleared.
                        if (!this.WindowHost.Topmost)
                        {
                            this.WindowHost.Topmost = true;
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                this.WindowHost.Topmost = false;
                            }), System.Windows.Threading.DispatcherPriority.Background);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Raises CloseBrowserView only when the id matches and a handler is attached. Otherwise
        /// the message is ignored.
        /// </summary>
        private void CloseWindow(CloseWindowMessage message)
        {
            if (string.IsNullOrWhiteSpace(message.BrowserId))
            {
                return;
            }

            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                var browserId = "browser_" + message.BrowserId;
                if (browserId.Equals(this.BrowserId, StringComparison.OrdinalIgnoreCase) &&
                    this.CloseBrowserView != null)
                {
                    var args = new EnhancedCefBrowserEventArgs(message.BrowserId, this.DataContext);
                    this.CloseBrowserView(this, args);
                }
            });
        }

        /// <summary>
        /// Matches on CEF's numeric browser identifier instead of the string id. Negative
        /// identifiers are rejected first, so the -1 that GetCefBrowserIdentifier returns for a
        /// missing browser never matches.
        /// </summary>
        private void CloseCefBrowser(CloseCefBrowserMessage message)
        {
            if (message.Identifier < 0)
            {
                return;
            }

            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                var identifier = this.GetCefBrowserIdentifier();
                if (identifier == message.Identifier &&
                    this.CloseBrowserView != null)
                {
                    var args = new EnhancedCefBrowserEventArgs(this.BrowserId, this.DataContext);
                    this.CloseBrowserView(this, args);
                }
            });
        }
        #endregion

        #region for native
        /// <summary>
        /// 刷新当前browser
        /// </summary>
        public void Refresh()
        {
            // Always bypasses the cache. ReloadBrowser is used only when a RefreshBrowserMessage
            // has IgnoreCache unset.
            this.browser.ReloadBrowserIgnoreCache();
        }
        private void SetZoomLevel(double value)
        {
            this.browser.SetZoomLevel(value);
        }
        /// <summary>
        /// Returns -1 when there is no inner browser. CloseCefBrowser relies on that to ignore
        /// negative identifiers.
        /// </summary>
        public int GetCefBrowserIdentifier()
        {
            if (this.browser != null)
            {
                return this.browser.GetCefBrowserIdentifier();
            }

            return -1;
        }

        public void ExecuteJavaScript(string code)
        {
            if (this.browser != null)
            {
                this.browser.ExecuteJavaScript(code);
            }
        }

        /// <summary>
        /// 对应的cef浏览器调试窗口
        /// </summary>
        public void OpenDevTool()
        {
            if (this.browser != null)
            {
                this.browser.OpenDevTool();
            }
        }

        /// <summary>
        /// 当前浏览器对应的url
        /// </summary>
        /// <returns></returns>
        public string GetCurrentUrl()
        {
            // Prefers the URL the inner browser is actually showing, and falls back to the bound
            // Url property when there is no browser.
            if (this.browser != null)
            {
                return this.browser.GetCurrentBrowserUrl();
            }

            return this.Url;
        }
        #endregion
    }
}
