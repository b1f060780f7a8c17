/*
 * Reconciles the stored AutoRun setting with a flag file each time the window loads.
 * getAutoRunResult reads the file's boolean content, and CheckAutoRunSetting keeps a true setting
 * true only if the file also says true.
 */
using Valrivan.ZenlaLia.Controls;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Valrivan.ZenlaLia.DM_Lite.Controls;
using Valrivan.ZenlaLia.DM_Lite.Services;
using System.Drawing.Imaging;

namespace Valrivan.ZenlaLia.DM_Lite.Views
{
    /// <summary>
    /// Interaction logic for BasicSettingsWindow.xaml
    /// </summary>
    public partial class BasicSettingsWindow : EnhancedDMWindow
    {
        /// <summary>
        /// Flag file in a DM-Lite subfolder of the roaming application data folder.
        /// </summary>
        private static readonly string _settingFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DM-Lite", "autoRun.txt");

        public BasicSettingsWindow()
        {
            InitializeComponent();
            Loaded += BasicSettingsWindow_Loaded;
        }

        #region Event Handlers
        private void BasicSettingsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            CheckAutoRunSetting();
        }
        #endregion
        //Mark 此处为检查程序是否为开自启启动
        private void CheckAutoRunSetting()
        {
            bool isChecked = getAutoRunResult();
            var userSetting = UserSettingsService.Instance.UserSettings;

            // A null AutoRun stays null and false stays false. True becomes the file's value, so
            // true with a missing file turns false. Only the in-memory settings change here.
            if (userSetting.AutoRun.HasValue)
            {
                userSetting.AutoRun = userSetting.AutoRun == true ? isChecked : false;
            }
             
        }

        private bool getAutoRunResult()
        {
            bool isChecked = false;
            try
            {
                // A missing file, a read error, or text that is not a boolean all give false.
                if (File.Exists(_settingFilePath))
                {
                    //读文件
                    string str = File.ReadAllText(_settingFilePath);
                    isChecked = bool.Parse(str);
                }
            }
            catch (Exception)
            {
            }
            return isChecked;
        }


    }
}
