/*
 * Shows proxy settings bound to a new view model that closes the window through the given action;
 * changing proxy type clears the password box.
 */
using Valrivan.ZenlaLia.Controls;
using Valrivan.ZenlaLia.DM_Lite.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Valrivan.ZenlaLia.DM_Lite.Views
{
    /// <summary>
    /// ProxySettingsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ProxySettingsWindow : EnhancedDMWindow
    {
        public ProxySettingsWindow()
        {
            InitializeComponent();
            ProxySettingsViewModel viewModel = new ProxySettingsViewModel();
            this.DataContext = viewModel;
            viewModel.CloseWindowAction = new Action(this.Close);
        }

        private void ComboBox_ProxyType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.pwdBox.Password = null;
        }

        private void NumberValidationTextBox(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"^[0-9]{0,5}$");
            TextBox textBox = sender as TextBox;
            // Builds the text as it would be after the input replaces the selection and rejects it
            // unless the result is zero to five digits; with 1234 typing 5 passes, a sixth digit
            // fails.
            e.Handled = !regex.IsMatch(textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, e.Text));
        }
    }
}
