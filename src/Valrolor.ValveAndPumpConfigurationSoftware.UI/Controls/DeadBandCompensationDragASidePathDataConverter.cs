/*
 * Turns multi-binding values into the 6 by 6 pixel square drawn as the A-side drag handle, reading
 * values[0] as type, values[1] as the A-side value and values[4] as the scale divisor. Type 0
 * yields no square.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    /// <summary>
    /// Path data converter for dead band compensation drag A-Side path (the rectangle).
    /// </summary>
    public class DeadBandCompensationDragASidePathDataConverter : System.Windows.Data.IMultiValueConverter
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
                long aSide = (long)values[1];
                long threshold = (long)values[4];

                // avoiding drag handle becoming invisible
                aSide = (aSide == (2 * threshold - 1)) ? 2 * threshold : aSide;

                // only if not configured 0 A-Side (deactivated)
                if (type != 0)
                {
                    // x is a fixed constant, so only values[4] shifts the handle sideways; y
                    // follows the A-side value.
                    double x = 16384d;
                    double y = aSide;

                    // -3 => because of 6x6 pixels size
                    double xs = scale(threshold, x) + 25 - 3;
                    // Screen y grows downwards: with values[4] 1000 and A-side 500, scale is 150
                    // and ys is 72, so the square spans 72..78 around y 75.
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
