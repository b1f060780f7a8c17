using GalaSoft.MvvmLight;
using Valrivan.ZenlaLia.Utils.Helpers;
using System.Windows.Controls;
using Valrivan.ZenlaLia.DM_Lite.Models;
using Valrivan.ZenlaLia.DM_Lite.Services;

namespace Valrivan.ZenlaLia.DM_Lite.ViewModels
{
    /// <summary>
    /// This class contains static references to view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Shared single instances, built once when the type is first used, so every binding sees
        /// the same view model.
        /// </summary>
        private static readonly NotifyIconViewModel _notifyIconViewModel = new NotifyIconViewModel();
        public static NotifyIconViewModel NotifyIconViewModel
        {
            get { return _notifyIconViewModel; }
        }

        public static readonly BasicSettingsViewModel _basicSettingsViewModel = new BasicSettingsViewModel();
        public static BasicSettingsViewModel BasicSettingsViewModel
        {
            get { return _basicSettingsViewModel; }
        }
    }
}
