using System;
using System.Globalization;
using System.Windows.Data;

namespace Valrivan.ZenlaLia.Controls.Converters
{
    /// <summary>
    /// -value, e.g. 8 gives -8.
    /// </summary>
    public class RerverseDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return -System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
