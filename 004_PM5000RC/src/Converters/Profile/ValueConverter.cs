using System;
using System.Globalization;
using System.Windows.Data;

namespace PM5000RC.Converters.Profile
{
    /// <summary>
    /// The y of a value in a profile: values are the event's values, the height in pixels, the
    /// maximum and the index of the value shown. The axis tops out at 1.5 times the maximum, so the
    /// maximum reaches two thirds of the height; with a zero maximum every value stays on the
    /// baseline.
    /// </summary>
    public class ValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var data = (double[]) values[0];
            var height = (double) values[1];
            var scale = (double) values[2] * 1.5;
            var index = (int) values[3];
            if (scale == 0)
                return height;
            return height - height / scale * data[index];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
