/*
 * Hosts a Chromium browser control in a window that opens a given URL and can be closed from the
 * page through the browser's close event. The window takes its title from the caller or, when that
 * is blank, follows the page title. When status caching is on, window geometry is stored as JSON
 * in local storage under a key built from the browser id. The constructor restores only the
 * position, the Loaded handler restores size, pin and window state, and closing writes everything
 * back before the browser is cleaned up. Zoom follows the shared user settings, and Shift+F12
 * opens the developer tools.
 */
using Valrivan.ZenlaLia.Controls;
using Valrivan.ZenlaLia.DM_Lite.Converters;
using Valrivan.ZenlaLia.DM_Lite.Controls;
using Valrivan.ZenlaLia.DM_Lite.Models;
using Valrivan.ZenlaLia.DM_Lite.Models.EventArgs;
using Valrivan.ZenlaLia.DM_Lite.Models.Settings;
using Valrivan.ZenlaLia.DM_Lite.Providers;
using Valrivan.ZenlaLia.DM_Lite.Services;
using Valrivan.ZenlaLia.DM_Lite.ViewModels;
using Xilium.CefGlue;
using Xilium.CefGlue.WindowsForms;
using Newtonsoft.Json;
using GalaSoft.MvvmLight.Threading;
using System;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Runtime.InteropServices;
using log4net;

namespace Valrivan.ZenlaLia.DM_Lite.Views
{
    /// <summary>
    /// BrowserWindow.xaml 的交互逻辑
    /// </summary>
    public partial class BrowserWindow : EnhancedDMWindow
        
    {
        private readonly LoggerAdapter _logger = new LoggerAdapter(LogManager.GetLogger(typeof(BrowserWindow)));
        /// <summary>
        /// When false, every cache method returns at once, so nothing is read from or written to
        /// local storage for this window.
        /// </summary>
        private readonly bool _cacheWindowStatus;
        private readonly EnhancedCefBrowser _browser;
        private readonly BrowserIdConverter _browserIdConverter = new BrowserIdConverter();

        private readonly LocalStorageService _localStorageService = LocalStorageService.Instance;
        private readonly UserSettingsService _userSettingsService = UserSettingsService.Instance;
        /// <summary>
        /// Exposes the shared user settings; the Loaded handler binds the browser zoom to its
        /// ZoomLevel.
        /// </summary>
        public UserSettings UserSettings
        {
            get { return _userSettingsService.UserSettings; }
        }

        
        public BrowserWindow(string key, string title, string url, bool cacheWindowStatus)
        {
            InitializeComponent();
            _cacheWindowStatus = cacheWindowStatus;
            _browser = new EnhancedCefBrowser();
            _browser.Url = url;
            // The key is passed through the converter and the result becomes the browser id, which
            // also forms the cache key, so windows created with the same key share one stored
            // status.
            _browser.BrowserId = this._browserIdConverter.Convert(key, null, null, null).ToString();
            Browser_Host.Content = this._browser;
            _browser.CloseBrowserView += EnhancedCefBrowser_CloseBrowserView;
            
            this.Loaded += this.BrowserWindow_Loaded;
            this.KeyDown += this.BrowserWindow_KeyDown;

            // A blank title makes the window follow the browser's Title one way, so it changes as
            // pages load; otherwise the given title stays fixed.
            if (string.IsNullOrWhiteSpace(title))
            {
                var binding = new Binding()
                {
                    Source = _browser,
                    Path = new PropertyPath("Title"),
                    Mode = BindingMode.OneWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                };
                this.SetBinding(TitleProperty, binding);
            }
            else
            {
                this.Title = title;
            }
            
            //缓存窗口大小和位置
            LoadWindowPositionFromCache();
        }

        private void BrowserWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers must equal Shift alone, so Ctrl+Shift+F12 does not open the tools.
            if (Keyboard.Modifiers == ModifierKeys.Shift && e.Key == Key.F12 && _browser != null)
            {
                _browser.OpenDevTool();
            }
        }



        private void BrowserWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var zoomLevelBinding = new Binding()
            {
                Source = UserSettings,
                Mode = BindingMode.OneWay,
                Path = new PropertyPath("ZoomLevel"),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            // Bound one way only, so a change to the settings zoom reaches the browser, while
            // zooming in the browser never writes back to the settings.
            _browser.SetBinding(EnhancedCefBrowser.ZoomLevelProperty, zoomLevelBinding);

            // Size, pin and state are restored here, after the constructor has already placed the
            // window.
            LoadWindowStatusFromCache();
        }

