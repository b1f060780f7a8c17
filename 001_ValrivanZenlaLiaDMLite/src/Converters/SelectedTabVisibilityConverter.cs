using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Valrivan.ZenlaLia.DM_Lite.Converters
{
    /// <summary>
    /// Shows a tab's browser only while its key (first value) is the selected tab key (second
    /// value); BrowserTabView finds the active browser by this Visibility.
    /// </summary>
    public class SelectedTabVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.Length == 2 && values[0] != null && values[0].Equals(values[1]) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
