/*
 * Produces a 10-unit square centered on the point with x from values[3] and inverted y from
 * values[1], in the same 0..200 scale as the other path converters. A failed cast yields an empty
 * path instead of an exception.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class MinMaxOffsetDragMaximumPathDataConverter : IMultiValueConverter
    {
        private double scale(double value)
        {
            return (value + 32768.0) * 200.0 / 65536.0;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var inputMax = (long)values[1];
                var outputMax = (long)values[3];

                var inputMaxRaw = inputMax == 32767 ? 32768 : inputMax;
                var outputMaxRaw = outputMax == 32767 ? 32768 : outputMax;

                var outputMaxV = scale(outputMaxRaw);
                // Example: values[1] = 0 and values[3] = 16384 give center (150, 100), so the
                // square spans 145..155 by 95..105.
                var inputMaxV = 200 - scale(inputMaxRaw);

                var minX = (outputMaxV - 5).ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                var minY = (inputMaxV - 5).ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                var maxX = (outputMaxV + 5).ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                var maxY = (inputMaxV + 5).ToString(CultureInfo.InvariantCulture).Replace(",", ".");

                return Geometry.Parse("M " + minX + "," + minY + " L " + maxX + "," + minY + " L " + maxX + "," + maxY + " L " + minX + "," + maxY + " Z");
            }
            catch
            {
                return Geometry.Parse("");
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
