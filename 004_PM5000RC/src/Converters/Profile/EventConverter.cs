using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using PM5000ET.Core.Daily.EventFactory;

namespace PM5000RC.Converters.Profile
{
    /// <summary>
    /// The colour of a data event's bar in a time profile: alarms red, occupancy orange, high or low
    /// background yellow, background green.
    /// </summary>
    public class EventConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is AlarmEvent) return Colors.Red;
            if (value is OCCEvent) return Colors.Orange;
            if (value is HiBackgroundEvent || value is LoBackgroundEvent) return Colors.Yellow;
            return Colors.LimeGreen;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
