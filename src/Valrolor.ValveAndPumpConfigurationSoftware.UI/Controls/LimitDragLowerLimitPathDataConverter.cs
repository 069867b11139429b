using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    /// <summary>
    /// Represents a converter to calculate for the test function lower limit drag marker<br />
    /// </summary>
    public class LimitDragLowerLimitPathDataConverter : IMultiValueConverter
    {
        /// <summary>
        /// Calculate the function value for the test function lower limit drag marker path
        /// </summary>
        /// <param name="x">
        /// Represents the current x-axis value
        /// </param>
        /// <returns>
        /// Calculated parameter
        /// </returns>
        private double calcFunctionValue(double x)
        {
            // Identity mapping, so the marker always sits on the diagonal where function value
            // equals signal, and x and y both come from the lower limit.
            return x;
        }

        /// <summary>
        /// Scales an input value to a coordinate for the lif testing curve, depending on 100% input value
        /// </summary>
        /// <param name="hundredPercentValue">
        /// Represents the value corresponding to 100% input signal
        /// </param>
        /// <param name="value">
        /// Represents the value to scale to a coordinate for the lif testing curve, depending on 100% input signal
        /// </param>
        /// <returns>
        /// Represents the scaled value for the given input value
        /// </returns>
        private double scale(long hundredPercentValue, double value)
        {
            // Maps the range -2h..2h onto 0..200 chart units. With h = 1000, -2000 gives 0, 0
            // gives 100 and 2000 gives 200. The division is done in double, so fractions are kept.
            return (value + (2 * hundredPercentValue)) / hundredPercentValue * 50;
        }

        /// <summary>
        /// Calculates the lower limit point path data to be shown for the given values
        /// </summary>
        /// <param name="values">
        /// Represents the list of all values which are necessary to calculate the path data
        /// <list type="number">
        /// <item>
        /// <description>
        /// Represents the upper limit to use for drawing the lower limit point
        /// </description>
        /// </item>
        /// <item>
        /// <description>
        /// Represents the lower limit to use for drawing the lower limit point
        /// </description>
        /// </item>
        /// <item>
        /// <description>
        /// Represents the hundred percent value used for drawing the lower limit point
        /// </description>
        /// </item>
        /// </list>
        /// </param>
        /// <param name="targetType">Not used</param>
        /// <param name="parameter">Not used</param>
        /// <param name="culture">Not used</param>
        /// <returns>
        /// Represents the data of the calculated path
        /// </returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string pathData = string.Empty;

            try
            {
                // Unboxing needs a boxed long. An int or an unset binding value throws here, and
                // the catch leaves the path data empty. Index 1 is the lower limit, in the same
                // value order as the other limit converters.
                long lowerLimit = (long)values[1];
                long hundredPercent = (long)values[2];

                // A limit one below 2h is drawn as 2h, so it lands on the chart end. With h =
                // 1000, 1999 becomes 2000 and x = 225.
                lowerLimit = lowerLimit == (2L * hundredPercent) - 1 ? (2L * hundredPercent) : lowerLimit;

                double functionValueLL = calcFunctionValue(lowerLimit);
                double signalLL = lowerLimit;


                // The 25-unit margin places the range at 25..225 of the 250 canvas. Y is flipped
                // because screen y grows downward.
                double xScaledValueLL = scale(hundredPercent, signalLL) + 25.0;
                double yScaledValueLL = 250 - scale(hundredPercent, functionValueLL) - 25.0;

                // Moogify the numbers
                string x1Coord = (xScaledValueLL - 3).ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                string y1Coord = (yScaledValueLL - 3).ToString(CultureInfo.InvariantCulture).Replace(",", ".");

                string x2Coord = (xScaledValueLL + 3).ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                string y2Coord = (yScaledValueLL + 3).ToString(CultureInfo.InvariantCulture).Replace(",", ".");

                // Closed 6 by 6 square centred on the lower limit point.
                pathData = "M " + x1Coord + "," + y1Coord
                                + " L " + x2Coord + "," + y1Coord
                                + " L " + x2Coord + "," + y2Coord
                                + " L " + x1Coord + "," + y2Coord
                                + " Z";
            }
            catch
            {
            }

            return Geometry.Parse(pathData);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
