/*
 * Converts the text argument of a write into a value object for a given device parameter. Integer
 * data blocks take semicolon-separated numbers. String parameters go to the parameter's raw
 * notation after at most one leading separator is dropped. All other parameters are scanned word
 * by word. For each word, createValueNotation infers a notation from its prefix or suffix, and the
 * first word whose notation the parameter supports and can parse gives the result. getFirstValue
 * supplies the word boundaries.
 */
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine
{
    public static class CommandParameterParser
    {
        public static object ParseDeviceParameterObjectValue(DeviceParameter deviceParameter, string commandParameter)
        {
            // A null argument gives null for every parameter kind.
            if(commandParameter == null)
            {
                return null;
            }
            if(deviceParameter is IntegerDataBlockDeviceParameter)
            {
                // Each entry must parse as an int; other entries, including empty ones, are
                // skipped. Example: "1;;abc;3" gives [1, 3].
                List<long> values = new List<long>();
                foreach(var v in commandParameter.Split(';'))
                {
                    if(int.TryParse(v, out var i))
                    {
                        values.Add(i);
                    }
                }
                return values;
            }
            else if(deviceParameter is StringDeviceParameter)
            {
                // Trim(' ') removes spaces only. If a tab follows them, everything after the first
                // tab is used, so " \thello" gives "hello". Otherwise one leading space is
                // dropped, so "  a" gives " a". The parameter must list a RawValueNotation,
                // otherwise First throws.
                if(commandParameter.Trim(' ').StartsWith("\t"))
                {
                    return deviceParameter.ValueNotations.OfType<RawValueNotation>().First().ParseString(commandParameter.Substring(commandParameter.IndexOf("\t") + 1));
                }
                else if(commandParameter.StartsWith(" "))
                {
                    return deviceParameter.ValueNotations.OfType<RawValueNotation>().First().ParseString(commandParameter.Substring(1));
                }
                else
                {
                    return deviceParameter.ValueNotations.OfType<RawValueNotation>().First().ParseString(commandParameter);
                }
            }
            else
            {
                // Each pass looks at one word. Example for an integer parameter: "50% 0x1F" first
                // tries a percentage notation on "50%". If the parameter does not support it, or
                // parsing throws, "50%" is dropped and "0x1F" is tried with a hex notation.
                var commandParameterRest = commandParameter.Trim();
                while(commandParameterRest != string.Empty)
                {
                    var valueString = getFirstValue(commandParameterRest);
                    var valueNotation = createValueNotation(deviceParameter, valueString);
                    if(valueNotation != null)
                    {
                        if(deviceParameter?.ValueNotations.Any(x => x.GetType() == valueNotation.GetType()) == true)
                        {
                            try
                            {
                                return valueNotation.ParseString(valueString);
                            }
                            catch { }
                        }
                        // The trailing Trim keeps the remainder from starting with whitespace, so
                        // the next word is non-empty and the loop always makes progress.
                        commandParameterRest = commandParameterRest.Substring(valueString.Length).Trim();
                    }
                    else
                    {
                        // The first word with no inferred notation ends the scan. It is parsed by
                        // the raw notation, and any exception gives null.
                        try
                        {
                            return deviceParameter.ValueNotations.OfType<RawValueNotation>().First().ParseString(getFirstValue(commandParameterRest));
                        }
                        catch
                        {
                            return null;
                        }
                    }
                }
                // Reached when every word was dropped, or when the argument is empty or only
                // whitespace.
                return null;
            }
        }

        /// <summary>
        /// A "0x" prefix, compared case-insensitively, selects hex for any parameter kind. Integer
        /// parameters also map "&amp;" to a reference notation, and a "%" suffix or a "." or "," to
        /// a percentage notation. That percentage notation is the fraction form when the parameter
        /// lists one, with the flag false for "%" and true for a decimal point. Double parameters
        /// map only "%". Every other word gives null. Example: "12.5" on an integer parameter gives
        /// PercentageValueNotation(..., true).
        /// </summary>
        private static IValueNotation createValueNotation(DeviceParameter deviceParameter, string stringValue)
        {
            if(stringValue.StartsWith("0x", System.StringComparison.CurrentCultureIgnoreCase))
            {
                return new HexValueNotation(deviceParameter);
            }
            else if(deviceParameter is IntegerDeviceParameter integerDeviceParameter)
            {
                if(stringValue.StartsWith("&"))
                {
                    return new ReferenceValueNotation(deviceParameter as IntegerDeviceParameter);
                }
                else if(stringValue.EndsWith("%"))
                {
                    if(deviceParameter?.ValueNotations.Any(x => x is FractionPercentageValueNotation) == true)
                    {
                        return new FractionPercentageValueNotation(new FractionValueNotation(deviceParameter as IntegerDeviceParameter), false);
                    }
                    return new PercentageValueNotation(deviceParameter as IntegerDeviceParameter, false);
                }
                else if(stringValue.Contains(".") || stringValue.Contains(","))
                {
                    if(deviceParameter?.ValueNotations.Any(x => x is FractionPercentageValueNotation) == true)
                    {
                        return new FractionPercentageValueNotation(new FractionValueNotation(deviceParameter as IntegerDeviceParameter), true);
                    }
                    return new PercentageValueNotation(deviceParameter as IntegerDeviceParameter, true);
                }
            }
            else if(deviceParameter is DoubleDeviceParameter doubleDeviceParameter)
            {
                if(stringValue.EndsWith("%"))
                {
                    return new PercentageValueNotation(deviceParameter as DoubleDeviceParameter, false);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the text before whichever comes first, a tab or a space, or the whole string
        /// when neither is present. Example: "10\t20 30" gives "10", and "a b\tc" gives "a".
        /// </summary>
        private static string getFirstValue(string commandParameter)
        {
            var indexOfTab = commandParameter.IndexOf("\t");
            var indexOfSpace = commandParameter.IndexOf(" ");
            if(indexOfTab < 0 && indexOfSpace < 0)
            {
                return commandParameter;
            }
            if(indexOfTab >= 0)
            {
                if(indexOfTab < indexOfSpace || indexOfSpace < 0)
                {
                    return commandParameter.Substring(0, indexOfTab);
                }
            }
            return commandParameter.Substring(0, indexOfSpace);
        }
    }
}
