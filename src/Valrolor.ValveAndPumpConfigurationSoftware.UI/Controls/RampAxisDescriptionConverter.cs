/*
 * Turns up to thirteen bound values into a short time-scale label for one axis of a ramp. Convert
 * picks a value/prefix pair from the number of used breakpoints and the converter parameter.
 * getAxisDescription then scales that value by the prefix and maps it onto a fixed ladder of
 * labels. A hyphen in the parameter switches the output to the label's unit with digits removed
 * and a leading 0.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    /// <summary>
    /// Converts the values of the breakpoints of the ramp to a string describing the axis.
    /// </summary>
    public class RampAxisDescriptionConverter : IMultiValueConverter
    {
        /// <summary>
        /// Scales value by a factor chosen from prefix: 0 gives ×10000, -1 gives ×1000, -2 gives
        /// ×100 and -3 gives ×10, while any other prefix leaves it unscaled. It returns the label
        /// of the band the result falls in. Example: value 5 with prefix -3 becomes 50, which lies
        /// in [10, 100) and yields "10ms"; value 3 with prefix 0 becomes 30000 and yields "10sec".
        /// </summary>
        private string getAxisDescription( long value, long prefix)
        {
            // Negative results, and results of 864000000 or more, match no band and keep this "?".
            string returnValue = "?";

            double val = (double)value;
            switch (prefix + 3)
            {
                case 3:
                    val *= 10000;
                    break;
                case 2:
                    val *= 1000;
                    break;
                case 1:
                    val *= 100;
                    break;
                case 0:
                    val *= 10;
                    break;
            }

            if (0 <= val && val < 10)
            {
                returnValue = "1ms";
            }
            else if (10 <= val && val < 100)
            {
                returnValue = "10ms";
            }
            else if (100 <= val && val < 1000)
            {
                returnValue = "100ms";
            }
            else if (1000 <= val && val < 10000)
            {
                returnValue = "1sec";
            }
            else if (10000 <= val && val < 100000)
            {
                returnValue = "10sec";
            }
            else if (100000 <= val && val < 600000)
            {
                returnValue = "1min";
            }
            else if (600000 <= val && val < 6000000)
            {
                returnValue = "10min";
            }
            else if (600000 <= val && val < 36000000)
            {
                // This band starts at 600000 like the one above, so only values from 6000000 up to
                // below 36000000 reach it; for example, 20000000 yields "1h".
                returnValue = "1h";
            }
            else if (36000000 <= val && val < 864000000)
            {
                returnValue = "1day";
            }
            return returnValue;
        }

        /// <summary>
        /// Expects values in a fixed order: the used breakpoint count, then value/prefix pairs for
        /// four breakpoints and two further pairs at indexes 9-10 and 11-12. An entry counts only
        /// if it is exactly a boxed long; null or any other type, such as a boxed int, falls back
        /// to the default beside it. An array shorter than thirteen throws inside the try, and the
        /// exception is swallowed, so the result stays empty.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string returnValue = string.Empty;

            try
            {
                // A missing count defaults to 1, so the first breakpoint is described.
                long usedBreakpoints = values[0] != null && values[0].GetType() == typeof(long)
                    ? (long)values[0]
                    : 1;

                long bp1 = values[1] != null && values[1].GetType() == typeof(long)
                    ? (long)values[1]
                    : 0;
                // The first prefix defaults to -3 (scale ×10); the other prefixes default to 0
                // (scale ×10000).
                long bp1Prefix = values[2] != null && values[2].GetType() == typeof(long)
                    ? (long)values[2]
                    : -3;

                long bp2 = values[3] != null && values[3].GetType() == typeof(long)
                    ? (long)values[3]
                    : 0;
                long bp2Prefix = values[4] != null && values[4].GetType() == typeof(long)
                    ? (long)values[4]
                    : 0;

                long bp3 = values[5] != null && values[5].GetType() == typeof(long)
                    ? (long)values[5]
                    : 0;
                long bp3Prefix = values[6] != null && values[6].GetType() == typeof(long)
                    ? (long)values[6]
                    : 0;

                long bp4 = values[7] != null && values[7].GetType() == typeof(long)
                    ? (long)values[7]
                    : 0;
                long bp4Prefix = values[8] != null && values[8].GetType() == typeof(long)
                    ? (long)values[8]
                    : 0;

                long rttbp = values[9] != null && values[9].GetType() == typeof(long)
                    ? (long)values[9]
                    : 0;
                long rttbpPrefix = values[10] != null && values[10].GetType() == typeof(long)
                    ? (long)values[10]
                    : 0;

                long rtbp = values[11] != null && values[11].GetType() == typeof(long)
                    ? (long)values[11]
                    : 0;
                long rtbpPrefix = values[12] != null && values[12].GetType() == typeof(long)
                    ? (long)values[12]
                    : 0;

                // Counts other than 0 to 3 leave the result empty.
                switch (usedBreakpoints)
                {
                    case 0:
                        returnValue = string.Empty;
                        break;
                    case 1:
                        returnValue = getAxisDescription(bp1, bp1Prefix);
                        break;
                    case 2:
                        // Hyphens are stripped first, so "-1" and "1" pick the same pair. With two
                        // breakpoints, 1 and 3 use the first pair, and anything else, including no
                        // parameter, uses the second.
                        if (parameter?.ToString().Replace("-", "") == "1" || parameter?.ToString().Replace("-", "") == "3")
                        {
                            returnValue = getAxisDescription(bp1, bp1Prefix);
                        }
                        else
                        {
                            returnValue = getAxisDescription(bp2, bp2Prefix);
                        }
                        break;
                    case 3:
                        // With three breakpoints, parameters 1, 2 and 3 pick the third breakpoint,
                        // the fourth breakpoint and the pair at indexes 9-10; anything else picks
                        // the pair at 11-12.
                        if (parameter?.ToString().Replace("-", "") == "1")
                        {
                            returnValue = getAxisDescription(bp3, bp3Prefix);
                        }
                        else if (parameter?.ToString().Replace("-", "") == "2")
                        {
                            returnValue = getAxisDescription(bp4, bp4Prefix);
                        }
                        else if (parameter?.ToString().Replace("-", "") == "3")
                        {
                            returnValue = getAxisDescription(rttbp, rttbpPrefix);
                        }
                        else
                        {
                            returnValue = getAxisDescription(rtbp, rtbpPrefix);
                        }
                        break;
                }
            }
            catch { }
            // A hyphen anywhere in the parameter reduces the label to its unit led by "0". For
            // example, "10ms" becomes "0ms", "1day" becomes "0day" and "?" becomes "0?", while an
            // empty result stays empty.
            if (parameter != null && parameter.ToString().Contains("-"))
            {
                returnValue = Regex.Replace(returnValue, "[\\d-]", string.Empty);
                if (!string.IsNullOrEmpty(returnValue))
                {
                    returnValue = "0" + returnValue;
                }
            }
            return returnValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Only one-way conversion is available; converting back always throws
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
