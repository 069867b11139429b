/*
 * Produces the text labels for the top and bottom of a data logger chart's value scale. Convert
 * reads the channel data, device parameter, value notation, offset parameter and division height
 * parameter, but only checks the channel data for null. The converter parameter "True" or "False"
 * chooses the top or the bottom label. Each overload computes a value four division heights from
 * the offset and formats it in its own notation. Any exception gives null.
 */
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.DataLogger.Converter
{
    internal class DataLoggerChannelDataScaleConverter : IMultiValueConverter
    {
        /// <summary>
        /// Example: offset 0 and height 0.25 give 16384 for the top label and -16384 for the
        /// bottom. Integer parameters are rounded before formatting.
        /// </summary>
        private string convert(
            DeviceParameter deviceParameter, RawValueNotation rawValueNotation,
            double percentageOffset, double divisionPercentageHeight, bool topValue)
        {
            double value = 0;
            if (topValue)
            {
                value = percentageOffset * -16384d + 4d * (divisionPercentageHeight * 16384d);
            }
            else
            {
                value = percentageOffset * -16384d - 4d * (divisionPercentageHeight * 16384d);
            }

            if (deviceParameter is IntegerDeviceParameter)
            {
                return rawValueNotation.ConvertToString((long)Math.Round(value));
            }

            return rawValueNotation.ConvertToString(value);
        }

        private string convert(
            DeviceParameter deviceParameter, HexValueNotation hexValueNotation,
            double percentageOffset, double divisionPercentageHeight, bool topValue)
        {
            double value = 0;
            if (topValue)
            {
                value = percentageOffset * -16384d + 4d * (divisionPercentageHeight * 16384d);
            }
            else
            {
                value = percentageOffset * -16384d - 4d * (divisionPercentageHeight * 16384d);
            }

            if (deviceParameter is IntegerDeviceParameter)
            {
                // The 0x prefix is added here in front of the notation's text.
                return "0x" + hexValueNotation.ConvertToString((long)Math.Round(value));
            }

            return "0x" + hexValueNotation.ConvertToString(value);
        }

        /// <summary>
        /// Builds the label in the notation's units. max and min come from parsing the notation's
        /// text for +16384 and -16384, the value is centred on their midpoint, and it is shown with
        /// two decimals followed by the notation's Unit. With mid 0, min -10, max 10, offset 0 and
        /// height 0.25, the top label reads 10.00 followed by the unit.
        /// </summary>
        private string convert(
            DeviceParameter deviceParameter, AnalogValueNotation analogValueNotation,
            double percentageOffset, double divisionPercentageHeight, bool topValue)
        {
            double max = double.Parse(analogValueNotation.ConvertToString(+16384L));
            double min = double.Parse(analogValueNotation.ConvertToString(-16384L));
            double mid = analogValueNotation.ConvertToDouble(0);

            // Applies the same mid shift as the chart converter, so labels and plotted points use
            // the same adjusted offset and height.
            if (mid != 0d)
            {
                double zero = analogValueNotation.ConvertToDouble(+16384) - mid;

                //the factorOffset says: the y axe will be sclaed so the second analog value is the new middle/offset position
                double factorOffset = (double)mid / (double)zero;
                percentageOffset += factorOffset;
                divisionPercentageHeight += factorOffset;
            }

            double value = 0;
            if (topValue)
            {
                value = percentageOffset * -((max - min) / 2d) + 4d * (divisionPercentageHeight * (max - min) / 2d);
                value += min + (max - min) / 2d;
            }
            else
            {
                value = percentageOffset * -((max - min) / 2d) - 4d * (divisionPercentageHeight * (max - min) / 2d);
                value += min + (max - min) / 2d;
            }

            return $"{value:F2}" + analogValueNotation.Unit;
        }

        private string convert(
            DeviceParameter deviceParameter, PercentageValueNotation percentageValueNotation,
            double percentageOffset, double divisionPercentageHeight, bool topValue)
        {
            double value = 0;
            if (topValue)
            {
                value = percentageOffset * -16384d + 4d * (divisionPercentageHeight * 16384d);
            }
            else
            {
                value = percentageOffset * -16384d - 4d * (divisionPercentageHeight * 16384d);
            }

            // The value is rounded to a whole number before the notation formats it, and a percent
            // sign is appended.
            return percentageValueNotation.ConvertToString((long)Math.Round(value)) + "%";
        }

        public object? Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var channelData = values[0] as IList<KeyValuePair<double, double?>>;
                var deviceParameter = values[1] as DeviceParameter;
                var valueNotation = values[2] as ValueNotation;
                // Offset and height come from values[3] and values[4] divided by 16384. A missing
                // or wrongly typed value throws, and the catch below turns that into null.
                double offset = (double)(((SyntheticDecimalParameter)values[3]).Value / 16384m);
                double height = (double)(((SyntheticDecimalParameter)values[4]).Value / 16384m);

                if (channelData != null && deviceParameter != null && valueNotation != null)
                {
                    if (valueNotation is RawValueNotation)
                    {
                        return convert(deviceParameter, (RawValueNotation)valueNotation, offset, height, bool.Parse(parameter.ToString()));
                    }

                    if (valueNotation is HexValueNotation)
                    {
                        return convert(deviceParameter, (HexValueNotation)valueNotation, offset, height, bool.Parse(parameter.ToString()));
                    }

                    if (valueNotation is AnalogValueNotation)
                    {
                        return convert(deviceParameter, (AnalogValueNotation)valueNotation, offset, height, bool.Parse(parameter.ToString()));
                    }

                    if (valueNotation is PercentageValueNotation)
                    {
                        return convert(deviceParameter, (PercentageValueNotation)valueNotation, offset, height, bool.Parse(parameter.ToString()));
                    }

                    // Any other notation falls back to the parameter's first value notation cast
                    // to RawValueNotation. If that cast fails, or the converter parameter is not a
                    // valid bool, the exception is caught and null is returned.
                    return convert(deviceParameter, (RawValueNotation)(deviceParameter.ValueNotations[0]), offset, height, bool.Parse(parameter.ToString()));
                }
            }
            catch { }
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
