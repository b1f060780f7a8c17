using System;
using System.Globalization;
using System.Windows.Data;

namespace Valrivan.ZenlaLia.Controls
{
    /// <summary>
    /// value + parameter, e.g. 20 with parameter 3 gives 23.
    /// </summary>
    public class DoubleAddParamConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToDouble(value, CultureInfo.InvariantCulture) + System.Convert.ToDouble(parameter ?? 0d, CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
