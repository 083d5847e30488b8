using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using PM5000ET.Core.Daily;
using PM5000ET.Core.Daily.EventFactory;

namespace PM5000RC.Converters.Profile
{
    /// <summary>
    /// Turns data events into a polygon of one triangle per event: base on the baseline yScale,
    /// peak at the scaled value.
    /// </summary>
    public class PolyConverter : IMultiValueConverter
    {
        /// <summary>
        /// Holds no state that the conversion reads.
        /// </summary>
        private bool _busy;

        #region Члены IMultiValueConverter

        /// <summary>
        ///     Gets values from the specified source and combines them into a specified value for a target property.
        /// </summary>
        /// <returns>
        ///     A PointCollection of the polygon for the MultiBinding target property.
        /// </returns>
        /// <param name="values">The data events, the x scale, the y scale, the maximum value, the begin time, the value index, the full time span and the segment time span.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var array = (IEnumerable<MDataEvent>) values[0];

                var xScale = (double) values[1];
                var yScale = (double) values[2];
                // Maximum is padded by 1.5, so a value equal to the maximum reaches only two
                // thirds of the height; e.g. max 100, yScale 300 puts a value of 100 at y 100.
                var scale = (double) values[3]*1.5;

                // values[6] is the span mapped onto the whole xScale width; values[7] is the width
                // of one event's triangle.
                var full = (TimeSpan) values[6];
                var segment = (TimeSpan) values[7];
                var beginTime = (DateTime) values[4];
                var index = (int) values[5];

                var res = new PointCollection();
                foreach (MDataEvent p in array)
                {
                    // X is the event's offset from begin time as a fraction of the full span,
                    // times the width in pixels.
                    var x = (p.TimeLabel - beginTime).TotalMilliseconds/full.TotalMilliseconds*xScale;
                    // Half width of the triangle base; e.g. segment 1 min of a 60 min span on 600
                    // px gives 5 px either side.
                    var width = segment.TotalMilliseconds/full.TotalMilliseconds*xScale/2;
                    var value = yScale;
                    // With a zero maximum every peak stays on the baseline, which avoids dividing
                    // by zero.
                    if (scale != 0)
                        value = yScale - yScale/scale*p.Values[index];

                    // Three points per event in time order, so consecutive triangles join along
                    // the baseline.
                    res.Add(new Point(x - width, yScale));
                    res.Add(new Point(x, value));
                    res.Add(new Point(x + width, yScale));
                }
                return res;
            }
            catch
            {
                // A bad cast, a null array or an index beyond p.Values makes the whole polygon
                // null.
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

        #endregion
    }
}
