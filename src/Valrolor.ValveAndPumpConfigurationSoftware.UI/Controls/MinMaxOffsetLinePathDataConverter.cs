/*
 * Builds a single line across the 200-unit canvas through the two handle points (x from values[2],
 * y from values[0]) and (x from values[3], y from values[1]), shifted vertically by the offset in
 * values[4]. Unlike the definition converter's line, it is drawn for every offset, including zero.
 * Cast failures fall back to an empty path.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class MinMaxOffsetLinePathDataConverter : IMultiValueConverter
    {
        /// <summary>
        /// The offset is added in raw units before scaling, so it shifts the whole line up by that
        /// many raw units.
        /// </summary>
        private double calcFunctionValue(double x, double x1, double y1, double x2, double y2, double offset)
        {
            var m = (y2 - y1) / (x2 - x1);
            var y = m * x + (-m * x1) + y1 + offset;

            return y;
        }

        private double scale(double value)
        {
            return (value + 32768.0) * 200.0 / 65536.0;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var path = string.Empty;

                var inputMin = (long)values[0];
                var outputMin = (long)values[1];

                var inputMax = (long)values[2];
                var outputMax = (long)values[3];

                long offset = 0;
                if (values[4] != DependencyProperty.UnsetValue)
                {
                    offset = (long)values[4];
                }

                var inputMinV = inputMin == 32767 ? 32768 : inputMin;
                var inputMaxV = inputMax == 32767 ? 32768 : inputMax;
                var outputMinV = outputMin == 32767 ? 32768 : outputMin;
                var outputMaxV = outputMax == 32767 ? 32768 : outputMax;
                var offsetV = offset == 32767 ? 32768 : offset;

                // Equal x values give a vertical line at that x; the offset plays no part in this
                // case.
                if (outputMaxV == inputMaxV)
                {
                    path += " M " + scale(inputMaxV).ToString(CultureInfo.InvariantCulture).Replace(",", ".")
                            + ",0 L " + scale(inputMaxV).ToString(CultureInfo.InvariantCulture).Replace(",", ".") + ",200";
                }
                else
                {
                    // Example: points (-16384,-16384) and (16384,16384) with offset 8192 give y =
                    // -24576 at -32768, scaled to 25 and drawn at 175, and y = 40960 at 32768,
                    // scaled to 250 and drawn at -50, above the canvas, since nothing is clamped
                    // here.
                    path += " M 0," + (200.0 - scale(calcFunctionValue(-32768.0, inputMaxV, inputMinV, outputMaxV, outputMinV, offsetV)))
                            .ToString(CultureInfo.InvariantCulture).Replace(",", ".") + " L 200," + (200.0 - scale(calcFunctionValue(32768.0, inputMaxV, inputMinV, outputMaxV, outputMinV, offsetV)))
                            .ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                }

                return Geometry.Parse(path);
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
