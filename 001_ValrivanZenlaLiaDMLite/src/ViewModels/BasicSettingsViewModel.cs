/*
 * Backs the basic settings view: it exposes the shared UserSettings object for binding and
 * connects four commands to it. A theme change is broadcast through the MVVM Light messenger,
 * first as JavaScript for the browser views and then as a ThemeChangedMessage. Autorun and
 * cache-location changes are passed to AppService.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Valrivan.ZenlaLia.DM_Lite.Providers;
using Valrivan.ZenlaLia.DM_Lite.Services;
using log4net;
using GalaSoft.MvvmLight.Messaging;
using Valrivan.ZenlaLia.DM_Lite.Models.DTO;
using Valrivan.ZenlaLia.DM_Lite.Models.Messages;
using Valrivan.ZenlaLia.DM_Lite.Models;

namespace Valrivan.ZenlaLia.DM_Lite.ViewModels
{
    public class BasicSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Returns the service's object on every get, so bindings and commands edit the shared
        /// settings directly rather than a copy.
        /// </summary>
        public UserSettings UserSettings { get { return _userSettingsService.UserSettings; } }

        public RelayCommand<int> ThemeChangedCommand { get; private set; }

        public RelayCommand ResetZoomLevelCommand { get; private set; }

        public RelayCommand SelectCacheLocationCommand { get; private set; }

        public RelayCommand AutoRunChangedCommand { get; private set; }

        private readonly LoggerAdapter _logger = new LoggerAdapter(LogManager.GetLogger(typeof(BasicSettingsViewModel)));

        private readonly UserSettingsService _userSettingsService = UserSettingsService.Instance;

        private readonly HttpService _httpService = HttpService.Instance;

        public BasicSettingsViewModel()
        {
            this.ThemeChangedCommand = new RelayCommand<int>(ThemeChanged);
            this.ResetZoomLevelCommand = new RelayCommand(ResetZoomLevel);
            this.SelectCacheLocationCommand = new RelayCommand(SelectCacheLocation);
            this.AutoRunChangedCommand = new RelayCommand(AutoRunChanged);
        }

        private void ThemeChanged(int themeType)
        {
            var jsFunc = JsFuncGeneratorService.Instance.GetThemeChanged(themeType);
            // The script goes out with the target "all" before the ThemeChangedMessage is sent.
            var message = new ExecBrowserJsMessage("all", (String)jsFunc);
            Messenger.Default.Send<ExecBrowserJsMessage>(message);

            var msg = new ThemeChangedMessage(themeType);
            Messenger.Default.Send<ThemeChangedMessage>(msg);
        }

        private void ResetZoomLevel()
        {
            this.UserSettings.ZoomLevel = 0;
        }

        private void AutoRunChanged()
        {
            // Reads the value the binding has already set; only an AutoRun of exactly false turns
            // autorun off, and any other value keeps it on.
            var autorun = true;
            if(UserSettings.AutoRun == false)
            {
                autorun = false;
            }
            AppService.Instance.SetMeAutoStart(autorun, false);
        }

        private void SelectCacheLocation()
        {
            using (var f = new FolderBrowserDialog())
            {
                // Cancelling the dialog leaves CacheLocation unchanged.
                var result = f.ShowDialog();
                if (result == DialogResult.OK)
                {
                    this.UserSettings.CacheLocation = f.SelectedPath;
                    // The path is saved before the question, so answering No keeps it for the next
                    // start instead of restarting now.
                    if(System.Windows.MessageBox.Show("设置缓存位置成功，将在下次重启后生效，是否立刻重启", "缓存位置设置", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        AppService.Instance.RestartApp();
                    }
                }
            }
        }
    }
}
