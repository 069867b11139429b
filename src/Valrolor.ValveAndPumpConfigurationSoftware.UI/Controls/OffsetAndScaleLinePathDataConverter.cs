/*
 * Produces the geometry of the offset-and-factor line as one segment across the 250-pixel-wide
 * canvas. The factor comes from the fraction notation of the parameter in values[2], and the
 * offset comes from values[0]. The line is evaluated at two fixed inputs, and the outputs are
 * mapped to pixel heights with y = 225 - scale(output), the mapping the drag handles share.
 */
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class OffsetAndScaleLinePathDataConverter : IMultiValueConverter
    {
        #region Private Methods
        private double calcFunctionValue(double x, double m, long offset)
        {
            return offset + x * m;
        }

        private double scale(long hundredPercentValue, double value, bool showHundredPercentScale)
        {
            if (!showHundredPercentScale)
                return (value + 2 * hundredPercentValue) / hundredPercentValue * 50;
            else
                return (value + hundredPercentValue) / hundredPercentValue * 100;
        }

        #endregion

        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string data = string.Empty;
            try
            {
                var offset = (long)values[0];
                var factorParameter = values[2] is IntegerDeviceParameter ? (IntegerDeviceParameter)values[2] : null;
                var hundredPercentValue = (long)values[3];
                var showHundredPercentScale = (bool)values[4];

                // Left at 1 unless a fraction notation gives text with a slash and a nonzero
                // denominator; the last such notation wins.
                double factor = 1;
                if (factorParameter != null)
                {
                    foreach (var notation in factorParameter.ValueNotations)
                    {
                        var fraction = notation as FractionValueNotation;
                        if (fraction != null)
                        {
                            var conv = fraction.ConvertToString(fraction.DeviceParameter.ObjectValue, true);
                            if (conv.Contains("/"))
                            {
                                var nominator = long.Parse(conv.Split('/')[0]);
                                var denominator = long.Parse(conv.Split('/')[1]);
                                if (denominator != 0)
                                {
                                    factor = (double)nominator / (double)denominator;
                                }
                            }
                        }
                    }
                }

                // The inputs are ±20480 in hundred-percent mode and ±40960 otherwise. For example,
                // offset 0, factor 1, hundredPercentValue 20480 and hundred-percent mode give
                // outputs -20480 and 20480, which are pixel heights 225 and 25.
                var minx = calcFunctionValue(showHundredPercentScale ? -20480 : -40960, factor, offset);
                var maxx = calcFunctionValue(showHundredPercentScale ? 20480 : 40960, factor, offset);


                var minxy = 250 - scale(hundredPercentValue, minx, showHundredPercentScale) - 25;
                var maxxy = 250 - scale(hundredPercentValue, maxx, showHundredPercentScale) - 25;

                // The ends are drawn at canvas x 0 and 250, formatted with the invariant culture
                // and a dot separator for Geometry.Parse.
                data += "M 0," + minxy.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                data += " L 250," + maxxy.ToString(CultureInfo.InvariantCulture).Replace(",", ".");


            }
            catch
            { }
            // An exception while building leaves the data empty.
            return Geometry.Parse(data);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
