using System;
using System.Globalization;
using System.Windows.Data;

namespace PM5000RC.Converters
{
    /// <summary>
    /// Edits a value held as object in a text box: the text goes back as the type named by the
    /// parameter, for example a port as UInt16.
    /// </summary>
    public class ChangeTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? "" : value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ChangeType(value, (Type)parameter, culture);
        }
    }
}
