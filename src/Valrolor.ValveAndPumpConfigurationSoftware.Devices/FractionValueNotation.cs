/*
 * Shows an integer device value as a fraction and reads one back, using the upper bit half of the
 * stored integer as the numerator and the lower half as the denominator. ConvertToString takes the
 * halves from getNumerator and getDenominator, whose masks and signed casts depend on the
 * parameter's IntegerDataType. ParseString splits the text at '/' and lets getValue check both
 * parts and pack them with the same layout. Only an IntegerDeviceParameter is handled; with any
 * other parameter both directions return null.
 */
using System;
using System.Globalization;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public class FractionValueNotation : ValueNotation
    {
        public FractionValueNotation(IntegerDeviceParameter deviceParameter)
            : base(deviceParameter)
        {
        }

        public override string ConvertToString(object value, bool withDecoration = true, IFormatProvider formatProvider = null, bool ignoreHasNoData = false)
        {
            if (value == null)
            {
                return null;
            }

            // "No Data" wins over any value unless the caller passes ignoreHasNoData; a missing
            // parameter counts as having data.
            if ((this.DeviceParameter?.HasNoData ?? false) && !ignoreHasNoData)
            {
                return "No Data";
            }

            if (this.DeviceParameter is IntegerDeviceParameter)
            {
                if (ValueNotation.IsInteger(value) || value is decimal)
                {
                    decimal dValue = decimal.Parse(value.ToString());
                    // Each part is right-aligned in six characters, e.g. an Unsigned08 value of 53
                    // (0x35) gives numerator 3 and denominator 5, shown as "     3 /      5" with
                    // decoration and "     3/     5" without.
                    return string.Format(
                        withDecoration
                            ? "{0,6} / {1,6}"
                            : "{0,6}/{1,6}",
                        this.getNumerator(dValue),
                        this.getDenominator(dValue));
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

            if (this.DeviceParameter is IntegerDeviceParameter)
            {
                if (stringValue == string.Empty)
                {
                    throw new LocalizedException(
                        new LocalizedString(() => Valrolor.ValveAndPumpConfigurationSoftware.Devices.Properties.Resources.ValueNotation_EmptyStringErrorMessage));
                }

                // Text without '/' returns null rather than an error, and with several slashes
                // only the first two parts count; the padded ConvertToString output reads back
                // because integer parsing with NumberStyles.Integer accepts surrounding spaces.
                if (stringValue.Contains("/"))
                {
                    return this.getValue(
                        stringValue.Split('/')[0],
                        stringValue.Split('/')[1]);
                }
            }

            return null;
        }

        public override IValueNotation Clone(DeviceParameter deviceParameter)
        {
            // A parameter that is not an IntegerDeviceParameter is passed on as null.
            return new FractionValueNotation(deviceParameter as IntegerDeviceParameter);
        }

        private decimal getNumerator(decimal value)
        {
            // 8-bit types use the high nibble read without sign; 16- and 32-bit types cast the
            // upper byte or word to sbyte or short so it comes back signed, e.g. an Integer16
            // value 65282 (0xFF02) has upper byte 0xFF, read as -1. Any other data type yields 0.
            switch (((IntegerDeviceParameter)this.DeviceParameter).DataType)
            {
                case IntegerDataType.Unsigned08:
                case IntegerDataType.Integer08:
                    return (decimal)(((long)value & 0xF0) >> 4);

                case IntegerDataType.Unsigned16:
                case IntegerDataType.Integer16:
                    return (decimal)(sbyte)(((long)value & 0xFF00) >> 8);

                case IntegerDataType.Unsigned32:
                case IntegerDataType.Integer32:
                    return (decimal)(short)(((long)value & 0xFFFF0000) >> 16);

                case IntegerDataType.Unsigned64:
                case IntegerDataType.Integer64:
                    // The arithmetic shift of the raw bits by 32, truncated to int, keeps the sign
                    // of the upper half.
                    return (decimal)(int)(toBits(value) >> 32);
            }

            return decimal.Zero;
        }

        private decimal getDenominator(decimal value)
        {
            // Mirrors getNumerator for the lower half: the 0x0F nibble unsigned, the low byte as
            // sbyte, the low word as short and the low 32 bits as int, so 65282 (0xFF02) for
            // Integer16 gives 2.
            switch (((IntegerDeviceParameter)this.DeviceParameter).DataType)
            {
                case IntegerDataType.Unsigned08:
                case IntegerDataType.Integer08:
                    return (decimal)((long)value & 0x0F);

                case IntegerDataType.Unsigned16:
                case IntegerDataType.Integer16:
                    return (decimal)(sbyte)((long)value & 0xFF);

                case IntegerDataType.Unsigned32:
                case IntegerDataType.Integer32:
                    return (decimal)(short)((long)value & 0xFFFF);

                case IntegerDataType.Unsigned64:
                case IntegerDataType.Integer64:
                    return (decimal)(int)(toBits(value) & 0xFFFFFFFF);
            }

            return decimal.Zero;
        }

        /// <summary>
        /// Negative values cast directly, while non-negative ones go through ulong so values above
        /// long.MaxValue, as an Unsigned64 can hold, wrap to the matching negative long instead of
        /// throwing OverflowException.
        /// </summary>
        private static long toBits(decimal value)
        {
            return value < 0 ? (long)value : unchecked((long)(ulong)value);
        }

        private object getValue(string numeratorValue, string denominatorValue)
        {
            // A part that is not an integer yields null rather than an error; a zero denominator
            // is refused before any range check.
            if (!long.TryParse(numeratorValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out long nValue))
            {
                return null;
            }

            if (!long.TryParse(denominatorValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out long dValue))
            {
                return null;
            }

            if (dValue == 0)
            {
                throw new LocalizedException(
                    new LocalizedString(() => Valrolor.ValveAndPumpConfigurationSoftware.Devices.Properties.Resources.FractionValueNotation_DenominatorZeroErrorMessage));
            }

            switch (((IntegerDeviceParameter)this.DeviceParameter).DataType)
            {
                case IntegerDataType.Unsigned08:
                case IntegerDataType.Integer08:
                    // Both parts must fit in their nibble (0..15, read back without sign), so
                    // 17/1 or 1/16 is refused instead of being masked to another value.
                    if (nValue < 0 || nValue > 0x0F || dValue < 0 || dValue > 0x0F)
                    {
                        throw new LocalizedException(
                            new LocalizedString(() => Valrolor.ValveAndPumpConfigurationSoftware.Devices.Properties.Resources.FractionValueNotation_ValueOutOfRangeErrorMessage));
                    }

                    // Packs the numerator into the high nibble, e.g. "3/5" gives (3 << 4) | 5 = 53
                    // (0x35).
                    return (decimal)(((nValue << 4) | (dValue & 0x0F)) & 0xFF);

                case IntegerDataType.Unsigned16:
                case IntegerDataType.Integer16:
                    // Both parts must fit in a signed byte, as they are read back.
                    if (nValue < sbyte.MinValue || nValue > sbyte.MaxValue || dValue < sbyte.MinValue || dValue > sbyte.MaxValue)
                    {
                        throw new LocalizedException(
                            new LocalizedString(() => Valrolor.ValveAndPumpConfigurationSoftware.Devices.Properties.Resources.FractionValueNotation_ValueOutOfRangeErrorMessage));
                    }

                    // A negative numerator fills the upper bits and the mask keeps 16 bits, so
                    // "-1/2" gives (-256 | 2) & 0xFFFF = 65282 (0xFF02), which getNumerator reads
                    // back as -1.
                    return (decimal)(((nValue << 8) | (dValue & 0xFF)) & 0xFFFF);

                case IntegerDataType.Unsigned32:
                case IntegerDataType.Integer32:
                    // The range is checked by parsing the texts again as short, while the long
                    // values nValue and dValue are what get packed.
                    if (!short.TryParse(numeratorValue, out short nShortValue) ||
                        !short.TryParse(denominatorValue, out short dShortValue))
                    {
                        throw new LocalizedException(
                            new LocalizedString(() => Valrolor.ValveAndPumpConfigurationSoftware.Devices.Properties.Resources.FractionValueNotation_ValueOutOfRangeErrorMessage));
                    }

                    return (decimal)(((nValue << 16) | (dValue & 0xFFFF)) & 0xFFFFFFFF);

                case IntegerDataType.Unsigned64:
                case IntegerDataType.Integer64:
                    if (!int.TryParse(numeratorValue, out int nIntValue) ||
                        !int.TryParse(denominatorValue, out int dIntValue))
                    {
                        throw new LocalizedException(
                            new LocalizedString(() => Valrolor.ValveAndPumpConfigurationSoftware.Devices.Properties.Resources.FractionValueNotation_ValueOutOfRangeErrorMessage));
                    }

                    // Without a final mask a negative numerator leaves a negative result, whose
                    // bits toBits passes through unchanged.
                    return (decimal)((nValue << 32) | (dValue & 0xFFFFFFFF));
            }

            return null;
        }
    }
}
