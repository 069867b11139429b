/*
 * Produces the geometry of the offset drag handle, a 6 by 6 pixel square at the point where the
 * line offset + factor × input crosses input 0. The offset in values[0] is mapped to a pixel
 * height with y = 225 - scale(offset). It uses the same scale and margins as the other path
 * converters, which OffsetAndScaleControl inverts when the handle is dragged.
 */
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class OffsetAndScaleDragOffsetPathDataConverter : IMultiValueConverter
    {
        #region Private Methods
        private double calcFunctionValue(double x, double m, long offset)
        {
            return offset + x * m;
        }

        /// <summary>
        /// Puts -2H, 0 and 2H at 0, 100 and 200 pixels when showHundredPercentScale is false, and
        /// -H, 0 and H there when true, H being hundredPercentValue.
        /// </summary>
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
                var x = (long)values[0];
                var yOffsetParameter = values[2] is IntegerDeviceParameter ? (IntegerDeviceParameter)values[2] : null;
                var hundredPercentValue = (long)values[3];
                var showHundredPercentScale = (bool)values[4];

                double factor = 1;
                if (yOffsetParameter != null)
                {
                    foreach (var notation in yOffsetParameter.ValueNotations)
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

                // With input 0 the factor drops out, so y1 is just the offset.
                var y1 = calcFunctionValue(0, factor, x);
                // scale(0) is 100 in both modes, so the handle sits at pixel x 125; with H = 1000
                // in hundred-percent mode, an offset of 500 gives y = 225 - 150 = 75.
                var y2x = scale(hundredPercentValue, 0, showHundredPercentScale) + 25;
                var y2y = 250 - scale(hundredPercentValue, y1, showHundredPercentScale) - 25;


                // Corners lie 3 pixels either side of (y2x, y2y) and are written with a dot
                // decimal separator.
                var y2xStr = (y2x - 3).ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                var y2yStr = (y2y - 3).ToString(CultureInfo.InvariantCulture).Replace(",", ".");

                var endy2xStr = (y2x + 3).ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                var endy2yStr = (y2y + 3).ToString(CultureInfo.InvariantCulture).Replace(",", ".");

                data = "M " + y2xStr + "," + y2yStr + " " +
                        "L " + endy2xStr + "," + y2yStr + " " +
                        "L " + endy2xStr + "," + endy2yStr + " " +
                        "L " + y2xStr + "," + endy2yStr + " Z";

            }
            catch
            { }
            // If any step throws, the path data is left as the empty string.
            return Geometry.Parse(data);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
