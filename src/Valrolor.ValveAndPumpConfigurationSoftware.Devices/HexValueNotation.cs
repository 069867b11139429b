/*
 * Converts device values to hex text and back, choosing the conversion by the runtime type of the
 * device parameter: integers as the bytes of their data type, doubles as the bytes of a float,
 * strings as the bytes of their visible characters, and integer data blocks as a ';'-separated
 * list of elements. ParseString strips prefixes and normalises the digits, turns them into bytes
 * with convertToBytes, checks the byte count against the parameter and rebuilds the value through
 * ByteConverter. ConvertToString returns null for a parameter or value type it does not handle.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Properties;
    using Valrolor.Common;

    public class HexValueNotation : ValueNotation
    {
        public HexValueNotation(DeviceParameter deviceParameter)
            : base(deviceParameter)
        {
        }

        public override string ConvertToString(object value, bool withDecoration = true, IFormatProvider formatProvider = null, bool ignoreHasNoData = false)
        {
            string strValue = null;

            if (value == null)
            {
                return strValue;
            }

            if ((this.DeviceParameter?.HasNoData ?? false) && !ignoreHasNoData)
            {
                return "No Data";
            }

            // Integers are laid out in their data type's bytes in big-endian order, each byte as
            // two hex digits; IsSigned chooses between long.Parse with FromInt and ulong.Parse
            // with FromUInt, so unsigned values above long.MaxValue are still accepted.
            if (this.DeviceParameter is IntegerDeviceParameter)
            {
                if (ValueNotation.IsInteger(value) || value is decimal)
                {
                    if (ValueNotation.IsSigned(value))
                    {
                        strValue = (withDecoration ? "0x" : null) +
                           string.Join(string.Empty, ByteConverter.FromInt(long.Parse(value.ToString()), ((IntegerDeviceParameter)this.DeviceParameter).DataType, ByteOrder.BigEndian).Select(x => string.Format("{0:X2}", x)));
                    }
                    else
                    {
                        strValue = (withDecoration ? "0x" : null) +
                                   string.Join(string.Empty, ByteConverter.FromUInt(ulong.Parse(value.ToString()), ((IntegerDeviceParameter)this.DeviceParameter).DataType, ByteOrder.BigEndian).Select(x => string.Format("{0:X2}", x)));
                    }

                    return strValue;
                }
            }

            // A double parameter is shown as the bytes of the value narrowed to float, so
            // precision beyond single precision is lost in the hex text.
            if (this.DeviceParameter is DoubleDeviceParameter)
            {
                if (ValueNotation.IsInteger(value) || value is float || value is double || value is decimal)
                {
                    float fValue = value is float ?
                        (float)value :
                        Convert.ToSingle(value);

                    IEnumerable<string> hex = ByteConverter.FromFloat(fValue, ByteOrder.BigEndian).Select(x => string.Format("{0:X2}", x));
                    strValue = (withDecoration ? "0x" : null) +
                        string.Join(string.Empty, hex);

                    return strValue;
                }
            }

            if (this.DeviceParameter is StringDeviceParameter &&
                value is string)
            {
                strValue = (withDecoration ? "0x" : null) +
                    string.Join(string.Empty, ByteConverter.FromVisibleString(value.ToString(), ByteOrder.BigEndian).Select(x => string.Format("{0:X2}", x)));

                return strValue;
            }

            // Each block element gets its own 0x prefix and at least two digits, joined by ';'; a
            // negative element prints as the 16-digit two's complement of the long, as the X
            // format does for negative integers.
            if (this.DeviceParameter is IntegerDataBlockDeviceParameter)
            {
                if (value is IList<long>)
                {
                    strValue = string.Join(";", (value as IList<long>).Select(x => (withDecoration ? "0x" : null) +
                                                                                   string.Format("{0:X2}", x)));
                    return strValue;
                }
            }

            return null;
        }

        public override object ParseString(string stringValue)
        {
            if (stringValue == null)
            {
                throw new ArgumentNullException();
            }

            // Every "0x" is removed, not only a leading one. Leading zeros are trimmed so padded
            // input does not count as extra bytes, except for data blocks, whose element
            // boundaries depend on every digit.
            string hexProcessed = stringValue.Replace("0x", string.Empty);
            if (!(this.DeviceParameter is IntegerDataBlockDeviceParameter))
            {
                hexProcessed = hexProcessed.TrimStart('0');
            }
            // A list in the ';'-separated form ConvertToString shows: each item is padded to the
            // digits of one element, so the joined digits keep the element boundaries.
            else if (hexProcessed.Contains(";"))
            {
                // Example: for a data type with two bytes per element, "0x1;0x20" becomes "1;20",
                // then "0001" + "0020", read below as the elements 1 and 32.
                hexProcessed = string.Join(string.Empty, hexProcessed.Split(';').Select(x => x.PadLeft(2 * ByteConverter.FromInt(0, ((IntegerDataBlockDeviceParameter)this.DeviceParameter).DataType).Count, '0')));
            }
            // Input made only of zeros and prefixes, such as "0x00", is trimmed to nothing and
            // restored to "0" so it parses to zero; an empty input stays empty and gives an empty
            // byte list.
            if (hexProcessed.Length == 0 && stringValue.Length > 0)
            {
                hexProcessed = "0";
            }

            IList<byte> bytes = convertToBytes(hexProcessed);

            if (bytes == null)
            {
                throw new LocalizedException(
                    new LocalizedString(() => Valrolor.ValveAndPumpConfigurationSoftware.Devices.Properties.Resources.HexValueNotation_InvalidHexValueErrorMessage));
            }

            if (this.DeviceParameter is IntegerDeviceParameter intDeviceParameter)
            {
                // This check comes after the byte conversion because an empty string turns into an
                // empty byte list, not null, and so passes the invalid hex check.
                if (stringValue == string.Empty)
                {
                    throw new LocalizedException(
                        new LocalizedString(() => Valrolor.ValveAndPumpConfigurationSoftware.Devices.Properties.Resources.ValueNotation_EmptyStringErrorMessage));
                }

                // Each width refuses more bytes than the type holds; as leading zeros were
                // trimmed, "0x0012" still fits an 8-bit type. The overflow message gets hex
                // placeholders sized for the type, filled with the parameter's limits.
                if (intDeviceParameter.DataType == IntegerDataType.Integer08
                    || intDeviceParameter.DataType == IntegerDataType.Unsigned08)
                {
                    if (bytes.Count > 1)
                    {
                        throw new LocalizedException(
                            new LocalizedString(() => Valrolor.ValveAndPumpConfigurationSoftware.Devices.Properties.Resources.ValueNotation_OverflowExceptionMessage.Replace("{0}", "0x{0:X2}").Replace("{1}", "0x{1:X2}"),
                                        ((IntegerDeviceParameter)this.DeviceParameter).MinValue,
                                        ((IntegerDeviceParameter)this.DeviceParameter).MaxValue));
                    }
                }

                if (intDeviceParameter.DataType == IntegerDataType.Integer16
                    || intDeviceParameter.DataType == IntegerDataType.Unsigned16)
                {
                    if (bytes.Count > 2)
                    {
                        throw new LocalizedException(
                            new LocalizedString(() => Valrolor.ValveAndPumpConfigurationSoftware.Devices.Properties.Resources.ValueNotation_OverflowExceptionMessage.Replace("{0}", "0x{0:X4}").Replace("{1}", "0x{1:X4}"),
                                        ((IntegerDeviceParameter)this.DeviceParameter).MinValue,
                                        ((IntegerDeviceParameter)this.DeviceParameter).MaxValue));
                    }
                }

                if (intDeviceParameter.DataType == IntegerDataType.Integer32
                    || intDeviceParameter.DataType == IntegerDataType.Unsigned32)
                {
                    if (bytes.Count > 4)
                    {
                        throw new LocalizedException(
                            new LocalizedString(() => Valrolor.ValveAndPumpConfigurationSoftware.Devices.Properties.Resources.ValueNotation_OverflowExceptionMessage.Replace("{0}", "0x{0:X8}").Replace("{1}", "0x{1:X8}"),
                                        ((IntegerDeviceParameter)this.DeviceParameter).MinValue,
                                        ((IntegerDeviceParameter)this.DeviceParameter).MaxValue));
                    }
                }

                if (intDeviceParameter.DataType == IntegerDataType.Integer64)
                {
                    if (bytes.Count > 8)
                    {
                        throw new LocalizedException(
                            new LocalizedString(() => Valrolor.ValveAndPumpConfigurationSoftware.Devices.Properties.Resources.ValueNotation_OverflowExceptionMessage.Replace("{0}", "0x{0:X8}").Replace("{1}", "0x{1:X8}"),
                                        ((IntegerDeviceParameter)this.DeviceParameter).MinValue,
                                        ((IntegerDeviceParameter)this.DeviceParameter).MaxValue));
                    }
                }

                // Unsigned64 fills the message with UnsignedMinValue and UnsignedMaxValue instead
                // of the signed limits.
                if (intDeviceParameter.DataType == IntegerDataType.Unsigned64)
                {
                    if (bytes.Count > 8)
                    {
                        throw new LocalizedException(
                            new LocalizedString(() => Valrolor.ValveAndPumpConfigurationSoftware.Devices.Properties.Resources.ValueNotation_OverflowExceptionMessage.Replace("{0}", "0x{0:X8}").Replace("{1}", "0x{1:X8}"),
                                        ((IntegerDeviceParameter)this.DeviceParameter).UnsignedMinValue,
                                        ((IntegerDeviceParameter)this.DeviceParameter).UnsignedMaxValue));
                    }
                }

                // The bytes are read back big-endian, matching ConvertToString, and both signed
                // and unsigned results are returned as decimal.
                if (intDeviceParameter.IsSignedDataType)
                {
                    return (decimal)ByteConverter.ToInt(bytes, intDeviceParameter.DataType, ByteOrder.BigEndian).Value;
                }

                return (decimal)ByteConverter.ToUInt(bytes, intDeviceParameter.DataType, ByteOrder.BigEndian).Value;
            }

            if (this.DeviceParameter is DoubleDeviceParameter doubleDeviceParameter)
            {
                if (stringValue == string.Empty)
                {
                    throw new LocalizedException(
                        new LocalizedString(() => Valrolor.ValveAndPumpConfigurationSoftware.Devices.Properties.Resources.ValueNotation_EmptyStringErrorMessage));
                }

                // At most four bytes are allowed, and the float read from them is widened to
                // double.
                if (bytes.Count > 4)
                {
                    throw new LocalizedException(
                        new LocalizedString(() => Valrolor.ValveAndPumpConfigurationSoftware.Devices.Properties.Resources.ValueNotation_OverflowExceptionMessage,
                                                doubleDeviceParameter.MinValue,
                                                doubleDeviceParameter.MaxValue));
                }

                return (double)ByteConverter.ToFloat(bytes, ByteOrder.BigEndian).Value;
            }

            // Strings get neither an empty check nor a byte count check.
            if (this.DeviceParameter is StringDeviceParameter)
            {
                return ByteConverter.ToVisibleString(bytes, ByteOrder.BigEndian);
            }

            if (this.DeviceParameter is IntegerDataBlockDeviceParameter dataBlockDeviceParameter)
            {
                List<long> parameterList = new List<long>();

                int counter = ByteConverter.FromInt(0, dataBlockDeviceParameter.DataType, ByteOrder.LittleEndian).Count; // Count Bytes per Int
                // Consumes the bytes one element at a time; any chunk that ToInt rejects with null
                // stops parsing with the invalid list error, so no partial list is returned.
                while (bytes.Count > 0)
                {
                    long? intValue = ByteConverter.ToInt(bytes.Take(counter).ToList(), dataBlockDeviceParameter.DataType, ByteOrder.BigEndian);
                    if (intValue != null)
                    {
                        parameterList.Add(intValue.Value);
                    }
                    else
                    {
                        throw new LocalizedException(
                            new LocalizedString(() => Valrolor.ValveAndPumpConfigurationSoftware.Devices.Properties.Resources.ValueNotation_InvalidIntegerListValueErrorMessage));
                    }

                    bytes = bytes.Skip(counter).ToList();
                }

                return parameterList;
            }

            return null;
        }

        public override IValueNotation Clone(DeviceParameter deviceParameter)
        {
            return new HexValueNotation(deviceParameter);
        }

        /// <summary>
        /// Reads two digits per byte from the left; an odd length gets a leading zero so the pairs
        /// align to the right, e.g. "123" becomes "0123" and the bytes 0x01, 0x23. Any pair that is
        /// not hex makes the whole result null, which ParseString reports as an invalid hex value.
        /// </summary>
        private static IList<byte> convertToBytes(string stringValue)
        {
            List<byte> bytes = new List<byte>();
            // '#' characters are dropped wherever they appear, before the length is checked for
            // pairing.
            string tmpString = stringValue.Replace("#", string.Empty);
            if ((tmpString.Length % 2) != 0)
            {
                tmpString = "0" + tmpString;
            }

            while (tmpString != string.Empty)
            {
                byte b;
                if (byte.TryParse(
                        tmpString.Length >= 2 ?
                            tmpString.Substring(0, 2) :
                            tmpString,
                        NumberStyles.HexNumber,
                        Thread.CurrentThread.CurrentCulture,
                        out b))
                {
                    bytes.Add(b);
                }
                else
                {
                    return null;
                }

                tmpString = tmpString.Length >= 2 ? tmpString.Substring(2) : string.Empty;
            }

            return bytes;
        }
    }
}
