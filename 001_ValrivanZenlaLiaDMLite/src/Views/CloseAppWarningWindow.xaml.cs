/*
 * Confirmation dialog for closing the app. Each button sets DialogResult, which in WPF closes a
 * window opened with ShowDialog and returns that value.
 */
using Valrivan.ZenlaLia.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Valrivan.ZenlaLia.DM_Lite.Views
{
    /// <summary>
    /// Interaction logic for CloseAppWarningWindow.xaml
    /// </summary>
    public partial class CloseAppWarningWindow : EnhancedDMWindow
    {
        public CloseAppWarningWindow()
        {
            InitializeComponent();
        }
        //Click Cancel
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // False tells the caller that closing was declined.
            this.DialogResult = false;
        }
        //Click Ok
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
