/*
 * Backs the main window close warning dialog. The constructor copies the close action and the
 * don't-warn-again flag from the shared user settings into local fields, and the view edits them
 * through two notifying properties. SaveSettingsCommand writes both values back, persists the
 * settings and then invokes SaveSettingCompleted for whoever owns the dialog. Edits stay local
 * until the command runs, so leaving the dialog without it leaves the stored settings unchanged.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Valrivan.ZenlaLia.DM_Lite.Services;
using System;
using System.Windows.Input;

namespace Valrivan.ZenlaLia.DM_Lite.ViewModels
{
    /// <summary>
    /// 主窗口关闭警示窗口模型
    /// </summary>
    public class CloseMainWarningViewModel : ViewModelBase
    {
        /// <summary>
        /// 用户设置业务服务
        /// </summary>
        private readonly UserSettingsService _userSettingsService = UserSettingsService.Instance;

        /// <summary>
        /// 窗口关闭窗口委托
        /// </summary>
        public Action SaveSettingCompleted;

        /// <summary>
        /// 窗口关闭数据
        /// </summary>
        public int MainCloseActionType
        {
            get
            {
                return this._mainCloseActionType;
            }
            set
            {
                if (this._mainCloseActionType != value)
                {
                    this._mainCloseActionType = value;
                    this.RaisePropertyChanged(() => this.MainCloseActionType);
                }
            }
        }
        private int _mainCloseActionType;

        /// <summary>
        /// 不再提示数据
        /// </summary>
        public bool MainCloseIfIgnoreWarning
        {
            get
            {
                return this._mainCloseIfIgoreWarning;
            }
            set
            {
                if (this._mainCloseIfIgoreWarning != value)
                {
                    this._mainCloseIfIgoreWarning = value;
                    this.RaisePropertyChanged(() => this.MainCloseIfIgnoreWarning);
                }
            }
        }
        private bool _mainCloseIfIgoreWarning;

        /// <summary>
        /// 保存设置命令
        /// </summary>
        public ICommand SaveSettingsCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Fills the backing fields directly rather than through the properties, so no change
        /// notifications fire during construction. The settings are read only once, so later
        /// changes to the stored settings are not reflected in an existing instance.
        /// </summary>
        public CloseMainWarningViewModel()
        {
            //init
            this._mainCloseActionType = this._userSettingsService.UserSettings.MainCloseActionType;
            this._mainCloseIfIgoreWarning = this._userSettingsService.UserSettings.MainCloseIfIgnoreWarning;

            this.SaveSettingsCommand = new RelayCommand(this.SaveSettings);
        }

        /// <summary>
        /// 保存用户设置
        /// </summary>
        private void SaveSettings()
        {
            // Both values are copied back before the save call so that the persisted settings
            // contain the dialog's edits; saving first would persist the old values.
            this._userSettingsService.UserSettings.MainCloseIfIgnoreWarning = this._mainCloseIfIgoreWarning;
            this._userSettingsService.UserSettings.MainCloseActionType = this._mainCloseActionType;
            this._userSettingsService.SaveSetttings();

            // The callback is optional, and the null check avoids a NullReferenceException when no
            // owner attached one. It runs only after the save call returns.
            if (this.SaveSettingCompleted != null)
            {
                this.SaveSettingCompleted();
            }
        }
    }
}
