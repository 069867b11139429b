/*
 * Converts device parameter values to and from plain text, and picks the format from the concrete
 * type of the parameter bound at construction. ConvertToString prints integers without decimals
 * and doubles with two to six fraction digits. It returns strings unchanged and joins integer
 * lists with semicolons, and it returns null for any value and parameter pairing it does not
 * handle. ParseString does the reverse with invariant-culture parsing and checks numbers against
 * the range of the data type. Rejected input raises a LocalizedException, and results come back as
 * decimal for integers, double for floating values and List<long> for lists.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    using Valrolor.Common;
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    public class RawValueNotation : ValueNotation
    {
        public RawValueNotation(DeviceParameter deviceParameter) : base(deviceParameter)
        {
        }

        /// <summary>
        /// A null value returns null before the no-data check, so a missing value is never shown as
        /// "No Data". A null formatProvider makes string.Format use the current culture.
        /// </summary>
        public override string ConvertToString(object value, bool withDecoration = true, IFormatProvider formatProvider = null, bool ignoreHasNoData = false)
        {
            if (value == null)
            {
                return null;
            }

            // The no-data flag overrides every format below unless the caller passes
            // ignoreHasNoData.
            if ((this.DeviceParameter?.HasNoData ?? false) && !ignoreHasNoData)
            {
                return "No Data";
            }

            if (this.DeviceParameter is IntegerDeviceParameter && (IsInteger(value) || value is decimal))
            {
                // F0 rounds decimals to a whole number, so 12.6m becomes "13". Integer types print
                // their digits unchanged.
                return string.Format(formatProvider, "{0:F0}", value);
            }

            if (this.DeviceParameter is DoubleDeviceParameter && (IsInteger(value) || value is float || value is double || value is decimal))
            {
                // The pattern keeps at least two and at most six fraction digits. For example, 3
                // gives "3.00" and 1.23456789 gives "1.234568".
                return string.Format(formatProvider, "{0:0.00####}", value);
            }

            if (this.DeviceParameter is StringDeviceParameter && value is string)
            {
                return string.Format(formatProvider, "{0}", value);
            }

            if (this.DeviceParameter is IntegerDataBlockDeviceParameter && value is IList<long>)
            {
                // The items are joined with a bare ";", the same separator ParseString splits on.
                // For example, {1, -2, 30} gives "1;-2;30".
                return string.Join(";", (IList<long>)value);
            }

            // Any other pairing, such as a string value on an integer parameter, returns null
            // instead of throwing.
            return null;
        }

        /// <summary>
        /// The empty-string check applies only to integer and double parameters. String parameters
        /// accept "" as it is.
        /// </summary>
        public override object ParseString(string stringValue)
        {
            if (stringValue == null)
            {
                throw new ArgumentNullException();
            }

            if (this.DeviceParameter is IntegerDeviceParameter)
            {
                if (stringValue == string.Empty)
                {
                    throw new LocalizedException(new LocalizedString(() => Properties.Resources.ValueNotation_EmptyStringErrorMessage));
                }

                IntegerDeviceParameter integerDeviceParameter = this.DeviceParameter as IntegerDeviceParameter;

                // Signed types parse through long and unsigned types through ulong, so each side
                // covers its full 64-bit range.
                if (integerDeviceParameter.IsSignedDataType)
                {
                    if (!long.TryParse(stringValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out long result))
                    {
                        throw new LocalizedException(new LocalizedString(() => Properties.Resources.ValueNotation_InvalidIntegerValueErrorMessage));
                    }

                    // For example, "200" on an Integer08 parameter is above sbyte.MaxValue 127, so
                    // it fails with the parameter's signed limits. Text beyond the long range
                    // fails TryParse above and gets the invalid-integer message, not the overflow
                    // message.
                    if (((integerDeviceParameter.DataType == IntegerDataType.Integer08) && (result < sbyte.MinValue || result > sbyte.MaxValue)) ||
                        ((integerDeviceParameter.DataType == IntegerDataType.Integer16) && (result < short.MinValue || result > short.MaxValue)) ||
                        ((integerDeviceParameter.DataType == IntegerDataType.Integer32) && (result < int.MinValue || result > int.MaxValue)) ||
                        ((integerDeviceParameter.DataType == IntegerDataType.Integer64) && (result < long.MinValue || result > long.MaxValue)))
                    {
                        throw new LocalizedException(new LocalizedString(() => Properties.Resources.ValueNotation_OverflowExceptionMessage, ((IntegerDeviceParameter)this.DeviceParameter).SignedMinValue, ((IntegerDeviceParameter)this.DeviceParameter).SignedMaxValue));
                    }

                    // Both signed and unsigned paths return a boxed decimal.
                    return (decimal)result;
                }

                // ulong parsing rejects a minus sign, so "-1" on an unsigned parameter gives the
                // invalid-integer message, not the overflow message.
                if (!ulong.TryParse(stringValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out ulong result2))
                {
                    throw new LocalizedException(new LocalizedString(() => Properties.Resources.ValueNotation_InvalidIntegerValueErrorMessage));
                }

                if (((integerDeviceParameter.DataType == IntegerDataType.Unsigned08) && (result2 < byte.MinValue || result2 > byte.MaxValue)) ||
                    ((integerDeviceParameter.DataType == IntegerDataType.Unsigned16) && (result2 < ushort.MinValue || result2 > ushort.MaxValue)) ||
                    ((integerDeviceParameter.DataType == IntegerDataType.Unsigned32) && (result2 < uint.MinValue || result2 > uint.MaxValue)) ||
                    ((integerDeviceParameter.DataType == IntegerDataType.Unsigned64) && (result2 < ulong.MinValue || result2 > ulong.MaxValue)))
                {
                    throw new LocalizedException(new LocalizedString(() => Properties.Resources.ValueNotation_OverflowExceptionMessage, ((IntegerDeviceParameter)this.DeviceParameter).UnsignedMinValue, ((IntegerDeviceParameter)this.DeviceParameter).UnsignedMaxValue));
                }

                return (decimal)result2;
            }

            if (this.DeviceParameter is DoubleDeviceParameter)
            {
                if (stringValue == string.Empty)
                {
                    throw new LocalizedException(new LocalizedString(() => Properties.Resources.ValueNotation_EmptyStringErrorMessage));
                }

                // The separators are normalized before parsing, so "1.234,5" and "1,234.5" both
                // parse as 1234.5. NumberStyles.Float also allows exponents and surrounding
                // whitespace.
                if (!double.TryParse(GetInvariantDoubleString(stringValue), NumberStyles.Float, CultureInfo.InvariantCulture, out double result3))
                {
                    throw new LocalizedException(new LocalizedString(() => Properties.Resources.ValueNotation_InvalidDoubleValueErrorMessage));
                }

                // The check uses the float range even though a double is returned; "1e39" exceeds
                // float.MaxValue of about 3.4e38. The error message quotes the parameter's own
                // MinValue and MaxValue.
                if (result3 < float.MinValue || result3 > float.MaxValue)
                {
                    throw new LocalizedException(new LocalizedString(() => Properties.Resources.ValueNotation_OverflowExceptionMessage, ((DoubleDeviceParameter)this.DeviceParameter).MinValue, ((DoubleDeviceParameter)this.DeviceParameter).MaxValue));
                }

                return result3;
            }

            if (this.DeviceParameter is StringDeviceParameter)
            {
                return stringValue;
            }

            if (this.DeviceParameter is IntegerDataBlockDeviceParameter)
            {
                List<long> result4 = new List<long>();

                // Every segment must parse. An empty string or a trailing ";" as in "1;2;"
                // produces an empty segment and is rejected, while "1; 2" gives [1, 2] because
                // whitespace is allowed.
                foreach (var s in stringValue.Split(';'))
                {
                    long x;
                    if (!long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out x))
                    {
                        throw new LocalizedException(new LocalizedString(() => Properties.Resources.ValueNotation_InvalidIntegerListValueErrorMessage));
                    }

                    result4.Add(x);
                }

                return result4;
            }
            
            // A parameter of any other type yields null.
            return null;
        }

        /// <summary>
        /// The only state is the bound parameter, so a clone is a new instance bound to the given
        /// parameter.
        /// </summary>
        public override IValueNotation Clone(DeviceParameter deviceParameter)
        {
            return new RawValueNotation(deviceParameter);
        }
    }
}
