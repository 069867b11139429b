/*
 * Builds the path of the gain curve for the same 400-unit chart as the drag handle. It reads the
 * curve type from the first binding value and derives the ratio m from the third value's fraction
 * notation the same way, using the same piecewise curve and scale. Type 0 draws a straight
 * diagonal. Type 1 draws two segments that meet at the chart centre 125,125. Other types, or any
 * failure, give empty path text.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class GainLinePathDataConverter : IMultiValueConverter
    {
        #region Methods

        /// <summary>
        /// Same curve as the handle converter: identity for type 0, positive side scaled by |m|
        /// when |m| is below 1, negative side divided by |m| otherwise.
        /// </summary>
        private double calcFunctionValue(double x, long type, double m)
        {
            if (type == 0)
            {
                return x;
            }

            if (Math.Abs(m) < 1)
            {
                if (x >= 0)
                {
                    return x * Math.Abs(m);
                }

                return x;
            }
            else
            {
                if (x >= 0)
                {
                    return x;
                }

                return x / Math.Abs(m);
            }
        }

        private double scale(double value)
        {
            return (value + 32768) * 400 / 65536;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var path = string.Empty;

            try
            {
                var type = (long)values[0];

                var factorParameter = values[2] is IntegerDeviceParameter ? (IntegerDeviceParameter)values[2] : null;

                var m = 1d;

                if (factorParameter != null)
                {
                    foreach (var valueNotation in factorParameter.ValueNotations)
                    {
                        var fractionValueNotation = valueNotation as FractionValueNotation;

                        if (fractionValueNotation != null)
                        {
                            var f = fractionValueNotation.ConvertToString(fractionValueNotation.DeviceParameter.ObjectValue, true, null, false);

                            if (f.Contains("/"))
                            {
                                var n = long.Parse(f.Split('/')[0]);
                                var d = long.Parse(f.Split('/')[1]);

                                if (d != 0)
                                {
                                    m = (double)n / d;
                                }
                            }
                        }
                    }
                }

                // The fixed points 0,250 and 250,0 are reused as the unbent ends of the type 1
                // curve.
                if (type == 0)
                {
                    path += "M 0,250 L 250,0";
                }
                else if (type == 1)
                {
                    // For |m| ≥ 1 only the lower segment bends. With m = 2, x = −32768 gives y =
                    // −16384, which maps to −75,225, and the line then runs through the centre to
                    // 250,0.
                    if (Math.Abs(m) >= 1)
                    {
                        var x = -32768;

                        var y = calcFunctionValue(-32768, type, m);

                        // P0
                        path += "M " + (scale(x) - 25 - 50).ToString(System.Globalization.CultureInfo.InvariantCulture).Replace(",", ".") + "," + (400 - scale(y) - 25 - 50).ToString(System.Globalization.CultureInfo.InvariantCulture).Replace(",", ".");

                        // P2
                        path += " L 125,125" + " L 250,0";
                    }
                    else
                    {
                        // For |m| < 1 the upper segment bends. With m = 0.5, y = 16384, and the
                        // end point after the straight lower half is 325,25.
                        var x = 32768;

                        var y = calcFunctionValue(32768, type, m);

                        // P0
                        path += "M 0,250" + " L 125,125";

                        // P1
                        path += " L " + (scale(x) - 25 - 50).ToString(System.Globalization.CultureInfo.InvariantCulture).Replace(",", ".") + "," + (400 - scale(y) - 25 - 50).ToString(System.Globalization.CultureInfo.InvariantCulture).Replace(",", ".");
                    }
                }
            }
            catch
            {
            }

            return StreamGeometry.Parse(path);
        }

        #endregion Methods
    }
}
