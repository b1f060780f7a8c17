/*
 * Confirmation dialog whose confirm path runs through a view model. The constructor hands the view
 * model SaveSettingCompleted as a callback; when it is invoked, the window closes with
 * DialogResult true, while Cancel closes it with false.
 */
using Valrivan.ZenlaLia.Controls;
using System.Windows;
using System.Windows.Controls;
using Valrivan.ZenlaLia.DM_Lite.ViewModels;

namespace Valrivan.ZenlaLia.DM_Lite.Views
{
    /// <summary>
    /// Interaction logic for CloseMainWarningWindow.xaml
    /// </summary>
    public partial class CloseMainWarningWindow : EnhancedDMWindow
    {
        public CloseMainWarningWindow()
        {
            InitializeComponent();
            CloseMainWarningViewModel viewModel = new CloseMainWarningViewModel();
            viewModel.SaveSettingCompleted = this.SaveSettingCompleted;
            this.DataContext = viewModel;
        }
        private void SaveSettingCompleted()
        {
            // Reached through the view model's callback rather than a button handler.
            this.DialogResult = true;
        }
        //Click Cancel
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
