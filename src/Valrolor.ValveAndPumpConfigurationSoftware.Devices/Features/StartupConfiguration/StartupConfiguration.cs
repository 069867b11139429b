/*
 * Exposes the device's startup defaults as typed properties over four parameters looked up by key
 * in the device parameter list. Most properties read or write single bits of the default control
 * word. Each getter decodes the parameter's Value. Each setter copies that Value, changes only its
 * own bits, passes the new value to SetWriteLock and issues a Write through the device shell. No
 * property here raises a change notification, and every property returns false or -1 and skips the
 * write when the control-word parameter was not found.
 */
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StartupConfiguration
{
    public class StartupConfiguration : Valrolor.Common.NotifyPropertyChangedItem
    {
        private readonly IDeviceModel _deviceModel;

        /// <summary>
        /// Keeps the model for the writes issued by the setters; deviceModel and its DeviceShell
        /// must be non-null, because the lookups below dereference them at once.
        /// </summary>
        public StartupConfiguration(IDeviceModel deviceModel)
        {
            _deviceModel = deviceModel;

            // The lookups use as, so a key that is absent or maps to a non-integer parameter
            // leaves the property null; the properties below check for that instead of throwing.
            DefaultControlWordParameter = deviceModel.DeviceShell.DeviceParameterList.Find("ctllocdef") as IntegerDeviceParameter;
            DefaultDeviceModeParameter = deviceModel.DeviceShell.DeviceParameterList.Find("devmoddef") as IntegerDeviceParameter;
            DefaultControlModeParameter = deviceModel.DeviceShell.DeviceParameterList.Find("ctlmoddef") as IntegerDeviceParameter;
            PowerOnDelayTimeParameter = deviceModel.DeviceShell.DeviceParameterList.Find("pwrdly") as IntegerDeviceParameter;
        }

        #region Properties

        /// <summary>
        /// Maps bits 0 to 3 of the default control word to an index from 0 to 3: 0 for no bits, 1
        /// for bit 0 alone, 2 for bits 0 and 1, and 3 for bits 0 to 2, always with bit 3 clear.
        /// Higher bits are ignored, so a word of 0x103 reads as index 2.
        /// </summary>
        public int SelectedDeviceStateIndex
        {
            get
            {
                if (DefaultControlWordParameter != null)
                {
                    bool STO = BitOperations.IsBitSet(DefaultControlWordParameter.Value, 0);
                    bool SS1 = BitOperations.IsBitSet(DefaultControlWordParameter.Value, 1);
                    bool SS2 = BitOperations.IsBitSet(DefaultControlWordParameter.Value, 2);
                    bool SON = BitOperations.IsBitSet(DefaultControlWordParameter.Value, 3);

                    // Every one of the four checks requires bit 3 clear, so an index round-trips
                    // with the setter: writing index n and reading back the same word yields n.
                    if (!STO && !SS1 && !SS2 && !SON)
                        return 0;
                    else if (STO && !SS1 && !SS2 && !SON)
                        return 1;
                    else if (STO && SS1 && !SS2 && !SON)
                        return 2;
                    else if (STO && SS1 && SS2 && !SON)
                        return 3;
                }

                // Returned for any other pattern of the low four bits (for example 8, with only
                // bit 3 set) and when the parameter is missing, so callers get -1 rather than one
                // of the four indexes.
                return -1;
            }

            set
            {
                // Nothing is written when the parameter is missing.
                if (DefaultControlWordParameter != null)
                {
                    // This is a read-modify-write: only bits 0 to 3 change and every higher bit of
                    // the present value is kept, so writing index 3 over 0x103 (259) gives 0x107
                    // (263).
                    long controlWord = DefaultControlWordParameter.Value;

                    switch (value)
                    {
                        case 0:
                            BitOperations.SetBit(ref controlWord, 0, false);
                            BitOperations.SetBit(ref controlWord, 1, false);
                            BitOperations.SetBit(ref controlWord, 2, false);
                            BitOperations.SetBit(ref controlWord, 3, false);
                            break;

                        case 1:
                            BitOperations.SetBit(ref controlWord, 0, true);
                            BitOperations.SetBit(ref controlWord, 1, false);
                            BitOperations.SetBit(ref controlWord, 2, false);
                            BitOperations.SetBit(ref controlWord, 3, false);
                            break;

                        case 2:
                            BitOperations.SetBit(ref controlWord, 0, true);
                            BitOperations.SetBit(ref controlWord, 1, true);
                            BitOperations.SetBit(ref controlWord, 2, false);
                            BitOperations.SetBit(ref controlWord, 3, false);
                            break;

                        case 3:
                            BitOperations.SetBit(ref controlWord, 0, true);
                            BitOperations.SetBit(ref controlWord, 1, true);
                            BitOperations.SetBit(ref controlWord, 2, true);
                            BitOperations.SetBit(ref controlWord, 3, false);
                            break;

                        // An index outside 0 to 3 leaves the word untouched and sends nothing to
                        // the device.
                        default:
                            return;
                    }

                    // The lock receives the same new value before the write is issued; every
                    // setter in this class repeats this pair.
                    DefaultControlWordParameter.SetWriteLock(new decimal(controlWord));
                    // The write receives the bytes from ToByteArray(controlWord), not the decimal
                    // passed to SetWriteLock, so both come from the same long.
                    _deviceModel.DeviceShell.Write(DefaultControlWordParameter, DefaultControlWordParameter.ToByteArray(controlWord), true, true, true, true, true, null, null, null, null, false, true);
                }
            }
        }

        /// <summary>
        /// Bit 8 of the default control word. The getter returns false when the parameter is
        /// missing, and the setter keeps all other bits of the present value.
        /// </summary>
        public bool IsPressureControllerEnabled
        {
            get
            {
                if (DefaultControlWordParameter != null)
                {
                    return BitOperations.IsBitSet(DefaultControlWordParameter.Value, 8);
                }

                return false;
            }

            set
            {
                if (DefaultControlWordParameter != null)
                {
                    long controlWord = DefaultControlWordParameter.Value;
                    BitOperations.SetBit(ref controlWord, 8, value);
                    DefaultControlWordParameter.SetWriteLock(new decimal(controlWord));
                    _deviceModel.DeviceShell.Write(DefaultControlWordParameter, DefaultControlWordParameter.ToByteArray(controlWord), true, true, true, true, true, null, null, null, null, false, true);
                }
            }
        }

        /// <summary>
        /// Bit 9 is the same bit that IsAxisInstallModePositiveDirectionEnabled reads and writes,
        /// so setting one changes what the other reports.
        /// </summary>
        public bool IsSlaveModeEnabled
        {
            get
            {
                if (DefaultControlWordParameter != null)
                {
                    return BitOperations.IsBitSet(DefaultControlWordParameter.Value, 9);
                }

                return false;
            }

            set
            {
                if (DefaultControlWordParameter != null)
                {
                    long controlWord = DefaultControlWordParameter.Value;
                    BitOperations.SetBit(ref controlWord, 9, value);
                    DefaultControlWordParameter.SetWriteLock(new decimal(controlWord));
                    _deviceModel.DeviceShell.Write(DefaultControlWordParameter, DefaultControlWordParameter.ToByteArray(controlWord), true, true, true, true, true, null, null, null, null, false, true);
                }
            }
        }

        /// <summary>
        /// Bit 10 is shared with IsAxisInstallModeNegativeDirectionEnabled in the same way.
        /// </summary>
        public bool IsLeakageCompensationEnabled
        {
            get
            {
                if (DefaultControlWordParameter != null)
                {
                    return BitOperations.IsBitSet(DefaultControlWordParameter.Value, 10);
                }

                return false;
            }

            set
            {
                if (DefaultControlWordParameter != null)
                {
                    long controlWord = DefaultControlWordParameter.Value;
                    BitOperations.SetBit(ref controlWord, 10, value);
                    DefaultControlWordParameter.SetWriteLock(new decimal(controlWord));
                    _deviceModel.DeviceShell.Write(DefaultControlWordParameter, DefaultControlWordParameter.ToByteArray(controlWord), true, true, true, true, true, null, null, null, null, false, true);
                }
            }
        }

        /// <summary>
        /// Reads and writes bit 9 exactly as IsSlaveModeEnabled does; the two properties are two
        /// names for one stored flag.
        /// </summary>
        public bool IsAxisInstallModePositiveDirectionEnabled
        {
            get
            {
                if (DefaultControlWordParameter != null)
                {
                    return BitOperations.IsBitSet(DefaultControlWordParameter.Value, 9);
                }

                return false;
            }

            set
            {
                if (DefaultControlWordParameter != null)
                {
                    long controlWord = DefaultControlWordParameter.Value;
                    BitOperations.SetBit(ref controlWord, 9, value);
                    DefaultControlWordParameter.SetWriteLock(new decimal(controlWord));
                    _deviceModel.DeviceShell.Write(DefaultControlWordParameter, DefaultControlWordParameter.ToByteArray(controlWord), true, true, true, true, true, null, null, null, null, false, true);
                }
            }
        }

        /// <summary>
        /// Bit 10 is the same stored flag as IsLeakageCompensationEnabled.
        /// </summary>
        public bool IsAxisInstallModeNegativeDirectionEnabled
        {
            get
            {
                if (DefaultControlWordParameter != null)
                {
                    return BitOperations.IsBitSet(DefaultControlWordParameter.Value, 10);
                }

                return false;
            }

            set
            {
                if (DefaultControlWordParameter != null)
                {
                    long controlWord = DefaultControlWordParameter.Value;
                    BitOperations.SetBit(ref controlWord, 10, value);
                    DefaultControlWordParameter.SetWriteLock(new decimal(controlWord));
                    _deviceModel.DeviceShell.Write(DefaultControlWordParameter, DefaultControlWordParameter.ToByteArray(controlWord), true, true, true, true, true, null, null, null, null, false, true);
                }
            }
        }

        /// <summary>
        /// Bit 11. Bit 12 is not read or written by any property in this class, so its present
        /// value passes through every setter unchanged.
        /// </summary>
        public bool IsPowerLimitationEnabled
        {
            get
            {
                if (DefaultControlWordParameter != null)
                {
                    return BitOperations.IsBitSet(DefaultControlWordParameter.Value, 11);
                }

                return false;
            }

            set
            {
                if (DefaultControlWordParameter != null)
                {
                    long controlWord = DefaultControlWordParameter.Value;
                    BitOperations.SetBit(ref controlWord, 11, value);
                    DefaultControlWordParameter.SetWriteLock(new decimal(controlWord));
                    _deviceModel.DeviceShell.Write(DefaultControlWordParameter, DefaultControlWordParameter.ToByteArray(controlWord), true, true, true, true, true, null, null, null, null, false, true);
                }
            }
        }

        /// <summary>
        /// Bit 13. It is independent of IsHoldPressureForced, which uses bit 14, so both may be set
        /// together.
        /// </summary>
        public bool IsHoldPressureEnabled
        {
            get
            {
                if (DefaultControlWordParameter != null)
                {
                    return BitOperations.IsBitSet(DefaultControlWordParameter.Value, 13);
                }

                return false;
            }
            set
            {
                if (DefaultControlWordParameter != null)
                {
                    long controlWord = DefaultControlWordParameter.Value;
                    BitOperations.SetBit(ref controlWord, 13, value);
                    DefaultControlWordParameter.SetWriteLock(new decimal(controlWord));
                    _deviceModel.DeviceShell.Write(DefaultControlWordParameter, DefaultControlWordParameter.ToByteArray(controlWord), true, true, true, true, true, null, null, null, null, false, true);
                }
            }
        }

        /// <summary>
        /// Bit 14. It is written on its own, without checking bit 13.
        /// </summary>
        public bool IsHoldPressureForced
        {
            get
            {
                if (DefaultControlWordParameter != null)
                {
                    return BitOperations.IsBitSet(DefaultControlWordParameter.Value, 14);
                }

                return false;
            }
            set
            {
                if (DefaultControlWordParameter != null)
                {
                    long controlWord = DefaultControlWordParameter.Value;
                    BitOperations.SetBit(ref controlWord, 14, value);
                    DefaultControlWordParameter.SetWriteLock(new decimal(controlWord));
                    _deviceModel.DeviceShell.Write(DefaultControlWordParameter, DefaultControlWordParameter.ToByteArray(controlWord), true, true, true, true, true, null, null, null, null, false, true);
                }
            }
        }

        /// <summary>
        /// Bit 15, the highest bit handled in this class.
        /// </summary>
        public bool IsRampStopEnabled
        {
            get
            {
                if (DefaultControlWordParameter != null)
                {
                    return BitOperations.IsBitSet(DefaultControlWordParameter.Value, 15);
                }

                return false;
            }

            set
            {
                if (DefaultControlWordParameter != null)
                {
                    long controlWord = DefaultControlWordParameter.Value;
                    BitOperations.SetBit(ref controlWord, 15, value);
                    DefaultControlWordParameter.SetWriteLock(new decimal(controlWord));
                    _deviceModel.DeviceShell.Write(DefaultControlWordParameter, DefaultControlWordParameter.ToByteArray(controlWord), true, true, true, true, true, null, null, null, null, false, true);
                }
            }
        }

        /// <summary>
        /// Set once in the constructor and null when the lookup failed; its Value is what every
        /// getter above decodes and every setter starts from.
        /// </summary>
        public IntegerDeviceParameter DefaultControlWordParameter { get; private set; }
        public IntegerDeviceParameter DefaultDeviceModeParameter { get; private set; }
        public IntegerDeviceParameter DefaultControlModeParameter { get; private set; }
        public IntegerDeviceParameter PowerOnDelayTimeParameter { get; private set; }

        #endregion
    }
}
