/*
 * Builds the geometry of the small square handle that marks the gain factor on a 400-unit chart.
 * It reads the curve type from the first binding value and the factor parameter from the third,
 * and takes the ratio m from the parameter's fraction notation. It then evaluates the gain curve
 * at ±16384 and maps that point into chart coordinates. Type 0 gives empty path text, and so does
 * any failure while reading the bindings or parsing the fraction.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class GainDragFactorPathDataConverter : IMultiValueConverter
    {
        #region Methods

        /// <summary>
        /// Piecewise gain curve: type 0 is the identity. For |m| &lt; 1 the positive side is scaled
        /// by |m|. Otherwise the negative side is divided by |m|. With m = 0.5, x = 16384 gives
        /// 8192.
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
            // Maps −32768..32768 linearly onto 0..400, so 16384 becomes 300.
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
                    // Each fraction notation overwrites m, so the last one with a slash and a
                    // nonzero denominator decides. A zero denominator keeps the previous ratio.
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

                if (type != 0)
                {
                    double x;
                    double y;

                    // A factor above 1 in magnitude puts the handle on the negative half and any
                    // other factor on the positive half, the side where the curve leaves the
                    // identity.
                    if (Math.Abs(m) > 1)
                    {
                        x = -16384;

                        y = calcFunctionValue(-16384, type, m);
                    }
                    else
                    {
                        x = 16384;

                        y = calcFunctionValue(16384, type, m);
                    }

                    var centerX = scale(x) - 25 - 50;
                    // The y axis is flipped and both axes are shifted by 75. With m = 0.5, x =
                    // 16384 gives centerX 225, and y = 8192 gives centerY 400 − 250 − 75 = 75.
                    var centerY = 400 - scale(y) - 25 - 50;

                    var startPointX = centerX - 3;
                    var startPointY = centerY - 3;
                    var endPointX = centerX + 3;
                    var endPointY = centerY + 3;

                    string startXText = startPointX.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace(",", ".");
                    string startYText = startPointY.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace(",", ".");
                    string endXText = endPointX.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace(",", ".");
                    string endYText = endPointY.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace(",", ".");

                    // Closed 6 by 6 square centred on the point, traced from its top-left corner
                    // clockwise.
                    path += "M " + startXText + "," + startYText + " L " + endXText + "," + startYText + " L " + endXText + "," + endYText + " L " + startXText + "," + endYText + " Z";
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
