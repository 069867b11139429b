/*
 * Maps an integer device parameter to one of five fault-reaction entries by testing only bits 0
 * and 4–7, and maps a chosen entry back by rewriting those bits in the parameter's current value.
 * ConvertToString parses the value as long or ulong according to the parameter's signedness and
 * passes it to the matching GetEnumerationValue overload. ParseString finds the entry by its
 * description text and passes it to GetDeviceParameterValue. Both directions use the fixed list
 * from createValues, whose values 16, 32, 64, 128 and 17 are the same bit patterns the tests
 * check.
 */
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    /// <summary>
    /// Every conversion method of EnumerationValueNotation is overridden here; the base supplies
    /// the Values list and the device parameter.
    /// </summary>
    public class FaultReactionValueNotation : EnumerationValueNotation
    {

        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="FaultReactionValueNotation" /> class.
        /// </summary>
        public FaultReactionValueNotation(IntegerDeviceParameter deviceParameter)
            : base(deviceParameter, createValues())
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Unlike the base class, an entry is chosen by bit tests rather than by exact equality. A
        /// value with unrelated low bits, such as 0x21 (33, bits 0 and 5), still shows as "Fault
        /// Init Emcy".
        /// </summary>
        public override string ConvertToString(object value, bool withDecoration = true, System.IFormatProvider formatProvider = null, bool ignoreHasNoData = false)
        {
            if (value == null) return null;
            if ((this.DeviceParameter?.HasNoData ?? false) && !ignoreHasNoData) return "No Data";
            if (this.DeviceParameter is IntegerDeviceParameter && (ValueNotation.IsInteger(value) || value is decimal))
            {
                // Signed parameters use the long overload and all others use the ulong overload.
                // The two differ only for 0 and 1: the ulong overload shows these as "Fault None",
                // while the long overload shows them as digits.
                if ((this.DeviceParameter as IntegerDeviceParameter).IsSignedDataType)
                {
                    return GetEnumerationValue(long.Parse(value.ToString())).LocalizedDescription.ToString();
                }
                else
                {
                    return GetEnumerationValue(ulong.Parse(value.ToString())).LocalizedDescription.ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// Unknown text is not an error here. FirstOrDefault yields null, and
        /// GetDeviceParameterValue turns that into 0, whereas the base class returns null.
        /// </summary>
        public override object ParseString(string stringValue)
        {
            if (stringValue == null) throw new System.ArgumentNullException();
            if (this.DeviceParameter is IntegerDeviceParameter)
            {
                if (stringValue == string.Empty) throw new LocalizedException(new LocalizedString(() => Properties.Resources.ValueNotation_EmptyStringErrorMessage));
                var enumerationValue = this.Values.FirstOrDefault(x => x.LocalizedDescription.ToString() == stringValue);
                // The result is the parameter's current value with the reaction bits rewritten,
                // not the entry's own number, so bits already set outside the rewritten ones are
                // kept.
                return GetDeviceParameterValue(enumerationValue);
            }

            return null;
        }

        /// <summary>
        /// The value list is rebuilt by createValues rather than taken from this instance, so a
        /// clone starts with the five fixed entries.
        /// </summary>
        public override IValueNotation Clone(DeviceParameter deviceParameter)
        {
            return new FaultReactionValueNotation(deviceParameter as IntegerDeviceParameter);
        }

        /// <summary>
        /// The tests run in order and the first match wins. Bit 0 only separates 16 from 17, while
        /// 32, 64 and 128 each need exactly one of bits 4–7 and ignore bit 0. Example: 0x90 has
        /// bits 4 and 7 set, matches no branch, and comes back as a new entry described as "144".
        /// </summary>
        public EnumerationValue GetEnumerationValue(long deviceParameterValue)
        {
            if (!BitOperations.IsBitSet(deviceParameterValue, 0) && BitOperations.IsBitSet(deviceParameterValue, 4) && !BitOperations.IsBitSet(deviceParameterValue, 5) &&
                !BitOperations.IsBitSet(deviceParameterValue, 6) && !BitOperations.IsBitSet(deviceParameterValue, 7))
            {
                return this.Values.First(x => x.Value == (decimal)16);
            }
            else if (!BitOperations.IsBitSet(deviceParameterValue, 4) && BitOperations.IsBitSet(deviceParameterValue, 5) && !BitOperations.IsBitSet(deviceParameterValue, 6) &&
                !BitOperations.IsBitSet(deviceParameterValue, 7))
            {
                return this.Values.First(x => x.Value == (decimal)32);
            }
            else if (!BitOperations.IsBitSet(deviceParameterValue, 4) && !BitOperations.IsBitSet(deviceParameterValue, 5) && BitOperations.IsBitSet(deviceParameterValue, 6) &&
                !BitOperations.IsBitSet(deviceParameterValue, 7))
            {
                return this.Values.First(x => x.Value == (decimal)64);
            }
            else if (!BitOperations.IsBitSet(deviceParameterValue, 4) && !BitOperations.IsBitSet(deviceParameterValue, 5) && !BitOperations.IsBitSet(deviceParameterValue, 6) &&
                BitOperations.IsBitSet(deviceParameterValue, 7))
            {
                return this.Values.First(x => x.Value == (decimal)128);
            }

            else if (BitOperations.IsBitSet(deviceParameterValue, 0) && BitOperations.IsBitSet(deviceParameterValue, 4) && !BitOperations.IsBitSet(deviceParameterValue, 5) &&
                !BitOperations.IsBitSet(deviceParameterValue, 6) && !BitOperations.IsBitSet(deviceParameterValue, 7))
            {
                return this.Values.First(x => x.Value == (decimal)17);
            }
            else
            {
                // Any other pattern, including 0 and 1 for signed parameters, gets a temporary
                // entry whose description is the raw number. That entry is not added to Values.
                return new EnumerationValue((decimal)deviceParameterValue, new LocalizedString(() => deviceParameterValue.ToString()));
            }
        }

        /// <summary>
        /// These are the same tests as in the long overload, with one extra fallback that maps 0
        /// and 1 to "Fault None".
        /// </summary>
        public EnumerationValue GetEnumerationValue(ulong deviceParameterValue)
        {
            if (!BitOperations.IsBitSet(deviceParameterValue, 0) && BitOperations.IsBitSet(deviceParameterValue, 4) && !BitOperations.IsBitSet(deviceParameterValue, 5) &&
                !BitOperations.IsBitSet(deviceParameterValue, 6) && !BitOperations.IsBitSet(deviceParameterValue, 7))
            {
                return this.Values.First(x => x.Value == (decimal)16);
            }
            else if (!BitOperations.IsBitSet(deviceParameterValue, 4) && BitOperations.IsBitSet(deviceParameterValue, 5) && !BitOperations.IsBitSet(deviceParameterValue, 6) &&
                !BitOperations.IsBitSet(deviceParameterValue, 7))
            {
                return this.Values.First(x => x.Value == (decimal)32);
            }
            else if (!BitOperations.IsBitSet(deviceParameterValue, 4) && !BitOperations.IsBitSet(deviceParameterValue, 5) && BitOperations.IsBitSet(deviceParameterValue, 6) &&
                !BitOperations.IsBitSet(deviceParameterValue, 7))
            {
                return this.Values.First(x => x.Value == (decimal)64);
            }
            else if (!BitOperations.IsBitSet(deviceParameterValue, 4) && !BitOperations.IsBitSet(deviceParameterValue, 5) && !BitOperations.IsBitSet(deviceParameterValue, 6) &&
                BitOperations.IsBitSet(deviceParameterValue, 7))
            {
                return this.Values.First(x => x.Value == (decimal)128);
            }
            else if (BitOperations.IsBitSet(deviceParameterValue, 0) && BitOperations.IsBitSet(deviceParameterValue, 4) && !BitOperations.IsBitSet(deviceParameterValue, 5) &&
                !BitOperations.IsBitSet(deviceParameterValue, 6) && !BitOperations.IsBitSet(deviceParameterValue, 7))
            {
                return this.Values.First(x => x.Value == (decimal)17);
            }
            else if (deviceParameterValue == 0 || deviceParameterValue == 1)
            {
                // This is reached only when none of bits 4–7 is set. Values 2 to 15 still fall
                // through and are shown as digits.
                return this.Values.First(x => x.Value == (decimal)16);
            }
            else
            {
                return new EnumerationValue((decimal)deviceParameterValue, new LocalizedString(() => deviceParameterValue.ToString()));
            }
        }

        /// <summary>
        /// Example: with a current value of 0x21 (33), entry 16 clears bits 0, 5, 6 and 7 and sets
        /// bit 4, giving 16. Entry 32 on a current value of 0x11 (17) clears bit 4, sets bit 5 and
        /// leaves bit 0 alone, giving 33.
        /// </summary>
        public decimal GetDeviceParameterValue(EnumerationValue enumerationValue)
        {
            // A missing entry, as produced by unknown text in ParseString, yields 0 rather than an
            // exception.
            if (enumerationValue == null) return 0;

            // Without an integer parameter there is no current value to merge the bits into, so
            // the entry's own number is returned.
            if (!(this.DeviceParameter is IntegerDeviceParameter integerDeviceParameter))
            {
                return enumerationValue.Value;
            }

            // The SetBit calls below change this local through ref, and the caller receives the
            // modified local.
            var deviceParameterValue = (this.DeviceParameter as IntegerDeviceParameter).Value;

            if (enumerationValue.Value == 16)
            {
                BitOperations.SetBit(ref deviceParameterValue, 0, false);
                BitOperations.SetBit(ref deviceParameterValue, 4, true);
                BitOperations.SetBit(ref deviceParameterValue, 5, false);
                BitOperations.SetBit(ref deviceParameterValue, 6, false);
                BitOperations.SetBit(ref deviceParameterValue, 7, false);
                return deviceParameterValue;
            }
            else if (enumerationValue.Value == 32)
            {
                // Bit 0 is left as it is for 32, 64 and 128, which matches the read side ignoring
                // bit 0 for those entries.
                BitOperations.SetBit(ref deviceParameterValue, 4, false);
                BitOperations.SetBit(ref deviceParameterValue, 5, true);
                BitOperations.SetBit(ref deviceParameterValue, 6, false);
                BitOperations.SetBit(ref deviceParameterValue, 7, false);
                return deviceParameterValue;
            }
            else if (enumerationValue.Value == 64)
            {
                BitOperations.SetBit(ref deviceParameterValue, 4, false);
                BitOperations.SetBit(ref deviceParameterValue, 5, false);
                BitOperations.SetBit(ref deviceParameterValue, 6, true);
                BitOperations.SetBit(ref deviceParameterValue, 7, false);
                return deviceParameterValue;
            }
            else if (enumerationValue.Value == 128)
            {
                BitOperations.SetBit(ref deviceParameterValue, 4, false);
                BitOperations.SetBit(ref deviceParameterValue, 5, false);
                BitOperations.SetBit(ref deviceParameterValue, 6, false);
                BitOperations.SetBit(ref deviceParameterValue, 7, true);
                return deviceParameterValue;

            }
            else if (enumerationValue.Value == 17)
            {
                BitOperations.SetBit(ref deviceParameterValue, 0, true);
                BitOperations.SetBit(ref deviceParameterValue, 4, true);
                BitOperations.SetBit(ref deviceParameterValue, 5, false);
                BitOperations.SetBit(ref deviceParameterValue, 6, false);
                BitOperations.SetBit(ref deviceParameterValue, 7, false);
                return deviceParameterValue;
            }
            else return enumerationValue.Value;
        }

        /// <summary>
        /// The entry values are the bit patterns tested above: 16 is bit 4, 32 is bit 5, 64 is bit
        /// 6, 128 is bit 7, and 17 is bits 0 and 4. The descriptions are fixed strings, so
        /// ParseString only accepts exactly this text.
        /// </summary>
        private static IList<EnumerationValue> createValues()
        {
            return new List<EnumerationValue>()
            {
                new EnumerationValue(16, new LocalizedString(() => "Fault None")),
                new EnumerationValue(32, new LocalizedString(() => "Fault Init Emcy")),
                new EnumerationValue(64, new LocalizedString(() => "Fault Disabled Emcy")),
                new EnumerationValue(128, new LocalizedString(() => "Fault Hold Emcy")),
                new EnumerationValue(17, new LocalizedString(() => "Emergency only"))
            };
        }
        #endregion
    }
}
