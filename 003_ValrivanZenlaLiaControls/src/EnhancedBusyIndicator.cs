using System.Windows;
using System.Windows.Controls;

namespace Valrivan.ZenlaLia.Controls
{
    /// <summary>
    /// Shows its content and, while IsBusy is true, a loading overlay over it (theme style).
    /// </summary>
    public class EnhancedBusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register("IsBusy", typeof(bool), typeof(EnhancedBusyIndicator), new PropertyMetadata(false));

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        static EnhancedBusyIndicator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EnhancedBusyIndicator), new FrameworkPropertyMetadata(typeof(EnhancedBusyIndicator)));
        }
    }
}
