/*
 * Treats one integer mapping parameter as a packed 64-bit reference to another device parameter.
 * Reading ApplicationObjectDeviceParameter decodes index and subindex from the stored value and
 * looks the parameter up in the device shell. Setting it encodes the target's length code,
 * subindex and index into a new value, sets the write lock and writes the value to the device.
 * ByteSize follows from the referenced parameter's type. Value changes on the mapping parameter
 * re-raise notifications for both derived properties, since neither is stored.
 */
using System;
using System.Globalization;
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects
{
    public class PowerlinkProcessDataObjectMapping : NotifyPropertyChangedItem, IProcessDataObjectMapping
    {
        /// <summary>
        /// Supplies the device shell used both for parameter lookups in the getter and for writes
        /// in the setter.
        /// </summary>
        private IDeviceModel DeviceModel { get; set; }


        public PowerlinkProcessDataObjectMapping(IDeviceModel deviceModel,
                                                 IntegerDeviceParameter mappingDeviceParameter)
        {
            // parameter check
            if (deviceModel == null)
            {
                throw new ArgumentNullException("deviceModel");
            }

            if (mappingDeviceParameter == null)
            {
                throw new ArgumentNullException("mappingDeviceParameter");
            }


            DeviceModel = deviceModel;
            MappingDeviceParameter = mappingDeviceParameter;

            // register
            MappingDeviceParameter.PropertyChanged += (sender, e) =>
            {
                // ByteSize and ApplicationObjectDeviceParameter are both computed from this Value,
                // so listeners bound to them must be told when it changes.
                if (e.PropertyName == "Value")
                {
                    OnPropertyChanged("ByteSize");
                    OnPropertyChanged("ApplicationObjectDeviceParameter");
                }
            };
        }


        public int ByteSize
        {
            // An empty mapping, whose reference resolves to no parameter, reports 1 rather than 0
            // because of Math.Max.
            get { return Math.Max(1, CalcByteSize(ApplicationObjectDeviceParameter)); }
        }

        public IntegerDeviceParameter MappingDeviceParameter { get; private set; }

        public DeviceParameter ApplicationObjectDeviceParameter
        {
            // DecimalValue is cast to ulong and decoded by CalcReferencedParameter. The lookup
            // runs on every read, with no cached result.
            get { return CalcReferencedParameter((ulong)MappingDeviceParameter.DecimalValue, DeviceModel.DeviceShell); }
            // A null value, or a parameter without a CanOpenAddress, encodes as 0. The mapping
            // value written is then 0.
            set
            {
                // get reference value
                var referenceValue = CalcReferenceValue(value);

                // write lock
                MappingDeviceParameter.SetWriteLock((decimal)referenceValue);


                // write
                DeviceModel.DeviceShell.Write(MappingDeviceParameter,
                                              MappingDeviceParameter.ToByteArray((decimal)referenceValue));
            }
        }


        /// <summary>
        /// Returns 0 for null. Integer parameters get the byte count of their data type, double
        /// parameters get 4, and any other type gets 1.
        /// </summary>
        public static int CalcByteSize(DeviceParameter deviceParameter)
        {
            // parameter check
            if (deviceParameter == null)
            {
                return 0;
            }


            // calculate
            var byteSize = 1;
            if (deviceParameter is IntegerDeviceParameter)
            {
                byteSize = (deviceParameter as IntegerDeviceParameter).DataType.GetNumberOfBytes();
            }
            else if (deviceParameter is DoubleDeviceParameter)
            {
                byteSize = 4;
            }


            // return
            return byteSize;
        }

        /// <summary>
        /// Formats the value as 16 hex digits. Digits 12 to 15 give the index and digits 10 to 11
        /// the subindex, and the higher digits are ignored. For example, 0x0020002000052001 gives
        /// "2001" and "05", so index 0x2001 with subindex 5 is looked up.
        /// </summary>
        public static DeviceParameter CalcReferencedParameter(ulong value,
                                                              IDeviceShell deviceShell)
        {
            // convert value to string and get index and subindex
            var hex = string.Format(CultureInfo.InvariantCulture, "{0:X16}", value);

            var index = ushort.Parse(hex.Substring(12, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            var subIndex = byte.Parse(hex.Substring(10, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);


            // return
            return deviceShell.DeviceParameterList.Find(index, subIndex);
        }

        /// <summary>
        /// Returns 0 for null or for a parameter without a CanOpenAddress. Otherwise it builds 16
        /// hex digits: two equal 4-digit length fields, then "00", a 2-digit subindex and a 4-digit
        /// index.
        /// </summary>
        public static ulong CalcReferenceValue(DeviceParameter deviceParameter)
        {
            // calculate reference value
            var referenceValue = 0ul;
            if ((deviceParameter != null) &&
                (deviceParameter.CanOpenAddress != null))
            {
                var hex = "";
                var integerDeviceParameter = deviceParameter as IntegerDeviceParameter;
                var doubleDeviceParameter = deviceParameter as DoubleDeviceParameter;

                // take the data type of the CANopen value, calculate the object length for this data type
                // add info of  index and subindex, calculate the correct value
                if (integerDeviceParameter != null)
                {
                    // Signed and unsigned types of the same width produce the same length fields.
                    // For example, Unsigned16 at index 0x2001 with subindex 5 gives
                    // "0010"+"0010"+"00"+"05"+"2001", which is 0x0010001000052001.
                    switch (integerDeviceParameter.DataType)
                    {
                        case IntegerDataType.Integer08:
                            hex += string.Format(CultureInfo.InvariantCulture, "{0:X4}", 0x08);
                            hex += string.Format(CultureInfo.InvariantCulture, "{0:X4}", 0x08);
                            break;

                        // Like the other types, both length fields are the same here: 0x10 and
                        // 0x10.
                        case IntegerDataType.Integer16:
                            hex += string.Format(CultureInfo.InvariantCulture, "{0:X4}", 0x10);
                            hex += string.Format(CultureInfo.InvariantCulture, "{0:X4}", 0x10);
                            break;

                        case IntegerDataType.Integer32:
                            hex += string.Format(CultureInfo.InvariantCulture, "{0:X4}", 0x20);
                            hex += string.Format(CultureInfo.InvariantCulture, "{0:X4}", 0x20);
                            break;

                        case IntegerDataType.Integer64:
                            hex += string.Format(CultureInfo.InvariantCulture, "{0:X4}", 0x40);
                            hex += string.Format(CultureInfo.InvariantCulture, "{0:X4}", 0x40);
                            break;

                        case IntegerDataType.Unsigned08:
                            hex += string.Format(CultureInfo.InvariantCulture, "{0:X4}", 0x08);
                            hex += string.Format(CultureInfo.InvariantCulture, "{0:X4}", 0x08);
                            break;

                        case IntegerDataType.Unsigned16:
                            hex += string.Format(CultureInfo.InvariantCulture, "{0:X4}", 0x10);
                            hex += string.Format(CultureInfo.InvariantCulture, "{0:X4}", 0x10);
                            break;

                        case IntegerDataType.Unsigned32:
                            hex += string.Format(CultureInfo.InvariantCulture, "{0:X4}", 0x20);
                            hex += string.Format(CultureInfo.InvariantCulture, "{0:X4}", 0x20);
                            break;

                        case IntegerDataType.Unsigned64:
                            hex += string.Format(CultureInfo.InvariantCulture, "{0:X4}", 0x40);
                            hex += string.Format(CultureInfo.InvariantCulture, "{0:X4}", 0x40);
                            break;

                        // Integer data types not listed above fall back to the 0x08 length fields.
                        default:
                            hex += string.Format(CultureInfo.InvariantCulture, "{0:X4}", 0x08);
                            hex += string.Format(CultureInfo.InvariantCulture, "{0:X4}", 0x08);
                            break;
                    }
                }
                else if (doubleDeviceParameter != null)
                {
                    // Double parameters encode 0x10 in both length fields.
                    hex += string.Format(CultureInfo.InvariantCulture, "{0:X4}", 0x10);
                    hex += string.Format(CultureInfo.InvariantCulture, "{0:X4}", 0x10);
                }
                else
                {
                    // Any parameter type that is neither integer nor double gets the 0x08 length
                    // fields.
                    hex += string.Format(CultureInfo.InvariantCulture, "{0:X4}", 0x08);
                    hex += string.Format(CultureInfo.InvariantCulture, "{0:X4}", 0x08);
                }

                // Digits 8 to 9 are always "00", so CalcReferencedParameter reads the subindex
                // from the two digits right after them.
                hex += string.Format(CultureInfo.InvariantCulture, "{0:X2}", 0x00);
                hex += string.Format(CultureInfo.InvariantCulture, "{0:X2}", deviceParameter.CanOpenAddress.SubIndex);
                hex += string.Format(CultureInfo.InvariantCulture, "{0:X4}", deviceParameter.CanOpenAddress.Index);

                // The string always has 16 hex digits, so it fits an unsigned 64-bit value.
                referenceValue = Convert.ToUInt64(hex, 16);
            }


            // return
            return referenceValue;
        }
    }
}
