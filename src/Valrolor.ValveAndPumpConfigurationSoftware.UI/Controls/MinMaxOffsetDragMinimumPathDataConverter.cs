/*
 * Produces a 10-unit square centered on the point with x from values[2] and inverted y from
 * values[0], in the same 0..200 scale as the other path converters. A failed cast yields an empty
 * path instead of an exception.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class MinMaxOffsetDragMinimumPathDataConverter : IMultiValueConverter
    {
        private double scale(double value)
        {
            return (value + 32768.0) * 200.0 / 65536.0;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var inputMin = (long)values[0];
                var outputMin = (long)values[2];

                var inputMinRaw = inputMin == 32767 ? 32768 : inputMin;
                var outputMinRaw = outputMin == 32767 ? 32768 : outputMin;

                var outputMinV = scale(outputMinRaw);
                // Example: values[0] and values[2] both -16384 give center (50, 150), so the
                // square spans 45..55 by 145..155.
                var inputMinV = 200 - scale(inputMinRaw);

                var minX = (outputMinV - 5).ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                var minY = (inputMinV - 5).ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                var maxX = (outputMinV + 5).ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                var maxY = (inputMinV + 5).ToString(CultureInfo.InvariantCulture).Replace(",", ".");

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
