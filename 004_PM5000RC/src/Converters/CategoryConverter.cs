/*
 * Turns an ECategory value into a localized display string for WPF bindings. It works one way
 * only, so ConvertBack refuses every call. Null, any value that is not an ECategory, and any
 * ECategory member outside the six listed cases all yield null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using PM5000ET.Core;
using PM5000RC.Properties;

namespace PM5000RC.Converters
{
    public class CategoryConverter:IValueConverter
    {
        #region Члены IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The type test filters out null and every non-ECategory object before the cast, so
            // the unboxing cast below cannot fail.
            if (value is ECategory)
            {
                var modul = (ECategory) value;
                switch (modul)
                {
                    case ECategory.General:
                        return Resources.CategoryConverter_Convert_General;
                    case ECategory.Camera:
                        return Resources.CategoryConverter_Convert_Camera;
                    case ECategory.Alarm:
                        return Resources.CategoryConverter_Convert_Alarm;
                    case ECategory.Cas:
                        return Resources.CategoryConverter_Convert_CAS;
                    case ECategory.Network:
                        return Resources.CategoryConverter_Convert_Network;
                    case ECategory.Detector:
                        return Resources.CategoryConverter_Convert_Detector;
                }
            }
            // Reached for unmatched input, so the bound element shows nothing instead of the
            // binding raising an error.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A two-way binding through this converter throws here whenever the target pushes a
            // value back.
            throw new NotSupportedException();
        }

        #endregion
    }
}
