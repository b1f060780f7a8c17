using System;
using System.Globalization;
using System.Windows.Data;

namespace Valrivan.ZenlaLia.DM_Lite.Converters
{
    /// <summary>
    /// Binds a radio button to an int choice: checked while the value equals ConverterParameter,
    /// and checking it writes that value back; unchecking writes nothing.
    /// </summary>
    public class IntEqualsParameterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && value.ToString() == System.Convert.ToString(parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return true.Equals(value) ? (object)System.Convert.ToInt32(parameter, culture) : Binding.DoNothing;
        }
    }
}
