/*
 * Produces the geometry of the factor drag handle, a 6 by 6 pixel square centred on a point of the
 * line offset + factor × input. The factor comes from the fraction notation of the parameter in
 * values[2], and the offset comes from values[0]. The point is mapped to pixels with x =
 * scale(input) + 25 and y = 225 - scale(output), which OffsetAndScaleControl inverts when the
 * handle is dragged.
 */
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using GMath = System.Math;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class OffsetAndScaleDragFactorPathDataConverter : IMultiValueConverter
    {
        #region Private Methods
        private double calcFunctionValue(double x, double m, long offset)
        {
            return offset + x * m;
        }

        /// <summary>
        /// Maps a value onto 0..200 pixels, with H the hundredPercentValue: -2H..2H when
        /// showHundredPercentScale is false, -H..H when true. For example, H = 1000, value 500 and
        /// false give 125.
        /// </summary>
        private double scale(long hundredPercentValue, double value, bool showHundredPercentScale)
        {
            if (!showHundredPercentScale)
            {
                double c1 = value + 2 * hundredPercentValue;
                double c2 = c1 / hundredPercentValue;
                double c = c2 * 50;
                return c;
            }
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

                // Stays 1 unless a fraction notation yields text with a slash and a nonzero
                // denominator; with several usable notations the last one wins.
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

                double y1;
                double y2;

                // The handle sits where the line has moved 4096 * 4 units from its input-0 point
                // along whichever axis changes faster. For a steep line the output moves that far;
                // for a shallow one the input does.
                if (GMath.Abs(factor) > 1)
                {
                    // Example: factor 2 and offset 0 give temp -8192, so the point is input 8192,
                    // output 16384; with H = 16384 in hundred-percent mode that is pixel (175,
                    // 25).
                    var temp = (-1) * 4096 * 4 / factor;
                    if (factor > 0)
                    {
                        y2 = 250 - scale(hundredPercentValue, 4096 * 4 + x, showHundredPercentScale) - 25;
                        y1 = scale(hundredPercentValue, -temp, showHundredPercentScale) + 25;
                    }
                    else
                    {
                        // For a factor below -1, temp is positive, so the input stays positive
                        // while the output drops by 4096 * 4.
                        y2 = 250 - scale(hundredPercentValue, -4096 * 4 + x, showHundredPercentScale) - 25;
                        y1 = scale(hundredPercentValue, temp, showHundredPercentScale) + 25;
                    }

                }
                else
                {
                    var temp = calcFunctionValue(4096 * 4, factor, x);
                    y1 = scale(hundredPercentValue, 4096 * 4, showHundredPercentScale) + 25;
                    y2 = 250 - scale(hundredPercentValue, temp, showHundredPercentScale) - 25;
                }


                // y1 and y2 hold the pixel x and y; the corners lie 3 pixels either side and are
                // written with a dot decimal separator for Geometry.Parse.
                var y1Str = (y1 - 3).ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                var y2Str = (y2 - 3).ToString(CultureInfo.InvariantCulture).Replace(",", ".");

                var endy1Str = (y1 + 3).ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                var endy2Str = (y2 + 3).ToString(CultureInfo.InvariantCulture).Replace(",", ".");

                data = "M " + y1Str + "," + y2Str + " " +
                        "L " + endy1Str + "," + y2Str + " " +
                        "L " + endy1Str + "," + endy2Str + " " +
                        "L " + y1Str + "," + endy2Str + " Z";

            }
            catch
            { }
            // If any step throws, for example on a value of an unexpected type, the path data
            // stays the empty string it started as.
            return Geometry.Parse(data);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
