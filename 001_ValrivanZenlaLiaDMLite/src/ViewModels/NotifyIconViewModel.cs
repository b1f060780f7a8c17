/*
 * Drives the system tray icon. Other parts of the app post AddTrayMessageMessage and
 * RemoveTrayMessageMessage through the MVVM Light messenger, and this model keeps a list of
 * pending message groups keyed by BrowserGroupId. Messages of the same group are merged, and the
 * oldest groups are trimmed once the count passes a configured maximum. Each change to that list,
 * to IsTrayPopupOpen or to the flash-disable setting goes through CheckIfNeedBlinkTray, which
 * starts or cancels a BackgroundWorker that toggles DirectIcon between null and the default icon.
 * Clicking a pending group removes it and sends generated script back to its browser. Initialize
 * must run after binding to load the default icon.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Valrivan.ZenlaLia.DM_Lite.Models;
using Valrivan.ZenlaLia.DM_Lite.Models.Messages;
using Valrivan.ZenlaLia.DM_Lite.Providers;
using Valrivan.ZenlaLia.DM_Lite.Services;
using Valrivan.ZenlaLia.Utils.Wpf.TaskbarNotification;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Valrivan.ZenlaLia.Utils.Helpers;
using System.Collections.Specialized;
using System.Threading;

namespace Valrivan.ZenlaLia.DM_Lite.ViewModels
{
    /// <summary>
    /// 任务栏模型
    /// </summary>
    public class NotifyIconViewModel : ViewModelBase
    {
        /// <summary>
        /// 日志
        /// </summary>
        private readonly LoggerAdapter _logger = new LoggerAdapter(LogManager.GetLogger(typeof(NotifyIconViewModel)));

        /// <summary>
        /// http服务
        /// </summary>
        private readonly HttpService _httpService = HttpService.Instance;

        /// <summary>
        /// 等待消息组
        /// </summary>
        private readonly ObservableCollection<TrayMessageWrapper> _pendingTrayMessageGroups = new ObservableCollection<TrayMessageWrapper>();

        /// <summary>
        /// 任务栏图标
        /// </summary>
        private Icon _defaultSystemTrayIcon;

        /// <summary>
        /// js方法生成服务
        /// </summary>
        private readonly JsFuncGeneratorService _jsFuncGeneratorService = JsFuncGeneratorService.Instance;

        /// <summary>
        /// 任务栏消息闪烁线程
        /// </summary>
        private readonly BackgroundWorker _systemTrayWorker;

        /// <summary>
        /// 用户设置业务服务
        /// </summary>
        private readonly UserSettingsService _userSettingsService = UserSettingsService.Instance;

        /// <summary>
        /// 任务栏最大消息数量
        /// </summary>
        private readonly int _trayMaxMessageCount;

        /// <summary>
        /// 图标
        /// </summary>
        public Icon DirectIcon
        {
            get
            {
                return this._directIcon;
            }
            set
            {
                // Compares by reference, so assigning the same Icon instance raises nothing. The
                // blink loop calls this setter from its worker thread, so PropertyChanged is
                // raised on that thread as well.
                if (this._directIcon != value)
                {
                    this._directIcon = value;
                    this.RaisePropertyChanged(() => this.DirectIcon);
                }
            }
        }
        private Icon _directIcon;

        /// <summary>
        /// 用户设置
        /// </summary>
        public UserSettings UserSettings
        {
            get
            {
                // Returns the service's shared settings object itself, not a copy, so bindings
                // through this property read and edit the same settings that other view models
                // use.
                return this._userSettingsService.UserSettings;
            }
        }

        /// <summary>
        /// 是否展开消息弹窗
        /// </summary>
        public Boolean IsTrayPopupOpen
        {
            get
            {
                return this._isTrayPopupOpen;
            }
            set
            {
                // A real change raises PropertyChanged, which this model also handles in
                // NotifyIconViewModel_PropertyChanged to close the settings panel and recheck
                // blinking.
                if (this._isTrayPopupOpen != value)
                {
                    this._isTrayPopupOpen = value;
                    this.RaisePropertyChanged(() => this.IsTrayPopupOpen);
                }
            }
        }
        private Boolean _isTrayPopupOpen;

        /// <summary>
        /// 是否有等待消息
        /// </summary>
        public Boolean HasPendingMessage
        {
            get
            {
                // Computed from the group count on each read; this model raises no PropertyChanged
                // for it.
                return this._pendingTrayMessageGroups.Count != 0;
            }
        }

        /// <summary>
        /// 任务栏等待消息
        /// </summary>
        public IEnumerable<TrayMessageWrapper> PendingTrayMessageGroups
        {
            get
            {
                // Exposes the live collection, so views bound to it see each add and remove, while
                // the declared type offers no way to edit it.
                return this._pendingTrayMessageGroups;
            }
        }

        /// <summary>
        /// 是否打开用户设置
        /// </summary>
        public Boolean IsTraySettingOpen
        {
            get
            {
                return this._isTraySettingOpen;
            }
            set
            {
                if (this._isTraySettingOpen != value)
                {
                    this._isTraySettingOpen = value;
                    this.RaisePropertyChanged(() => this.IsTraySettingOpen);
                }
            }
        }
        private Boolean _isTraySettingOpen;

        /// <summary>
        /// 双击任务栏命令
        /// </summary>
        public ICommand DoubleClickSystemTrayCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 关闭应用命令
        /// </summary>
        public ICommand CloseAppCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 清理所有等待消息
        /// </summary>
        public ICommand IgnoreAllPendingMessagesCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 清理指定消息
        /// </summary>
        public ICommand IgnoreCurrentPendingMessageCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 点击用户等待消息命令
        /// </summary>
        public ICommand ClickUserPendingMessageCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 关闭请求弹窗命令
        /// </summary>
        public ICommand CloseTrayPopCommand
        {
            get;
            private set;
        }

        public NotifyIconViewModel()
        {
            // A missing or non-numeric trayMaxMessageCount setting falls back to 20. Any integer
            // that parses is kept as is; for example, "0" makes every add trim the list: with 1
            // group, 1 > 0, so Take(1) removes the group just added.
            if (!Int32.TryParse(ConfigurationManager.AppSettings["trayMaxMessageCount"], out this._trayMaxMessageCount))
            {
                this._trayMaxMessageCount = 20;
            }
            this._logger.Log.InfoFormat("trayMaxMessageCount: {0}", this._trayMaxMessageCount);

            this.DoubleClickSystemTrayCommand = new RelayCommand(this.DoubleClickSystemTray);
            this.CloseAppCommand = new RelayCommand(this.CloseApp);
            this.IgnoreAllPendingMessagesCommand = new RelayCommand(this.IgnoreAllPendingMessages);
            this.CloseTrayPopCommand = new RelayCommand(this.CloseTrayPop);
            // The typed commands receive the clicked group as their parameter, and their handlers
            // read its BrowserGroupId right away, so the view has to pass the group.
            this.ClickUserPendingMessageCommand = new RelayCommand<TrayMessageWrapper>(this.ClickUserPendingMessage);
            this.IgnoreCurrentPendingMessageCommand = new RelayCommand<TrayMessageWrapper>(this.IgnoreCurrentPendingMessage);

            this._systemTrayWorker = new BackgroundWorker();
            // Cancellation support is what CancelAsync in CheckIfNeedBlinkTray relies on to stop
            // the blink loop.
            this._systemTrayWorker.WorkerSupportsCancellation = true;
            this._systemTrayWorker.WorkerReportsProgress = true;

            this._systemTrayWorker.DoWork += this.SystemTrayWorker_DoWork;
            this._systemTrayWorker.RunWorkerCompleted += this.SystemTrayWorker_RunWorkerCompleted;

            // The blink decision is fed from three places: this model's own property changes, the
            // shared settings' changes and the pending collection's changes.
            this.PropertyChanged += this.NotifyIconViewModel_PropertyChanged;
            // Subscribes to the long-lived shared settings object; Cleanup detaches this handler
            // again.
            this.UserSettings.PropertyChanged += this.UserSettings_PropertyChanged;
            this._pendingTrayMessageGroups.CollectionChanged += this.PendingTrayMessages_CollectionChanged;

            // The messenger calls these handlers on the sending thread, which is why the list
            // edits they lead to are marshalled to the UI thread.
            Messenger.Default.Register<AddTrayMessageMessage>(this, this.AddTrayMessage); //注册任务栏消息通知消息
            Messenger.Default.Register<RemoveTrayMessageMessage>(this, this.RemoveTrayMessage); //注册任务栏消息通知消息
        }

        /// <summary>
        /// DataContext 数据绑定后调用
        /// </summary>
        public void Initialize()
        {
            // Exceptions are logged and reported through PushError rather than propagated, a
            // pattern the handlers below repeat, and LogMethodExit runs in either case.
            try
            {
                this._logger.LogMethodEnter();

                //初始化任务栏图标
                this._defaultSystemTrayIcon = this.GetIconFromImageUri(new Uri("pack://application:,,,/DM-Lite;component/Assets/Images/GeneralAppIcon.ico"));
                // The same instance is kept in _defaultSystemTrayIcon so the blink loop and its
                // completion handler can restore it. If loading throws, both stay null and
                // blinking has no visible icon to show.
                this.DirectIcon = this._defaultSystemTrayIcon;
            }
            catch (Exception ex)
            {
                this._logger.LogMethodException(ex);
                this._httpService.PushError(ex, "NotifyIconViewModel.Initialize", true);
            }
            finally
            {
                this._logger.LogMethodExit();
            }
        }

        /// <summary>
        /// 双击任务栏打开窗口
        /// </summary>
        private void DoubleClickSystemTray()
        {
            try
            {
                this._logger.LogMethodEnter();

                // Asks whichever recipient handles ActiveWindowMessage to activate the window
                // named "main"; this model does not touch any window itself.
                Messenger.Default.Send<ActiveWindowMessage>(new ActiveWindowMessage("main"));
            }
            catch (Exception ex)
            {
                this._logger.LogMethodException(ex);
                this._httpService.PushError(ex, "NotifyIconViewModel.DoubleClickSystemTray", true);
            }
            finally
            {
                this._logger.LogMethodExit();
            }
        }

        /// <summary>
        /// 关闭应用
        /// </summary>
        private void CloseApp()
        {
            try
            {
                this._logger.LogMethodEnter();

                // Shuts the WPF application down directly from the tray command.
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                this._logger.LogMethodException(ex);
                this._httpService.PushError(ex, "NotifyIconViewModel.CloseApp", true);
            }
            finally
            {
                this._logger.LogMethodExit();
            }
        }

        /// <summary>
        /// 根据图片路径获取图标
        /// </summary>
        /// <param name="imageUri"></param>
        /// <returns></returns>
        private Icon GetIconFromImageUri(Uri imageUri)
        {
            // Brackets UriSource with BeginInit and EndInit so the image loads from the pack URI.
            // Util.ToIcon then turns the result into the System.Drawing.Icon that DirectIcon
            // holds.
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.UriSource = imageUri;
            bitmapImage.EndInit();

            return Util.ToIcon(bitmapImage);
        }

        /// <summary>
        /// 执行任务栏消息闪烁任务
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SystemTrayWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a background thread and loops until CancelAsync sets CancellationPending.
            // Each pass hides the icon for 300 ms and shows it for 300 ms, so one blink takes
            // about 600 ms, and a cancel can take up to that long to be noticed.
            BackgroundWorker worker = sender as BackgroundWorker;

            while (!worker.CancellationPending)
            {
                // A null icon hides the tray image for the first half of each blink.
                this.DirectIcon = null;
                Thread.Sleep(300);
                this.DirectIcon = this._defaultSystemTrayIcon;
                Thread.Sleep(300);
            }

            // Marks the run as cancelled for RunWorkerCompleted; the loop has no other way to end.
            e.Cancel = true;
        }

        /// <summary>
        /// 任务栏消息闪烁任务完成事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SystemTrayWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Always restores the default icon, so the tray icon never stays hidden after blinking
            // stops; blinking starts again if the popup closed while the cancel was finishing.
            this.DirectIcon = this._defaultSystemTrayIcon;
            // IsBusy is already false when this handler runs, so the recheck can start a fresh run
            // if blinking is still wanted.
            this.CheckIfNeedBlinkTray();
        }

        /// <summary>
        /// 添加任务栏消息
        /// </summary>
        /// <param name="message"></param>
        private void AddTrayMessage(AddTrayMessageMessage message)
        {
            try
            {
                this._logger.LogMethodEnter();

                // Delegates to AddPendingMessage, which queues the real work for the UI thread, so
                // this catch only sees failures before that hand-off.
                this.AddPendingMessage(message);
            }
            catch (Exception ex)
            {
                this._logger.LogMethodException(ex);
                this._httpService.PushError(ex, "NotifyIconViewModel.AddTrayMessage", true);
            }
            finally
            {
                this._logger.LogMethodExit();
            }
        }

        /// <summary>
        /// 移除任务栏消息
        /// </summary>
        /// <param name="message"></param>
        private void RemoveTrayMessage(RemoveTrayMessageMessage message)
        {
            try
            {
                this._logger.LogMethodEnter();

                // Like AddTrayMessage, this only hands off to a UI-thread edit, so errors inside
                // the removal are caught there.
                this.RemovePendingMessageGroup(message.BrowserGroupId);
            }
            catch (Exception ex)
            {
                this._logger.LogMethodException(ex);
                this._httpService.PushError(ex, "NotifyIconViewModel.RemoveTrayMessage", true);
            }
            finally
            {
                this._logger.LogMethodExit();
            }
        }

        /// <summary>
        /// 监听任务栏消息列表变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PendingTrayMessages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every add, remove or clear lands here on the UI thread. When the list empties,
            // CheckClosePopup sets IsTrayPopupOpen to false, and that property's handler already
            // rechecks blinking, so the check below then finds the same state.
            this.CheckClosePopup();
            this.CheckIfNeedBlinkTray();
        }

        /// <summary>
        /// 如果没有消息收起用户消息列表
        /// </summary>
        private void CheckClosePopup()
        {
            // Closes the popup once no groups remain; a non-empty list never opens it here.
            if (this._pendingTrayMessageGroups.Count == 0)
            {
                this.IsTrayPopupOpen = false;
            }
        }

        /// <summary>
        /// 检测是否灭图标闪烁
        /// </summary>
        private void CheckIfNeedBlinkTray()
        {
            // Popup open or flashing disabled means stop; otherwise pending groups mean start if
            // idle; otherwise stop. For example, with the popup closed, flashing enabled and 2
            // groups, the worker starts, and opening the popup then cancels it and restores the
            // default icon.
            if (this.IsTrayPopupOpen == true || this.UserSettings.TrayIfDisableFlash == true)
            {
                if (this._systemTrayWorker.IsBusy)
                {
                    // CancelAsync only requests the stop; the loop ends on its next check.
                    this._systemTrayWorker.CancelAsync();
                }
            }
            else if (this._pendingTrayMessageGroups.Count > 0)
            {
                // RunWorkerAsync on a busy worker throws InvalidOperationException, hence the
                // IsBusy guard.
                if (!this._systemTrayWorker.IsBusy)
                {
                    this._systemTrayWorker.RunWorkerAsync();
                }
            }
            else
            {
                // No groups are pending, so any running blink is stopped.
                if (this._systemTrayWorker.IsBusy)
                {
                    this._systemTrayWorker.CancelAsync();
                }
            }
        }

        /// <summary>
        /// 清理所有消息
        /// </summary>
        private void IgnoreAllPendingMessages()
        {
            this._logger.Log.InfoFormat("IgnoreAllPendingMessages");

            // Clear raises a single Reset change, so the popup and blink checks run once for the
            // whole clear.
            this.ClearPendingMessages();
        }

        /// <summary>
        /// 清理指定消息
        /// </summary>
        /// <param name="message"></param>
        private void IgnoreCurrentPendingMessage(TrayMessageWrapper message)
        {
            // Removes every group with the clicked group's BrowserGroupId in one step, not the
            // individual messages inside it.
            this._logger.Log.InfoFormat("IgnoreCurrentPeendingMessage, id: {0}", message.BrowserGroupId);

            this.RemovePendingMessageGroup(message.BrowserGroupId);
        }

        /// <summary>
        /// 关闭请求面板
        /// </summary>
        private void CloseTrayPop()
        {
            this._logger.Log.Info("CloseTrayPop");

            // Only closes the popup; the pending groups stay, so the property-change handler
            // restarts blinking if any remain and flashing is enabled.
            this.IsTrayPopupOpen = false;
        }

        /// <summary>
        /// 点击用户消息
        /// </summary>
        /// <param name="message"></param>
        private void ClickUserPendingMessage(TrayMessageWrapper message)
        {
            this._logger.Log.InfoFormat("ClickUserPendingMessage, id: {0}", message.BrowserGroupId);

            // The wrapper passed in still holds BrowserId, GroupId and Messages after its group
            // leaves the list, so building the script afterwards can still use them.
            this.RemovePendingMessageGroup(message.BrowserGroupId);

            String js = this._jsFuncGeneratorService.FlashTrayResponse(message.BrowserId, message.GroupId, message.Messages);

            // Routes the generated script through the messenger, addressed by BrowserId, to
            // whichever recipient handles ExecBrowserJsMessage.
            ExecBrowserJsMessage execMessage = new ExecBrowserJsMessage(message.BrowserId, js);
            Messenger.Default.Send(execMessage);
        }

        /// <summary>
        /// 监听模型数据属性变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NotifyIconViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // DirectIcon changes from the blink loop also arrive here, every 300 ms and on the
            // worker thread; only IsTrayPopupOpen changes are acted on.
            if (e.PropertyName == ObjectHelper.GetPropertyName<Boolean>(() => this.IsTrayPopupOpen))
            {
                if (!this.IsTrayPopupOpen)
                {
                    // Closing the popup closes the settings panel along with it.
                    this.CloseTraySetting();
                }
                // Opening the popup stops blinking while the messages are shown; closing it
                // restarts blinking if groups remain.
                this.CheckIfNeedBlinkTray();
            }
        }

        /// <summary>
        /// 监听用户设置数据修改
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the two tray flags are handled; changes to any other setting are ignored.
            if (e.PropertyName == ObjectHelper.GetPropertyName<Boolean>(() => this.UserSettings.TrayIfDisableFlash))
            {
                this.TrayMenuItemIfDisableFlash(this.UserSettings.TrayIfDisableFlash);
            }
            else if (e.PropertyName == ObjectHelper.GetPropertyName<Boolean>(() => this.UserSettings.TrayIfHideContent))
            {
                this.TrayMenuItemIfHideContent(this.UserSettings.TrayIfHideContent);
            }
        }

        /// <summary>
        /// 添加等待消息
        /// </summary>
        /// <param name="message"></param>
        private void AddPendingMessage(AddTrayMessageMessage message)
        {
            // CheckBeginInvokeOnUI runs the lambda at once when already on the UI thread and
            // otherwise queues it without waiting, which requires DispatcherHelper to have been
            // initialized on the UI thread. The bound collection is edited only inside such
            // lambdas.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                try
                {
                    this._logger.LogMethodEnter();

                    this._logger.Log.InfoFormat("BrowserId:{0}; Text:{1}, GroupId: {2}, GroupName: {3}, Data: {4}", message.BrowserId, message.Text, message.GroupId, message.GroupName, message.Data);

                    // Messages without a browser id are dropped before grouping, so no group is
                    // created for them.
                    if (String.IsNullOrWhiteSpace(message.BrowserId))
                    {
                        this._logger.Log.WarnFormat("don't flash tray bse browserId is empty.");
                        return;
                    }

                    // Groups match on BrowserGroupId. A matching group takes the message and keeps
                    // its place in the list, so merging does not make a group count as newer when
                    // trimming.
                    TrayMessageWrapper merageGroup = this._pendingTrayMessageGroups.FirstOrDefault(x => x.BrowserGroupId == message.BrowserGroupId);
                    if (merageGroup != null)
                    {
                        //合并到现有组
                        this._logger.Log.InfoFormat("Add to existed group。BrowserGroupId: {0}, groupName: {1}", message.BrowserGroupId, message.GroupName);
                        merageGroup.AddTrayMessage(message);
                    }
                    else
                    {
                        //新建组
                        this._logger.Log.InfoFormat("create new group。BrowserGroupId: {0}, groupName: {1}", message.BrowserGroupId, message.GroupName);
                        // New groups are appended at the end, so list order is creation order and
                        // the front holds the oldest.
                        TrayMessageWrapper newGroup = new TrayMessageWrapper(message.BrowserId, message.GroupId);
                        newGroup.AddTrayMessage(message);
                        this._pendingTrayMessageGroups.Add(newGroup);
                    }

                    //最多等待消息数量控制
                    if (this._pendingTrayMessageGroups.Count > this._trayMaxMessageCount)
                    {
                        // The oldest groups, at the front, go. ToList makes a copy first, because
                        // removing items from the collection while enumerating it would throw.
                        List<TrayMessageWrapper> deleteMessages = this._pendingTrayMessageGroups.Take(this._pendingTrayMessageGroups.Count - this._trayMaxMessageCount).ToList();
                        // With a maximum of 20 and 21 groups, Take(1) selects only the first
                        // group; each Remove raises its own change and its own popup and blink
                        // check.
                        foreach (TrayMessageWrapper deleteMessage in deleteMessages)
                        {
                            this._pendingTrayMessageGroups.Remove(deleteMessage);
                        }
                    }
                }
                catch (Exception ex)
                {
                    this._logger.LogMethodException(ex);
                    this._httpService.PushError(ex, "NotifyIconViewModel.FlashTray", true);
                }
                finally
                {
                    this._logger.LogMethodExit();
                }
            });
        }

        /// <summary>
        /// 移除等待消息
        /// </summary>
        /// <param name="browserGroupId"></param>
        private void RemovePendingMessageGroup(String browserGroupId)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                try
                {
                    this._logger.LogMethodEnter();

                    this._logger.Log.InfoFormat("BrowserGroupId: {0}", browserGroupId);

                    // Collects the matches first and then removes each one. An unknown id matches
                    // nothing, and the list stays unchanged with no change raised.
                    List<TrayMessageWrapper> willRemoveMessages = this._pendingTrayMessageGroups.Where(x => x.BrowserGroupId == browserGroupId).ToList();

                    foreach (TrayMessageWrapper willRemoveMessage in willRemoveMessages)
                    {
                        this._pendingTrayMessageGroups.Remove(willRemoveMessage);
                    }
                }
                catch (Exception ex)
                {
                    this._logger.LogMethodException(ex);
                    this._httpService.PushError(ex, "NotifyIconViewModel.RemovePendingMessage", true);
                }
                finally
                {
                    this._logger.LogMethodExit();
                }
            });
        }

        /// <summary>
        /// 清理所有等待消息
        /// </summary>
        private void ClearPendingMessages()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                this._logger.LogMethodEnter();

                // Runs without the try/catch used by the other list edits, so an exception here
                // propagates on the UI thread.
                this._pendingTrayMessageGroups.Clear();

                this._logger.LogMethodExit();
            });
        }

        /// <summary>
        /// 菜单设置是否闪烁
        /// </summary>
        private void TrayMenuItemIfDisableFlash(Boolean isChecked)
        {
            try
            {
                this._logger.LogMethodEnter();

                this._logger.Log.InfoFormat("isChecked: {0}", isChecked);

                // Re-evaluates blinking with the new flag: setting it cancels a running blink, and
                // clearing it restarts blinking if groups are pending and the popup is closed.
                this.CheckIfNeedBlinkTray();
            }
            catch (Exception ex)
            {
                this._logger.LogMethodException(ex);
                this._httpService.PushError(ex, "TrayMenuItemIfFlash", true);
            }
            finally
            {
                this._logger.LogMethodExit();
            }
        }

        /// <summary>
        /// 菜单设置是否显示内容
        /// </summary>
        private void TrayMenuItemIfHideContent(Boolean isChecked)
        {
            try
            {
                this._logger.LogMethodEnter();

                // Only logs the new value; the hide-content setting has no other effect inside
                // this model.
                this._logger.Log.InfoFormat("isChecked: {0}", isChecked);
            }
            catch (Exception ex)
            {
                this._logger.LogMethodException(ex);
                this._httpService.PushError(ex, "TrayMenuItemIfShowContent", true);
            }
            finally
            {
                this._logger.LogMethodExit();
            }
        }

        /// <summary>
        /// 关闭设置
        /// </summary>
        public void CloseTraySetting()
        {
            // Public so the view can close the settings panel directly; the popup-closing handler
            // calls it too.
            this.IsTraySettingOpen = false;
        }

        public override void Cleanup()
        {
            base.Cleanup();

            // Only these handlers are detached; the collection handler and the messenger
            // registrations stay in place here. The blink loop is cancelled and not restarted.
            if (this._systemTrayWorker != null)
            {
                // RunWorkerCompleted is detached before the cancel, so ending the loop cannot run
                // the completion handler, which would restore the icon and recheck blinking.
                this._systemTrayWorker.RunWorkerCompleted -= this.SystemTrayWorker_RunWorkerCompleted;
                this._systemTrayWorker.CancelAsync();
                // Dispose does not stop a running DoWork; the loop ends on its next cancellation
                // check.
                this._systemTrayWorker.Dispose();
                this.PropertyChanged -= this.NotifyIconViewModel_PropertyChanged;
                this.UserSettings.PropertyChanged -= this.UserSettings_PropertyChanged;
            }
        }
    }
}