        public void NavigateTo(string url)
        {
            _browser.Url = url;
        }

        private void EnhancedCefBrowser_CloseBrowserView(object sender, object e)
        {
            this.Close();
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            _browser.Refresh();
        }

        private void PinButton_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable; only true pins the window, so an unchecked or indeterminate
            // button clears Topmost.
            Topmost = PinButton.IsChecked == true;
        }


        protected override void OnClosed(EventArgs e)
        {
            // Status is saved first, while the window geometry and browser id are still readable,
            // and the browser is cleaned up only after the base close has run.
            SaveWindowStatusToCache();
            base.OnClosed(e);
            _browser.CleanUp();
        }

        private void SaveWindowStatusToCache()
        {
            try
            {
                _logger.LogMethodEnter();
                if(!_cacheWindowStatus)
                {
                    return;
                }
                string tempKey = getWindowStatusCacheKey(_browser.BrowserId);
                WindowStatus windowStatusTemp= new WindowStatus();
                // ActualWidth and ActualHeight record the rendered size rather than any requested
                // size.
                windowStatusTemp.Width=this.ActualWidth;
                windowStatusTemp.Height=this.ActualHeight;
                windowStatusTemp.Top=this.Top;
                windowStatusTemp.Left=this.Left;
                windowStatusTemp.IsPin=this.Topmost;
                // The state is stored as its integer value and cast back when loaded.
                windowStatusTemp.WindowState=(int)this.WindowState;
                string tempValue = JsonConvert.SerializeObject(windowStatusTemp);
                _localStorageService.AddUpdateSetting(tempKey, tempValue);
            }
            catch(Exception ex)
            {
                _logger.LogMethodException(ex);
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }

        /// <summary>
        /// Called from the constructor before the window is shown, it applies only Top and Left so
        /// the window opens at the cached place; a missing or blank entry keeps the default
        /// position, and an unreadable entry is only logged.
        /// </summary>
        private void LoadWindowPositionFromCache()
        {
           
            try
            {
                _logger.LogMethodEnter();
                if (!_cacheWindowStatus)
                {
                    return;
                }
                string tempKey = getWindowStatusCacheKey(_browser.BrowserId);
                string tempValue = _localStorageService.ReadSetting(tempKey);
                if (!string.IsNullOrWhiteSpace(tempValue))
                {
                    WindowStatus windowStatusTemp = JsonConvert.DeserializeObject<WindowStatus>(tempValue);
                    this.Top = windowStatusTemp.Top;
                    this.Left = windowStatusTemp.Left;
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

        private void LoadWindowStatusFromCache()
        {
            try
            {
                _logger.LogMethodEnter();
                if (!_cacheWindowStatus)
                {
                    return;
                }
                string tempKey = getWindowStatusCacheKey(_browser.BrowserId);
                string tempValue = _localStorageService.ReadSetting(tempKey);
                if (!string.IsNullOrWhiteSpace(tempValue))
                {
                    WindowStatus windowStatusTemp = JsonConvert.DeserializeObject<WindowStatus>(tempValue);
                    this.Width = windowStatusTemp.Width;
                    this.Height = windowStatusTemp.Height;
                    this.Top = windowStatusTemp.Top;
                    this.Left = windowStatusTemp.Left;
                    this.Topmost = windowStatusTemp.IsPin;
                    // Width, height and position are applied before the state, so a window
                    // restored maximized or minimized keeps the cached bounds as its normal
                    // bounds; the helper runs the assignment on the UI thread.
                    DispatcherHelper.CheckBeginInvokeOnUI(()=>{this.WindowState = (WindowState)windowStatusTemp.WindowState;});
                    // The toggle is synced to Topmost so the pin button matches the restored pin
                    // state.
                    this.PinButton.IsChecked = this.Topmost;
                    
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

        private string getWindowStatusCacheKey(string browserId)
        {
            // Example: browser id abc gives the key BrowserWindow_abc.
            return string.Format("{0}_{1}", "BrowserWindow", browserId);
        }

    }

}
