/*
 * Turns multi-binding values into the 6 by 6 pixel square drawn as the B-side drag handle, reading
 * values[0] as type, values[2] as the B-side value and values[4] as the scale divisor. Type 0
 * yields no square.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    /// <summary>
    /// Path data converter for dead band compensation drag B-Side path (the rectangle).
    /// </summary>
    public class DeadBandCompensationDragBSidePathDataConverter : System.Windows.Data.IMultiValueConverter
    {
        /// <summary>
        /// Maps a value onto the 0..200 plot span: -h gives 0, 0 gives 100, h gives 200; callers
        /// add the 25 pixel margin.
        /// </summary>
        private double scale(long hundredPercentValue, double value)
        {
            return (value + hundredPercentValue) / hundredPercentValue * 100;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // building a path following WPF standards

            string data = string.Empty;

            // A failed cast is swallowed; data is assigned only after every value is read, so it
            // then keeps its initial value.
            try
            {
                long type = (long)values[0];
                long bSide = (long)values[2];
                long threshold = (long)values[4];

                // avoiding drag handle becoming invisible
                bSide = (bSide == (2 * threshold - 1)) ? 2 * threshold : bSide;

                // only if not configured 0 B-Side (deactivated)
                if (type != 0)
                {
                    // x is a fixed negative constant, mirroring the A-side handle's x.
                    double x = -16384d;
                    // B is stored positive but drawn below centre: with values[4] 1000 and B 500,
                    // y is -500, scale gives 50 and ys is 172, centring the square on y 175.
                    double y = -1 * bSide;

                    // -3 => because of 6x6 pixels size
                    double xs = scale(threshold, x) + 25 - 3;
                    double ys = (250 - scale(threshold, y) - 25) - 3;

                    string x1 = (xs).ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                    string y1 = (ys).ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                    string x2 = (xs + 6).ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                    string y2 = (ys + 6).ToString(CultureInfo.InvariantCulture).Replace(",", ".");

                    data = data + "M " + x1 + "," + y1 + " L " + x2 + "," + y1 + " L " + x2 + "," + y2 + " L " + x1 + "," + y2 + " Z";
                }
            }
            catch
            {
            }

            return System.Windows.Media.Geometry.Parse(data);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
