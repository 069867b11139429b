/*
 * Turns a bound factor and offset, both boxed long values, into a straight-line path on a 200 by
 * 200 canvas. The line y = factor × (x + offset) is evaluated at both ends of the 16-bit range,
 * scaled to 0..200 and flipped so that larger values sit higher.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class ResolutionOffsetLinePathDataConverter : System.Windows.Data.IMultiValueConverter
    {
        private double calcFunctionValue(double x, double resolution, double offset)
        {
            return resolution * (x + offset);
        }

        /// <summary>
        /// Maps -32768..32768 linearly onto 0..200, so 0 lands on 100.
        /// </summary>
        private double scale(double value)
        {
            return (value + 32768) * 200.0 / 65536.0;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var valueFaktor = (long)values[0];

                //wert zwischen -100 und 100 halten
                if (valueFaktor > 100)
                    valueFaktor = 100;
                if (valueFaktor < -100)
                    valueFaktor = -100;


                var valueOffset = (long)values[1];
                // Only an offset of exactly 32767 is replaced, by 32768.
                long negValueOffset = valueOffset == 32767 ? 32768 : valueOffset;

                // With factor 1 and offset 0, the start is y = 200 - scale(-32768) = 200 at x 0
                // and the end is y = 0 at x 200, a diagonal from bottom left to top right.
                return System.Windows.Media.Geometry.Parse(
                    " M 0," + (200 - scale(calcFunctionValue(-32768, valueFaktor, negValueOffset))).ToString(CultureInfo.InvariantCulture).Replace(",", ".")
                    + " L 200," + (200 - scale(calcFunctionValue(32768, valueFaktor, negValueOffset))).ToString().Replace(",", "."));
            }
            catch
            {

                // A wrong count or type in values, for example a boxed int instead of a long, ends
                // up here.
                return System.Windows.Media.Geometry.Parse("");
            }

        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
