/*
 * Builds the curve geometry of the dead band compensation plot from multi-binding values: type, A
 * side, B side, threshold and hundred percent value at indexes 0 to 4. Every curve runs from the
 * bottom-left corner (0,250) to the top-right corner (250,0) of the 250 pixel plot, with a 25
 * pixel margin around the value area. Type 0 is a straight diagonal, and types 1 and 2 bend the
 * line through points derived from the other values. Any other type, or a failed cast, adds no
 * segments.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    /// <summary>
    /// Path data converter for dead band compensation line path.
    /// </summary>
    public class DeadBandCompensationLinePathDataConverter : System.Windows.Data.IMultiValueConverter
    {
        /// <summary>
        /// Maps a value onto the 0..200 plot span: -h gives 0, 0 gives 100, h gives 200; adding 25
        /// for x and computing 250 - scale - 25 for y places it on screen.
        /// </summary>
        private double scale(long hundredPercentValue, double value)
        {
            return (value + hundredPercentValue) / hundredPercentValue * 100;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // building a path following WPF standards
            // looking for type to verify mode
            // looking for A- and B-Sides as well as thresholds to calculate dead band compensation values

            string data = string.Empty;

            // Swallows cast failures such as a value not boxed as long; the path string is still
            // parsed afterwards.
            try
            {
                long type = ((long)values[0]);
                long aSide = ((long)values[1]);
                long bSide = ((long)values[2]);
                long threshold = ((long)values[3]);
                long hundredPercentValue = ((long)values[4]);

                // avoiding drag handle becoming invisible
                aSide = (aSide == (2 * hundredPercentValue - 1)) ? 2 * hundredPercentValue : aSide;
                bSide = (bSide == (2 * hundredPercentValue - 1)) ? 2 * hundredPercentValue : bSide;
                threshold = (threshold == (2 * hundredPercentValue - 1)) ? 2 * hundredPercentValue : threshold;

                // Types other than 0, 1 and 2 match no case, leaving data unchanged.
                switch (type)
                {
                    // default - linear
                    case (long)0:
                        // Unchanged output: the diagonal through the plot centre (125,125).
                        data = data + "M " + 0 + "," + 250 + " L " + 250 + "," + 0;
                        break;

                    // dead band compensated
                    case (long)1:
                        // Steps down from (-threshold, -B) to the centre line, runs flat to
                        // +threshold, then jumps to (+threshold, A). With hundred percent 1000,
                        // threshold 200, A 300 and B 400, the points are (105,165), (105,125),
                        // (145,125) and (145,95).
                        double x1 = -1 * threshold;
                        double y1 = -1 * bSide;
                        double x2 = x1;
                        double y2 = 0d;
                        double x3 = -1d * x1;
                        double y3 = 0d;
                        double x4 = x3;
                        double y4 = aSide;
                        // Each value point goes through the same scale, margin and flipped y as
                        // the handle converters, so the corners line up with the drag handles.
                        double x1s = scale(hundredPercentValue, x1) + 25;
                        double y1s = (250 - scale(hundredPercentValue, y1) - 25);
                        double x2s = scale(hundredPercentValue, x2) + 25;
                        double y2s = (250 - scale(hundredPercentValue, y2) - 25);
                        double x3s = scale(hundredPercentValue, x3) + 25;
                        double y3s = (250 - scale(hundredPercentValue, y3) - 25);
                        double x4s = scale(hundredPercentValue, x4) + 25;
                        double y4s = (250 - scale(hundredPercentValue, y4) - 25);

                        data += "M " + 0 + "," + 250;
                        data = data + " L " + x1s.ToString(CultureInfo.InvariantCulture).Replace(",", ".") + "," + y1s.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                        data = data + " L " + x2s.ToString(CultureInfo.InvariantCulture).Replace(",", ".") + "," + y2s.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                        data = data + " L " + x3s.ToString(CultureInfo.InvariantCulture).Replace(",", ".") + "," + y3s.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                        data = data + " L " + x4s.ToString(CultureInfo.InvariantCulture).Replace(",", ".") + "," + y4s.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                        data += " L " + 250 + "," + 0;
                        break;

                    // dead band inverse compensated
                    case (long)2:
                        // Instead of a flat dead band, runs from (-threshold, -B) straight through
                        // the plot centre to (+threshold, A).
                        double x1bi = -1 * threshold;
                        double y1bi = -1 * bSide;
                        double x2bi = 0d;
                        double y2bi = 0d;
                        double x3bi = -1d * x1bi;
                        double y3bi = aSide;
                        // With the values from the type 1 example, the points are (105,165),
                        // (125,125) and (145,95).
                        double x1bis = scale(hundredPercentValue, x1bi) + 25;
                        double y1bis = (250 - scale(hundredPercentValue, y1bi) - 25);
                        double x2bis = scale(hundredPercentValue, x2bi) + 25;
                        double y2bis = (250 - scale(hundredPercentValue, y2bi) - 25);
                        double x3bis = scale(hundredPercentValue, x3bi) + 25;
                        double y3bis = (250 - scale(hundredPercentValue, y3bi) - 25);

                        data += "M " + 0 + "," + 250;
                        data = data + " L " + x1bis.ToString(CultureInfo.InvariantCulture).Replace(",", ".") + "," + y1bis.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                        data = data + " L " + x2bis.ToString(CultureInfo.InvariantCulture).Replace(",", ".") + "," + y2bis.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                        data = data + " L " + x3bis.ToString(CultureInfo.InvariantCulture).Replace(",", ".") + "," + y3bis.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                        data += " L " + 250 + "," + 0;

                        break;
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
