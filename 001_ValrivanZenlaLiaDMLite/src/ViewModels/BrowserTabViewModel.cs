/*
 * Keeps a window's list of open tabs (TabSource) and its menus in step with the view and with
 * local storage. The constructor builds the tab and user menus and wires the commands and the
 * OpenTabMessage handler. It then restores the saved tabs and only after that hooks
 * CollectionChanged, so every later edit to TabSource is written back to storage. Each add or
 * remove on TabSource is paired with an AddUITabMessage or RemoveUITabMessage so the view can
 * mirror it, and the selected tab is driven through SelectedTabKey. Tabs can also be sent to
 * separate browser windows through CefBrowserService.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Valrivan.ZenlaLia.Controls;
using Valrivan.ZenlaLia.DM_Lite.Controls;
using Valrivan.ZenlaLia.DM_Lite.Models;
using Valrivan.ZenlaLia.DM_Lite.Models.DTO;

using Valrivan.ZenlaLia.DM_Lite.Models.Messages;
using Valrivan.ZenlaLia.DM_Lite.Providers;
using Valrivan.ZenlaLia.DM_Lite.Services;

using Valrivan.ZenlaLia.Utils.Extensions;
using Valrivan.ZenlaLia.Utils.Net;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using GalaSoft.MvvmLight.Views;
using Newtonsoft.Json;
using Xilium.CefGlue;

namespace Valrivan.ZenlaLia.DM_Lite.ViewModels
{
    public class BrowserTabViewModel:ViewModelBase
    {
        #region fields and properties
        private readonly LoggerAdapter _logger = new LoggerAdapter(log4net.LogManager.GetLogger(typeof(BrowserTabViewModel)));
        /// <summary>
        /// Services come from shared singleton instances, so state they hold is shared with every
        /// other user of those instances.
        /// </summary>
        private readonly CefBrowserService _cefBrowserService = CefBrowserService.Instance;
        private readonly LocalStorageService _localStorageService = LocalStorageService.Instance;
        private readonly HttpService _httpService = HttpService.Instance;
        private readonly UserSettingsService _userSettingsService = UserSettingsService.Instance;
        public ObservableCollection<EnhancedMenuItem> TabMenuItems { get; private set; }
        public ObservableCollection<EnhancedMenuItem> UserInfoMenuItems { get; private set; }
        public ObservableCollection<MenuSetting> TabSource { get; private set; }
        public RelayCommand<MenuSetting> OpenTabCommand { get; private set; }
        public RelayCommand<string> CloseTabCommand { get; private set; }
        public RelayCommand<string> CloseAllButThisTabCommand { get; private set; }
        public RelayCommand<string> CloseRightTabCommand { get; private set; }
        public RelayCommand<string> PopupThisTabCommand { get; private set; }
        public RelayCommand<string> CopyThisTabToWindowCommand { get; private set; }//复制当前标签到新窗口
        public RelayCommand<string> ActiveTabCommand { get; private set; }

        public RelayCommand AddNewTabCommand { get; private set; }
        public UserInfo UserInfo { get; private set; }
        public MenuSetting DefaultMenuSetting { get; private set; }
        public UserSettings UserSettings
        {
            get { return _userSettingsService.UserSettings; }
        }
        private object _selectedTabKey;
        /// <summary>
        /// Holds the key of the tab the view should show; setting it is how every method here
        /// changes the selected tab.
        /// </summary>
        public object SelectedTabKey
        {
            get { return _selectedTabKey; }
            set
            {
                 // Non-string values, including null, are silently ignored, leaving the previous
                 // key and raising no change notification.
                 if(value is string )
                {
                    _selectedTabKey = value;
                     RaisePropertyChanged(() => SelectedTabKey);
                }
            }
        }
       

        private bool _isUserMenuOpen;
        public bool IsUserMenuOpen
        {
            get
            {
                return _isUserMenuOpen;
            }
            set
            {
                _isUserMenuOpen = value;
                RaisePropertyChanged(() => IsUserMenuOpen);
            }
        }
        #endregion
        #region ctor
        /// <summary>
        /// Storage key under which the whole tab list is saved as JSON and read back on startup.
        /// </summary>
        private readonly string _menuSettingKey = "menuSettings";

       
      
        public BrowserTabViewModel(InitConfig initConfig)
        {
            // In design mode nothing below runs, so every collection and command stays null.
            if (!IsInDesignMode)
            {
                TabMenuItems = new ObservableCollection<EnhancedMenuItem>(this.GenerateTabMenuItems(initConfig.MenuSettings));
                // initConfig.UserInfo is dereferenced here, so it must be non-null outside design
                // mode.
                UserInfoMenuItems = new ObservableCollection<EnhancedMenuItem>(this.GenerateUserInfoMenuItems(initConfig.UserInfo.MenuSettings));
                OpenTabCommand = new RelayCommand<MenuSetting>(OpenTab);
                CloseTabCommand = new RelayCommand<string>(CloseTab);
                CloseAllButThisTabCommand = new RelayCommand<string>(CloseAllButThisTab);
                CloseRightTabCommand = new RelayCommand<string>(CloseRightTab);
                PopupThisTabCommand = new RelayCommand<string>(PopupThisTab);
                ActiveTabCommand = new RelayCommand<string>(ActiveTab);
                CopyThisTabToWindowCommand = new RelayCommand<string>(CopyThisTabToWindow);
                AddNewTabCommand = new RelayCommand(AddNewTab);
                Messenger.Default.Register<OpenTabMessage>(this, HandleOpenTab);
                UserInfo = initConfig.UserInfo;
                DefaultMenuSetting = initConfig.DefaultMenuSetting;
                // 将最后使用的tab显示出来
                var lastSelectedTabs = GetLastSelectedTabs(initConfig, _localStorageService);
                TabSource = new ObservableCollection<MenuSetting>(lastSelectedTabs);
                foreach (var tab in TabSource)
                {
                    Messenger.Default.Send(new AddUITabMessage(tab));
                }
                // Attached after the restored tabs are loaded and announced, so restoring does not
                // rewrite storage; from here on, the default-tab removal and insert below also
                // trigger saves.
                TabSource.CollectionChanged += TabSource_CollectionChanged;
                //作为第一个tab打开
                if (initConfig.DefaultMenuSetting != null && !string.IsNullOrWhiteSpace(initConfig.DefaultMenuSetting.Url))
                {
                    // A restored tab sharing the default tab's key is dropped first so the default
                    // is not listed twice, e.g. saved [A, D, B] with default D ends as [D, A, B].
                    // The key is compared before a blank key is filled in, so a blank default key
                    // matches saved tabs whose key is the same blank value.
                    var needRemovedTab =
                        TabSource.Where(x => x.Key == initConfig.DefaultMenuSetting.Key).ToList();
                    foreach (var tab in needRemovedTab)
                    {
                        TabSource.Remove(tab);
                        Messenger.Default.Send(new RemoveUITabMessage(tab));
                    }
                    // A blank key is replaced with a 32-character hex GUID without dashes, so the
                    // default tab can be found by key later.
                    initConfig.DefaultMenuSetting.Key = string.IsNullOrWhiteSpace(initConfig.DefaultMenuSetting.Key) ? Guid.NewGuid().ToString().Replace("-","") : initConfig.DefaultMenuSetting.Key;
                    TabSource.Insert(0,initConfig.DefaultMenuSetting);
                    Messenger.Default.Send(new AddUITabMessage(DefaultMenuSetting));
                    SelectedTabKey = initConfig.DefaultMenuSetting.Key;
                }
            }
            
        }
       
        /// <summary>
        /// The full list is serialized on every change, so closing several tabs at once writes
        /// storage once per removed tab.
        /// </summary>
        private void TabSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SaveLastSelectedTabs(TabSource, _localStorageService);
        }
        #endregion

        #region generate ui
        /// <summary>
        /// Builds only the top-level tab menu; blank keys are filled in place on the passed
        /// settings, so the caller's objects are changed. An item with a Url opens it when clicked;
        /// an item with children gets one SubMenuPanel holding all of them.
        /// </summary>
        private IEnumerable<EnhancedMenuItem> GenerateTabMenuItems(MenuSetting[] menuSettings)
        {
            //当菜单项为空的时候返回空集合
            if (menuSettings == null || menuSettings.Length == 0)
                return new List<EnhancedMenuItem>();
            var menuItems = new List<EnhancedMenuItem>();
            foreach (var menuSetting in menuSettings)
            {
                menuSetting.Key = string.IsNullOrWhiteSpace(menuSetting.Key) ? Guid.NewGuid().ToString().Replace("-", "") : menuSetting.Key;
                //一级菜单
                var first = new EnhancedMenuItem() { Header = menuSetting.Name };
                if (!string.IsNullOrWhiteSpace(menuSetting.Url))
                {
                    first.Cursor = Cursors.Hand;
                    first.Command = new RelayCommand<MenuSetting>(this.OpenTab);
                    first.CommandParameter = menuSetting;
                }
                menuItems.Add(first);
                if (menuSetting.SubMenuSettings != null && menuSetting.SubMenuSettings.Length > 0)
                {
                    var submenuPanel = new SubMenuPanel(menuSetting.SubMenuSettings);
                    submenuPanel.Margin = new System.Windows.Thickness(0, 10, 0, 10);
                    submenuPanel.LinkCommand = new RelayCommand<MenuSetting>(this.OpenTab);
                    first.Items.Add(submenuPanel);
                    // The panel is a single child rather than per-entry menu items, so the submenu
                    // is opened and closed by hover instead of by clicking.
                    first.MouseEnter += MenuItem_MouseEnter;
                    first.MouseLeave += MenuItem_MouseLeave;
                }
            }
            return menuItems;
        }

        private void MenuItem_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var item = sender as MenuItem;
            item.IsSubmenuOpen = false;
        }

        private void MenuItem_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var item = sender as MenuItem;
            item.IsSubmenuOpen = true;
        }

        /// <summary>
        /// Recursive variant that turns every level of SubMenuSettings into nested menu items,
        /// filling blank keys in place just like the tab menu builder.
        /// </summary>
        private IEnumerable<EnhancedMenuItem> GenerateMenuItems(MenuSetting[] menuSettings)
        {
            //当菜单项为空的时候返回空集合
            if (menuSettings == null || menuSettings.Length == 0)
                return new List<EnhancedMenuItem>();
            var menuItems = new List<EnhancedMenuItem>();
            foreach (var menuSetting in menuSettings)
            {
                menuSetting.Key = string.IsNullOrWhiteSpace(menuSetting.Key) ? Guid.NewGuid().ToString().Replace("-", "") : menuSetting.Key;
                //一级菜单
                var first = new EnhancedMenuItem() { Header = menuSetting.Name };
                if (!string.IsNullOrWhiteSpace(menuSetting.Url))
                {
                    first.Cursor = Cursors.Hand;
                    first.Command = new RelayCommand<MenuSetting>(this.OpenTab);
                    first.CommandParameter = menuSetting;
                }
                menuItems.Add(first);
                if (menuSetting.SubMenuSettings != null && menuSetting.SubMenuSettings.Length > 0)
                {
                    var subMenuItems = GenerateMenuItems(menuSetting.SubMenuSettings);
                    foreach (var subMenu in subMenuItems)
                    {
                        first.Items.Add(subMenu);
                    }
                }
            }
            return menuItems;
        }

        /// <summary>
        /// The logout item is appended last in every case, so the user menu has at least that one
        /// entry even when no settings are given.
        /// </summary>
        private IEnumerable<EnhancedMenuItem> GenerateUserInfoMenuItems(MenuSetting[] menuSettings)
        {
            List<EnhancedMenuItem> menuItems;
            //当菜单项为空的时候返回空集合
            if (menuSettings == null || menuSettings.Length == 0)
                menuItems = new List<EnhancedMenuItem>();
            else
            {
                menuItems = GenerateMenuItems(menuSettings).ToList();
            }
            //添加退出按钮
            var logoutItem = new EnhancedMenuItem() { Header = "退出", Command = new RelayCommand(this.Logout), Cursor = Cursors.Hand };
            menuItems.Add(logoutItem);
            return menuItems;
        }
        #endregion

        #region opaction commands and logic
        //菜单栏的打开tab事件
        private void OpenTab(MenuSetting menuSetting)
        {
            // Closing the user menu first keeps a click inside it from leaving the popup open over
            // the tab.
            IsUserMenuOpen = false; //标签页为空页面，点击标签页打开链接中的项目无效果。将左侧的标签页打开状态置为false
            // JSON round trip gives a copy, so the Url change below and any key handling never
            // alter the setting a menu item reuses on each click.
            var cloneMenuSetting = JsonConvert.DeserializeObject<MenuSetting>(JsonConvert.SerializeObject(menuSetting));
            // Every open gets its Url passed through GetUrlWithRandom again, since the copy starts
            // from the menu's Url.
            cloneMenuSetting.Url = cloneMenuSetting.Url.GetUrlWithRandom();
            //打开window
            if (cloneMenuSetting.Action == 1)
            {
                this.OpenWindow(cloneMenuSetting);
                return;
            }
    
            //打开tab
            if(string.IsNullOrWhiteSpace(cloneMenuSetting.Key))
            {
                // Without a key there is nothing to match on, so a new tab is always added, even
                // for a URL that is already open.
                TabSource.Add(cloneMenuSetting);
                Messenger.Default.Send(new AddUITabMessage(cloneMenuSetting));
                return;
            }
            //查看key，key一致，切换；key不一致，新开tab
            var existTab = TabSource.FirstOrDefault(x => x.Key == cloneMenuSetting.Key);
            if (existTab != null)
            {
                // A tab with the same key is only selected; it keeps its existing URL and the
                // freshly built copy is discarded.
                SelectedTabKey = cloneMenuSetting.Key;
            }
            else
            {
                // A newly added tab is not selected here; only the add message is sent.
                TabSource.Add(cloneMenuSetting);
                Messenger.Default.Send(new AddUITabMessage(cloneMenuSetting));
            }
        }

        //打开窗口
        private void OpenWindow(MenuSetting menuSetting)
        {
            // Missing sizes fall back to 800 by 600.
            var width = menuSetting.Width ?? 800;
            var height = menuSetting.Height ?? 600;
            // The setting's key is passed both as the first and the fourth argument of
            // OpenBrowser.
            _cefBrowserService.OpenBrowser(menuSetting.Key, menuSetting.Title, menuSetting.Url,menuSetting.Key, width, height);
        }
        //关闭页面
        private void CloseTab(string key)
        {
            // An unknown key is a no-op.
            var existTab = TabSource.FirstOrDefault(x => x.Key == key);
            if (existTab == null)
                return;
            TabSource.Remove(existTab);
            Messenger.Default.Send(new RemoveUITabMessage(existTab));
        }

        private void ActiveTab(string key)
        {
            //选中该tab
            if (TabSource.Any(x => x.Key == key))
            {
                this.SelectedTabKey = key;
            }
        }
        //关闭除当前标签外的所有标签
        private void CloseAllButThisTab(string key)
        {
            // A blank key closes nothing, since every tab would otherwise differ from it.
            if (string.IsNullOrWhiteSpace(key))
                return;
            // Copied with ToList because removing from TabSource while enumerating it would throw.
            // A key matching no tab closes all tabs, e.g. [A, B, C] with key X leaves [].
            var exitTab = TabSource.Where(x => x.Key != key).ToList();
            foreach (var tab in exitTab)
            {
                TabSource.Remove(tab);
                Messenger.Default.Send(new RemoveUITabMessage(tab));
            }
        }
        //关闭右边所有标签
        private void CloseRightTab(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
                return;
            var exitTab = TabSource.FirstOrDefault(x => x.Key == key);
            if (exitTab != null)
            {
                var index = TabSource.IndexOf(exitTab);
                // Closes by position after the first tab with this key, e.g. [A, B, C, D] with key
                // B gives index 1 and removes C and D.
                var allNeedClosedTab = TabSource.Select((v, i) => new {v, i}).Where(x => x.i > index).Select(x => x.v).ToList();
                foreach (var tab in allNeedClosedTab)
                {
                    TabSource.Remove(tab);
                    Messenger.Default.Send(new RemoveUITabMessage(tab));
                }
            }
        }
        /// <summary>
        /// 窗口化当前标签
        /// </summary>
        /// <param name="key"></param>
        private void PopupThisTab(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
                return;
            var exitTab = TabSource.FirstOrDefault(x => x.Key == key);
            if (exitTab != null)
            {
                // Appending a fresh GUID makes each popup's window key distinct, even when the
                // same tab is popped out more than once.
                var windowKey = exitTab.Key+Guid.NewGuid().ToString().Replace("-", "");
                // Uses a fixed 800 by 600 size, unlike OpenWindow, which reads Width and Height
                // from the setting.
                _cefBrowserService.OpenBrowser(windowKey,exitTab.Name,exitTab.Url,windowKey,800,600);
                // The tab is removed only after the window is opened, so the page moves out of the
                // tab strip.
                TabSource.Remove(exitTab);
                Messenger.Default.Send(new RemoveUITabMessage(exitTab));
            }
        }
        /// <summary>
        /// 复制当前标签到新窗口 
        /// </summary>
        /// <param name="key"></param>
        private void CopyThisTabToWindow(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
                return;
            var exitTab = TabSource.FirstOrDefault(x => x.Key == key);
            if (exitTab != null)
            {
                // Same window opening as PopupThisTab, but the tab stays open.
                var windowKey = exitTab.Key + Guid.NewGuid().ToString().Replace("-", "");
                _cefBrowserService.OpenBrowser(windowKey, exitTab.Name, exitTab.Url, windowKey, 800, 600);
            }
        }

        /// <summary>
        /// 处理打开tab的消息，
        /// </summary>
        /// <param name="message"></param>
        private void HandleOpenTab(OpenTabMessage message)
        {
            // The message can arrive on any thread; TabSource changes must run on the UI thread
            // because the view observes the collection.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                                      {
                                                          var ms = new MenuSetting()
                                                                  {
                                                                          Name = message.Title, 
                                                                          Key = message.BrowserId,
                                                                          Title = message.Title,
                                                                          Url = message.Url
                                                                  };
                                                          this.OpenTab(ms);
                                                      });
        }
        //退出登录
        private void Logout()
        {
            // Only closes the menu and broadcasts LogoutMessage; whatever logs out is a recipient
            // of that message.
            IsUserMenuOpen = false;//标签页为空页面，点击标签页打开链接中的项目无效果。将左侧的标签页打开状态置为false
            var message = new LogoutMessage();
            Messenger.Default.Send(message);
        }

        //新增tab
        private void AddNewTab()
        {
            if (DefaultMenuSetting != null)
            {
                // Does nothing when no default setting was configured.
                var cloneMenuSetting = DefaultMenuSetting.ShallowCopy();
                // The "browser_" prefix plus a new GUID gives a key no open tab has, so OpenTab
                // always adds a new tab rather than switching to one.
                cloneMenuSetting.Key = "browser_" + Guid.NewGuid().ToString().Replace("-", "");
                this.OpenTab(cloneMenuSetting);
            }
        }

        #endregion
        #region cleanup
        public override void Cleanup()
        {
            base.Cleanup();
            // Drops this instance's messenger registrations so it stops receiving OpenTabMessage
            // after cleanup.
            Messenger.Default.Unregister(this);
        }
        #endregion

        #region helpers
        /// <summary>
        /// Any failure while reading or parsing is logged, reported through PushError and turned
        /// into an empty list, so startup proceeds with no restored tabs.
        /// </summary>
        private IEnumerable<MenuSetting> GetLastSelectedTabs(InitConfig initConfig,LocalStorageService localStorageService)
        {
            try
            {
                _logger.LogMethodEnter();
                var json = localStorageService.ReadSetting(_menuSettingKey);
                if (string.IsNullOrWhiteSpace(json))
                    return new List<MenuSetting>();
                // JSON of "null" yields a null list, and the foreach then throws; that exception
                // is caught below and an empty list is returned.
                var menus = JsonConvert.DeserializeObject<List<MenuSetting>>(json);
                foreach (var menuSetting in menus)
                {
                    // Restored Urls go through GetUrlWithRandom again before being shown, as they
                    // do in OpenTab.
                    menuSetting.Url = menuSetting.Url.GetUrlWithRandom();
                }
                return menus;
            }
            catch (Exception ex)
            {
                _logger.LogMethodException(ex);
                _httpService.PushError(ex, "GetLastSelectedTab", true);
                return new List<MenuSetting>();//返回空数组
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }

        private void SaveLastSelectedTabs(IEnumerable<MenuSetting> menuSettings,LocalStorageService localStorageService)
        {
            try
            {
                _logger.LogMethodEnter();
                // Serializes the current contents of the whole collection, overwriting whatever
                // was saved before.
                var json = JsonConvert.SerializeObject(menuSettings);
                localStorageService.AddUpdateSetting(_menuSettingKey, json);
            }
            catch (Exception ex)
            {
                _logger.LogMethodException(ex);
                _httpService.PushError(ex, "SaveLastSelectedTabs", true);
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }
        //获取包括自身自子菜单
        private IEnumerable<MenuSetting> GetChildrenAndSelf(IEnumerable<MenuSetting> rootMenuSettings)
        {
            var menus = new List<MenuSetting>();
            foreach (var menuSetting in rootMenuSettings)
            {
                // Null entries are skipped at every level rather than added.
                if (menuSetting != null)
                {
                    menus.Add(menuSetting);
                    if (menuSetting.SubMenuSettings != null && menuSetting.SubMenuSettings.Length > 0)
                    {
                        var children = GetChildrenAndSelf(menuSetting.SubMenuSettings);
                        menus.AddRange(children);
                    }
                }
            }
            return menus;
        }
        #endregion
    }
}
