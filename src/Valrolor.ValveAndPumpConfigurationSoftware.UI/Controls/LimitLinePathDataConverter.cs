using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    /// <summary>
    /// Represents a converter to calculate for the test function limit line path data<br />
    /// </summary>
    public class LimitLinePathDataConverter : IMultiValueConverter
    {
        /// <summary>
        /// Calculate the function value for the test function limit line path
        /// </summary>
        /// <param name="x">
        /// Represents the current x-axis value
        /// </param>
        /// <returns>
        /// Calculated parameter
        /// </returns>
        private double calcFunctionValue(double x)
        {
            // Identity mapping, so each limit's height equals its signal and the middle segment
            // runs along the diagonal.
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
            // Maps the range -2h..2h onto 0..200 chart units. With h = 1000, 0 gives 100 and 2000
            // gives 200.
            return (value + (2 * hundredPercentValue)) / hundredPercentValue * 50;
        }

        /// <summary>
        /// Calculates the limit line path data to be shown for the given values
        /// </summary>
        /// <param name="values">
        /// Represents the list of all values which are necessary to calculate the path data
        /// <list type="number">
        /// <item>
        /// <description>
        /// Represents the upper limit to use for drawing the limit line
        /// </description>
        /// </item>
        /// <item>
        /// <description>
        /// Represents the lower limit to use for drawing the limit line
        /// </description>
        /// </item>
        /// <item>
        /// <description>
        /// Represents the hundred percent value used for drawing the limit line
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
                // Values must be boxed longs in the order upper limit, lower limit, hundred
                // percent. Any cast failure leaves the path data empty.
                long upperLimit = (long)values[0];
                long lowerLimit = (long)values[1];
                long hundredPercent = (long)values[2];

                // Both limits get the same rule: one below 2h is drawn as 2h, so the line reaches
                // the chart end.
                upperLimit = upperLimit == (2L * hundredPercent) - 1 ? (2L * hundredPercent) : upperLimit;
                lowerLimit = lowerLimit == (2L * hundredPercent) - 1 ? (2L * hundredPercent) : lowerLimit;

                double functionValueLL = calcFunctionValue(lowerLimit);
                double functionValueUL = calcFunctionValue(upperLimit);
                double signalLL = lowerLimit;
                double signalUL = upperLimit;

                double xScaledValueUL = scale(hundredPercent, signalUL) + 25.0;
                // yScaledValueUL holds the height of the lower limit and yScaledValueLL that of
                // the upper limit. The path below pairs them that way.
                double yScaledValueUL = 250 - scale(hundredPercent, functionValueLL) - 25.0;
                double xScaledValueLL = scale(hundredPercent, signalLL) + 25.0;
                double yScaledValueLL = 250 - scale(hundredPercent, functionValueUL) - 25.0;

                // Moogify the numbers
                string yCoord = yScaledValueUL.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                string xCoordUL = xScaledValueUL.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                string yCoordLL = yScaledValueLL.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                string xCoordLL = xScaledValueLL.ToString(CultureInfo.InvariantCulture).Replace(",", ".");

                // Open polyline that is flat at the lower limit height from x 0 to the lower
                // limit, rises along the diagonal to the upper limit, then stays flat to x 250.
                // With h = 1000 and limits -1000 and 1000, this gives M 0,175 L 75,175 L 175,75 L
                // 250,75.
                pathData = pathData + ("M 0," + yCoord);
                pathData = pathData + (" L " + xCoordLL + "," + yCoord);
                pathData = pathData + (" L " + xCoordUL + "," + yCoordLL);
                pathData = pathData + (" L 250," + yCoordLL);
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
