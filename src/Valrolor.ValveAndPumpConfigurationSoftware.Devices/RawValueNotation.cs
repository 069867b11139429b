/*
 * Formats and parses device parameter values in their plain form, choosing the rule by the runtime
 * type of the attached DeviceParameter. ConvertToString turns a value into text: integers with no
 * decimals, doubles with two to six decimals, strings unchanged, and integer data blocks as a
 * semicolon-joined list. ParseString reverses this. It checks for empty text, then syntax, then
 * the range of the parameter's integer data type or of a single-precision float, and reports
 * failures as LocalizedException with a resource message. Clone builds a new notation bound to
 * another parameter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    /// <summary>
    /// Value notation for users to define a parameter.
    /// </summary>
    public class RawValueNotation : ValueNotation
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="RawValueNotation"/> class.
        /// </summary>
        /// <param name="deviceParameter">The device parameter.</param>
        public RawValueNotation(DeviceParameter deviceParameter)
            : base(deviceParameter)
        {
        }

        #endregion

        #region Methods
        
        /// <summary>
        /// Converts a interger, double, string or a list of interger support by the notation.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="withDecoration">If true, the string contains the notation.</param>
        /// <param name="formatProvider">A format provider.</param>
        /// <param name="ignoreHasNoData">If value is true, this method return a string representation even HasNoData is true.</param>
        /// <returns>A format value as a string.</returns>
        public override string ConvertToString(object value, bool withDecoration = true, IFormatProvider formatProvider = null, bool ignoreHasNoData = false)
        {
            // A null value yields null before the no-data check, so null wins even when HasNoData
            // is set.
            if (value == null)
                return null;
            // A null DeviceParameter counts as having data. "No Data" is returned only when the
            // parameter reports no data and the caller has not asked to ignore that.
            if ((DeviceParameter?.HasNoData ?? false) && !ignoreHasNoData)
                return "No Data";

            // Decimal is accepted because ParseString returns integer values as decimal. "F0"
            // rounds to zero decimals, so a decimal 12.6 becomes "13".
            if (DeviceParameter is IntegerDeviceParameter && (IsInteger(value) || value is decimal)) return string.Format(formatProvider, "{0:F0}", value);
            // "0.00####" keeps at least two and at most six decimals: 1.5 gives "1.50", 0.1234567
            // gives "0.123457", and an integer 3 gives "3.00".
            if (DeviceParameter is DoubleDeviceParameter && (IsInteger(value) || value is float || value is double || value is decimal)) return string.Format(formatProvider, "{0:0.00####}", value);
            // Strings pass through unchanged; any other value type on a string parameter falls
            // through to the null result.
            if (DeviceParameter is StringDeviceParameter && value is string) return string.Format(formatProvider, "{0}", value);
            // Elements are joined with ';', the separator ParseString splits on, so {1, -2, 3}
            // becomes "1;-2;3" and an empty list becomes "".
            if (DeviceParameter is IntegerDataBlockDeviceParameter && value is IList<long>) return string.Join(";", (IList<long>)value);
            // Any combination of parameter type and value type not matched above yields null
            // instead of an exception.
            return null;
        }

        /// <summary>
        /// Parses the string value.
        /// </summary>
        /// <param name="stringValue">The string value.</param>
        /// <returns>The parsed object.</returns>
        /// <exception cref="System.ArgumentNullException">if stringValue is null.</exception>
        /// <exception cref="LocalizedException">if string can not parse to object.</exception>
        public override object ParseString(string stringValue)
        {
            // Null is rejected outright, while the empty string is handled per parameter type
            // below.
            if (stringValue == null)
                throw new ArgumentNullException();

            if (DeviceParameter is IntegerDeviceParameter)
            {
                IntegerDeviceParameter integerDeviceParameter = DeviceParameter as IntegerDeviceParameter;

                // Empty text gets its own message rather than the invalid-integer one.
                if (stringValue == string.Empty)
                    throw new LocalizedException(new LocalizedString(() => Resources.ValueNotation_EmptyStringErrorMessage));

                if (integerDeviceParameter.IsSignedDataType)
                {
                    long longValue;
                    // NumberStyles.Integer with the invariant culture allows surrounding white
                    // space and a leading sign but no thousands separators or decimal point, so "
                    // -5 " parses while "1,000" and "1.0" fail. Text outside the long range also
                    // fails here, giving the invalid-integer message instead of the overflow one.
                    if (!long.TryParse(stringValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out longValue))
                        throw new LocalizedException(new LocalizedString(() => Resources.ValueNotation_InvalidIntegerValueErrorMessage));

                    // Each data type is checked against its own width: for Integer08, 200 is above
                    // 127 and throws. The message shows the parameter's SignedMinValue and
                    // SignedMaxValue.
                    if (integerDeviceParameter.DataType == IntegerDataType.Integer08 && (longValue < SByte.MinValue || longValue > SByte.MaxValue))
                        throw new LocalizedException(new LocalizedString(() => Resources.ValueNotation_OverflowExceptionMessage, ((IntegerDeviceParameter)DeviceParameter).SignedMinValue, ((IntegerDeviceParameter)DeviceParameter).SignedMaxValue));
                    if (integerDeviceParameter.DataType == IntegerDataType.Integer16 && (longValue < Int16.MinValue || longValue > Int16.MaxValue))
                        throw new LocalizedException(new LocalizedString(() => Resources.ValueNotation_OverflowExceptionMessage, ((IntegerDeviceParameter)DeviceParameter).SignedMinValue, ((IntegerDeviceParameter)DeviceParameter).SignedMaxValue));
                    if (integerDeviceParameter.DataType == IntegerDataType.Integer32 && (longValue < Int32.MinValue || longValue > Int32.MaxValue))
                        throw new LocalizedException(new LocalizedString(() => Resources.ValueNotation_OverflowExceptionMessage, ((IntegerDeviceParameter)DeviceParameter).SignedMinValue, ((IntegerDeviceParameter)DeviceParameter).SignedMaxValue));
                    if (integerDeviceParameter.DataType == IntegerDataType.Integer64 && (longValue < Int64.MinValue || longValue > Int64.MaxValue))
                        throw new LocalizedException(new LocalizedString(() => Resources.ValueNotation_OverflowExceptionMessage, ((IntegerDeviceParameter)DeviceParameter).SignedMinValue, ((IntegerDeviceParameter)DeviceParameter).SignedMaxValue));

                    // The result is boxed as decimal, which ConvertToString accepts for integer
                    // parameters.
                    return (decimal)longValue;
                }
                else
                {
                    ulong ulongValue;
                    // Negative text such as "-1" fails the unsigned parse and gives the
                    // invalid-integer message.
                    if (!ulong.TryParse(stringValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out ulongValue))
                        throw new LocalizedException(new LocalizedString(() => Resources.ValueNotation_InvalidIntegerValueErrorMessage));

                    // For Unsigned08, 256 is above 255 and throws. The message shows
                    // UnsignedMinValue and UnsignedMaxValue.
                    if (integerDeviceParameter.DataType == IntegerDataType.Unsigned08 && (ulongValue < Byte.MinValue || ulongValue > Byte.MaxValue))
                        throw new LocalizedException(new LocalizedString(() => Resources.ValueNotation_OverflowExceptionMessage, ((IntegerDeviceParameter)DeviceParameter).UnsignedMinValue, ((IntegerDeviceParameter)DeviceParameter).UnsignedMaxValue));
                    if (integerDeviceParameter.DataType == IntegerDataType.Unsigned16 && (ulongValue < UInt16.MinValue || ulongValue > UInt16.MaxValue))
                        throw new LocalizedException(new LocalizedString(() => Resources.ValueNotation_OverflowExceptionMessage, ((IntegerDeviceParameter)DeviceParameter).UnsignedMinValue, ((IntegerDeviceParameter)DeviceParameter).UnsignedMaxValue));
                    if (integerDeviceParameter.DataType == IntegerDataType.Unsigned32 && (ulongValue < UInt32.MinValue || ulongValue > UInt32.MaxValue))
                        throw new LocalizedException(new LocalizedString(() => Resources.ValueNotation_OverflowExceptionMessage, ((IntegerDeviceParameter)DeviceParameter).UnsignedMinValue, ((IntegerDeviceParameter)DeviceParameter).UnsignedMaxValue));
                    if (integerDeviceParameter.DataType == IntegerDataType.Unsigned64 && (ulongValue < UInt64.MinValue || ulongValue > UInt64.MaxValue))
                        throw new LocalizedException(new LocalizedString(() => Resources.ValueNotation_OverflowExceptionMessage, ((IntegerDeviceParameter)DeviceParameter).UnsignedMinValue, ((IntegerDeviceParameter)DeviceParameter).UnsignedMaxValue));

                    // A decimal holds every ulong exactly, so even UInt64.MaxValue survives the
                    // cast.
                    return (decimal)ulongValue;
                }
            }
            else if (DeviceParameter is DoubleDeviceParameter)
            {
                if (stringValue == string.Empty)
                    throw new LocalizedException(new LocalizedString(() => Resources.ValueNotation_EmptyStringErrorMessage));

                Double doubleValue;
                // The text first passes through GetInvariantDoubleString. It is then parsed with
                // NumberStyles.Float, which accepts surrounding white space, a leading sign, a '.'
                // decimal point and an exponent such as "1e3", but no thousands separators.
                if (!Double.TryParse(GetInvariantDoubleString(stringValue), NumberStyles.Float, CultureInfo.InvariantCulture, out doubleValue))
                    throw new LocalizedException(new LocalizedString(() => Resources.ValueNotation_InvalidDoubleValueErrorMessage));

                // The value must fit a single-precision float: "1e39" parses as a double but
                // exceeds Single.MaxValue (about 3.4e38) and throws. The message carries the
                // parameter's MinValue and MaxValue.
                if (doubleValue < Single.MinValue || doubleValue > Single.MaxValue)
                    throw new LocalizedException(new LocalizedString(() => Resources.ValueNotation_OverflowExceptionMessage, ((DoubleDeviceParameter)DeviceParameter).MinValue, ((DoubleDeviceParameter)DeviceParameter).MaxValue));

                // Unlike the integer branch, the result is a boxed double; ConvertToString accepts
                // either.
                return doubleValue;
            }
            else if (DeviceParameter is StringDeviceParameter)
                return stringValue;
            else if (DeviceParameter is IntegerDataBlockDeviceParameter)
            {
                List<long> list = new List<long>();
                // Empty text splits into one empty item that fails to parse, so an empty block is
                // rejected, and so is "1;;2". Spaces around items are allowed, so "1; 2" gives {1,
                // 2}.
                foreach (string item in stringValue.Split(';'))
                {
                    long value;
                    if (!long.TryParse(item, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                        throw new LocalizedException(new LocalizedString(() => Resources.ValueNotation_InvalidIntegerListValueErrorMessage));
                    list.Add(value);
                }
                // A List<long> is an IList<long>, so ConvertToString can turn the result back into
                // the same text.
                return list;
            }
            // Parameter types not handled above parse to null.
            return null;
        }

        /// <summary>
        /// Clone the value notation. 
        /// </summary>
        /// <param name="deviceParameter">The device parameter.</param>
        /// <returns>A value notation for the raw value</returns>
        public override IValueNotation Clone(DeviceParameter deviceParameter)
        {
            // The clone shares nothing with this instance except its type; it is bound only to the
            // given parameter.
            return new RawValueNotation(deviceParameter);
        }
        
        #endregion
    }
}
