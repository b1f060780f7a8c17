using System;
using System.Globalization;
using System.Windows.Data;

namespace Valrivan.ZenlaLia.DM_Lite.Converters
{
    /// <summary>
    /// Turns a browser key into the id an EnhancedCefBrowser answers to: messages for id "x" are
    /// matched against "browser_x".
    /// </summary>
    public class BrowserIdConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "browser_" + value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
