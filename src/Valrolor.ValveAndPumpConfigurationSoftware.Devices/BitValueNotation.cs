/*
 * Formats an integer device parameter's value as a string of bits and parses such strings back,
 * using signed or unsigned handling according to the parameter's IsSignedDataType. ConvertToString
 * takes its width from the bit count of the parameter's data type. ParseString reads characters as
 * successive bit indexes starting at 0 and returns the result as a decimal. The Values list of
 * BitValue entries is kept for callers and carried over by Clone, but neither conversion reads it.
 */
#pragma warning disable CA1062
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    using System;
    using System.Collections.Generic;
    using Common;

    /// <summary>
    /// Represents a notation of an <see cref="IntegerDeviceParameter"/> value.
    /// </summary>
    [CLSCompliant(false)]
    public class BitValueNotation : ValueNotation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BitValueNotation" /> class.
        /// </summary>
        /// <param name="deviceParameter"> The device parameter to notate.</param>
        /// <param name="values"> The possible bit values.</param>
        public BitValueNotation(IntegerDeviceParameter deviceParameter, IList<BitValue> values)
            : base(deviceParameter)
        {
            // A null list is replaced by an empty one, so Values is never null.
            this.Values = values ?? new List<BitValue>();
        }

        /// <summary>
        /// The list of possible enumeration values. There is no order-relation
        /// between the individual values. It is not a list in a mathematical sense.
        /// </summary>
        public IList<BitValue> Values { get; private set; }

        /// <inheritdoc />
        public override string ConvertToString(object value, bool withDecoration = true, IFormatProvider formatProvider = null, bool ignoreHasNoData = false)
        {
            if (value == null)
            {
                return null;
            }

            // A parameter flagged HasNoData formats as "No Data" unless the caller passes
            // ignoreHasNoData.
            if ((this.DeviceParameter?.HasNoData ?? false) && !ignoreHasNoData)
            {
                return "No Data";
            }

            if (this.DeviceParameter is IntegerDeviceParameter integerDeviceParameter)
            {
                if (IsInteger(value) || value is decimal)
                {
                    var bits = ((IntegerDeviceParameter)this.DeviceParameter).DataType.GetNumberOfBits();
                    if (integerDeviceParameter.IsSignedDataType)
                    {
                        // The value goes through its string form into long or ulong to match the
                        // parameter's signedness, then is rendered with the data type's bit count.
                        return long.Parse(value.ToString()).GetBitsAsString(bits);
                    }
                    else
                    {
                        return ulong.Parse(value.ToString()).GetBitsAsString(bits);
                    }
                }
            }

            // Reached when the parameter is not an IntegerDeviceParameter or the value is neither
            // an integer type nor a decimal.
            return null;
        }

        /// <inheritdoc />
        public override object ParseString(string stringValue)
        {
            if (stringValue == null)
            {
                // A null string throws; an empty string parses to 0.
                throw new ArgumentNullException();
            }

            if (this.DeviceParameter is IntegerDeviceParameter integerDeviceParameter)
            {
                if ((this.DeviceParameter as IntegerDeviceParameter).IsSignedDataType)
                {
                    long value = 0;
                    int idx = 0;
                    // Each '1' or '0' sets or clears the bit at idx, which grows from 0, so the
                    // first character is bit 0; for example "101" sets bits 0 and 2 and gives 5.
                    foreach (var character in stringValue)
                    {
                        switch (character)
                        {
                            case '1':
                            {
                                BitOperations.SetBit(ref value, idx++, true);
                                break;
                            }

                            case '0':
                            {
                                BitOperations.SetBit(ref value, idx++, false);
                                break;
                            }

                            default:
                            {
                                // Any other character, including spaces or a sign, makes the whole
                                // parse return null rather than throw.
                                return null;
                            }
                        }
                    }

                    return (decimal)value;
                }
                else
                {
                    ulong value = 0;
                    int idx = 0;
                    foreach (var character in stringValue)
                    {
                        switch (character)
                        {
                            case '1':
                            {
                                BitOperations.SetBit(ref value, idx++, true);
                                break;
                            }

                            case '0':
                            {
                                BitOperations.SetBit(ref value, idx++, false);
                                break;
                            }

                            default:
                            {
                                return null;
                            }
                        }
                    }

                    return (decimal)value;
                }
            }

            return null;
        }

        /// <inheritdoc />
        public override IValueNotation Clone(DeviceParameter deviceParameter)
        {
            // The clone shares this instance's Values list reference instead of copying its
            // entries.
            return new BitValueNotation(deviceParameter as IntegerDeviceParameter, this.Values);
        }
    }
}
