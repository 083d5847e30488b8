using System;
using System.Globalization;
using System.Windows.Data;

namespace PM5000RC.Converters.Profile
{
    /// <summary>
    /// The x of a time in a profile: values are the time, the window's start, the width in pixels and
    /// the window's length. The start maps to 0 and start + length to the width.
    /// </summary>
    public class TimeConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var time = (DateTime) values[0];
            var beginTime = (DateTime) values[1];
            var width = (double) values[2];
            var length = (TimeSpan) values[3];
            return (time - beginTime).TotalMilliseconds / length.TotalMilliseconds * width;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
