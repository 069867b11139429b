/*
 * Turns multi-binding values into the 6 by 6 pixel square drawn as the threshold drag handle,
 * reading values[0] as type, values[3] as the threshold and values[4] as the hundred percent
 * value. Type 0 yields no square.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    /// <summary>
    /// Path data converter for dead band compensation drag threshold path (the rectangle).
    /// </summary>
    public class DeadBandCompensationDragThresholdPathDataConverter : System.Windows.Data.IMultiValueConverter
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
                long threshold = (long)values[3];
                long hundredPercentValue = (long)values[4];

                // avoiding drag handle becoming invisible
                threshold = (threshold == (2 * hundredPercentValue - 1)) ? 2 * hundredPercentValue : threshold;

                // only if not configured 0 Threshold (deactivated)
                if (type != 0)
                {
                    // The threshold moves the handle horizontally while y is a fixed constant:
                    // with hundred percent 1000 and threshold 500, scale is 150 and xs is 172,
                    // centring the square on x 175.
                    double x = threshold;
                    double y = -16384d;

                    // -3 => because of 6x6 pixels size
                    double xs = scale(hundredPercentValue, x) + 25 - 3;
                    // The fixed y gives the same vertical place for every threshold.
                    double ys = (250 - scale(hundredPercentValue, y) - 25) - 3;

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
