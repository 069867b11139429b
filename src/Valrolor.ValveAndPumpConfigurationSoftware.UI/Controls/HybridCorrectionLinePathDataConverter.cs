/*
 * Builds a WPF path geometry for a multi-binding from two long values: a flow value and a
 * hundred-percent reference. It draws two segments in a canvas where 250 is the full size and
 * there is a 25 margin. The first segment joins two fixed corner points. The second segment runs
 * to the point whose Y comes from the negated flow value.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class HybridCorrectionLinePathDataConverter : IMultiValueConverter
    {
        /// <summary>
        /// Linear in x: gives -hybridFlow at x=0 and hundredPercentValue at x=1. Convert only
        /// passes x=0, so it yields -hybridFlow.
        /// </summary>
        private double calcFunctionValue(long hundredPercentValue, double x, double hybridFlow)
        {
            return x * (hundredPercentValue + hybridFlow) - hybridFlow;
        }


        /// <summary>
        /// Maps a raw value to 50 units per hundredPercentValue, shifted by two of those units. For
        /// example, with h=1000, v=0 gives 100 and v=-1000 gives 50.
        /// </summary>
        private double scale(long hundredPercentValue, double value)
        {
            return (((value + 2 * hundredPercentValue) / hundredPercentValue) * 50);
        }


        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string result = string.Empty;

            try
            {
                // Both inputs must be boxed long. Any other type throws here, which leaves result
                // empty.
                long directionFlowPercent = (long)values[0];
                long hundredPercentValue = (long)values[1];

                // microsteps: X range: -1000 up to 16384
                double outX0 = -1000;
                double outX50 = -1000;
                double outX100 = 16384;
                double outX150 = 16384;
                double outY = 0;
                double outY1 = calcFunctionValue(hundredPercentValue, 0, directionFlowPercent);

                // X start
                double output = (scale(hundredPercentValue, outX0)) + 25;
                // Y values are subtracted from 250 so that larger values plot higher, and the 25
                // margin is taken off again.
                double output1 = 250 - scale(hundredPercentValue, outX50) - 25;
                // X Ende
                double output8 = (scale(hundredPercentValue, outX100)) + 25;
                double output9 = 250 - scale(hundredPercentValue, outX150) - 25;

                // das Feedback für diese Y Koordinate
                double output2 = (scale(hundredPercentValue, outY) + 25);
                // For example, with flow 500 and h 1000: outY1=-500, its scaled value is 75, and
                // output3 is 150.
                double output3 = 250 - scale(hundredPercentValue, outY1) - 25;

                // Invariant formatting keeps dots as the decimal separator, because commas split X
                // from Y in path markup.
                result = result + "M " + output.ToString(CultureInfo.InvariantCulture).Replace(",", ".") + "," + output1.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                result = result + " L " + output8.ToString(CultureInfo.InvariantCulture).Replace(",", ".") + "," + output9.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                result = result + " L " + output2.ToString(CultureInfo.InvariantCulture).Replace(",", ".") + "," + output3.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
            }
            catch
            {
                // if an error occurred an emty line is drawn 
            }

			return Geometry.Parse(result);
        }


        /// <summary>
        /// One-way converter only.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
