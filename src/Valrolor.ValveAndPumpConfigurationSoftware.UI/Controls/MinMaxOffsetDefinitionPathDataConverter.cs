/*
 * Builds the path geometry for guide lines on the same 200-unit canvas from five bound long
 * values. Two step-shaped polylines run from the left edge to a handle point and then down to the
 * bottom edge. A line through both handle points is added only when the offset value is non-zero.
 * A cast or parse failure falls back to parsing an empty path.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class MinMaxOffsetDefinitionPathDataConverter : IMultiValueConverter
    {
        /// <summary>
        /// Line through (x1, y1) and (x2, y2) evaluated at x; equal x1 and x2 leave the slope
        /// undefined, which Convert avoids with its vertical-line branch.
        /// </summary>
        private double calcFunctionValue(double x, double x1, double y1, double x2, double y2)
        {
            var m = (y2 - y1) / (x2 - x1);
            var y = m * x + (-m * x1) + y1;

            return y;
        }

        /// <summary>
        /// Maps raw values from -32768..32768 to canvas units 0..200: -32768 gives 0, 0 gives 100,
        /// 16384 gives 150.
        /// </summary>
        private double scale(double value)
        {
            return (value + 32768.0) * 200.0 / 65536.0;
        }

        private double clamp(double value)
        {
            return Math.Max(0.0, Math.Min(200.0, value));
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
                // An unset offset counts as zero, which leaves out the line below.
                if (values[4] != DependencyProperty.UnsetValue)
                {
                    offset = (long)values[4];
                }

                // 32767 is treated as 32768 so the largest value lands exactly on the canvas edge
                // at 200 rather than at 199.997.
                var inputMinV = inputMin == 32767 ? 32768 : inputMin;
                var inputMaxV = inputMax == 32767 ? 32768 : inputMax;
                var outputMinV = outputMin == 32767 ? 32768 : outputMin;
                var outputMaxV = outputMax == 32767 ? 32768 : outputMax;

                // The first corner takes x from values[2] and y from values[0], the pair the
                // drag-minimum converter centers its square on; the second uses values[3] and
                // values[1], like the drag-maximum converter. Y is inverted so larger values sit
                // higher.
                var yInMax = clamp(200 - scale(inputMinV));
                var xOutMax = clamp(scale(inputMaxV));

                var yOutMax = clamp(200 - scale(outputMinV));
                var xOutMin = clamp(scale(outputMaxV));

                path += "M 0," + yInMax.ToString(CultureInfo.InvariantCulture).Replace(",", ".") + " L ";
                path +=  xOutMax.ToString(CultureInfo.InvariantCulture).Replace(",", ".") + "," + yInMax.ToString(CultureInfo.InvariantCulture).Replace(",", ".") + " L ";
                path += xOutMax.ToString(CultureInfo.InvariantCulture).Replace(",", ".") + ",200";

                path += " M 0," + yOutMax.ToString(CultureInfo.InvariantCulture).Replace(",", ".") + " L ";
                path += xOutMin.ToString(CultureInfo.InvariantCulture).Replace(",", ".") + "," + yOutMax.ToString(CultureInfo.InvariantCulture).Replace(",", ".") + " L ";
                path += xOutMin.ToString(CultureInfo.InvariantCulture).Replace(",", ".") + ",200";

                if (offset != 0)
                {
                    // Equal x values for the two handle points give a vertical line at that x
                    // across the full height.
                    if (outputMaxV == inputMaxV)
                    {
                        path += " M " + scale(inputMaxV).ToString(CultureInfo.InvariantCulture).Replace(",", ".")
                            + ",0 L " + scale(inputMaxV).ToString(CultureInfo.InvariantCulture).Replace(",", ".") + ",200";
                    }
                    else
                    {
                        // The line through both handle points is evaluated at the raw range ends
                        // and drawn from x=0 to x=200, unclamped: points (-16384,-16384) and
                        // (16384,16384) give slope 1, so y runs from 200 down to 0.
                        path += " M 0," + (200.0 - scale(calcFunctionValue(-32768.0, inputMaxV, inputMinV, outputMaxV, outputMinV)))
                            .ToString(CultureInfo.InvariantCulture).Replace(",", ".") + " L 200," + (200.0 - scale(calcFunctionValue(32768.0, inputMaxV, inputMinV, outputMaxV, outputMinV)))
                            .ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                    }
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
