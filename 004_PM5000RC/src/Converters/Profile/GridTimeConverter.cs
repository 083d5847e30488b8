using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using PM5000ET.Core.Daily;

namespace PM5000RC.Converters.Profile
{
    /// <summary>
    /// Builds grid lines for a time profile: step + 1 entries, from the top line at height 0 to the
    /// last at the full height.
    /// </summary>
    public class GridTimeConverter : IMultiValueConverter
    {
        /// <summary>
        ///     Gets values from the specified source and combines them into a specified value for a target property.
        /// </summary>
        /// <returns>
        ///     A list of grid lines, each with its height and time label.
        /// </returns>
        /// <param name="values">The segments count, the full height, the full time span and the begin time.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any failed cast or a missing value gives null rather than an exception that would
            // break the binding.
            try
            {
                var height = (double) values[1];
                // Segment count arrives as uint; a boxed int here fails the cast and the catch
                // returns null.
                var step = (uint) values[0]; //Segments count
                var full = (TimeSpan) values[2];
                var beginTime = (DateTime) values[3];

                var res = new List<object>();
                int i;
                // With step 0 this is a double division, so no exception: heightStep becomes
                // infinity or NaN and only the line at i = 0 is emitted.
                var heightStep = height/step;
                // Inclusive bound so both the first and the last boundary get a line; e.g. step 4,
                // height 200 gives heights 0, 50, 100, 150, 200.
                for (i = 0; i <= step; i++)
                {
                    // Label for line i is begin + full * i / step; e.g. full 1 h, step 4 gives
                    // labels every 15 minutes.
                    var t = TimeSpan.FromMilliseconds(full.TotalMilliseconds/step*i);
                    // Anonymous objects, so the item template can only bind to Height and TimeText
                    // by name.
                    res.Add(new
                                {
                                    Height = heightStep*i,
                                    TimeText = beginTime + t
                                });
                }
                return res;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        ///     Converts a binding target value to the source binding values.
        /// </summary>
        /// <returns>
        ///     An array of values that have been converted from the target value back to the source values.
        /// </returns>
        /// <param name="value">The value that the binding target produces.</param>
        /// <param name="targetTypes">The array of types to convert to. The array length indicates the number and types of values that are suggested for the method to return.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
