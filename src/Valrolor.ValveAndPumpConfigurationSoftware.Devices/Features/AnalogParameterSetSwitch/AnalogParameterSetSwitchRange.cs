/*
 * Presents one range of an analog parameter-set switch on a radial piston pump as bindable
 * properties, reading and writing that range's slots in three per-range device parameter arrays.
 * The constructor resolves the device parameters by internal name once. It subscribes to their
 * "Value" changes and re-raises change notifications for the matching properties of this object.
 * Each setter writes the new value to the device and then, if this range is the active one,
 * toggles the switch enable parameter so the change takes effect at once. RangeAsString follows a
 * chain of device parameters to the input that drives the switch and turns the range number into a
 * window of that input's scale.
 */
using System;
using System.Linq;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.AnalogParameterSetSwitch
{
    /// <summary>
    /// One instance stands for one range, chosen by RangeNumber. Many instances can share the same
    /// device parameters, and each one reacts to changes in any array element.
    /// </summary>
    public class AnalogParameterSetSwitchRange : NotifyPropertyChangedItem
    {
        /// <summary>
        /// Switch enable parameter. IsActive needs it to equal 1, and activateImmediately pulses
        /// it. Null when the device has no such parameter.
        /// </summary>
        private readonly IntegerDeviceParameter _parameterSetSwitchEnableParameter;
        /// <summary>
        /// Number of the currently selected range. IsActive compares it with RangeNumber. Null when
        /// absent.
        /// </summary>
        private readonly IntegerDeviceParameter _parsetnumParameter;
        /// <summary>
        /// This range's element of the pressure-set array. Null when the array is missing, and
        /// every property backed by it then degrades to -1 or a no-op.
        /// </summary>
        private readonly IntegerDeviceParameter _pressureParameterSetParameter;
        /// <summary>
        /// This range's element of the control-word array. It holds the device state in bits 0..3
        /// and the feature flags in bits 8..11 and 13..15. Null when the array is missing.
        /// </summary>
        private readonly IntegerDeviceParameter _controlWordParameter;
        /// <summary>
        /// This range's element of the hybrid-mode array. Null when the array is missing.
        /// </summary>
        private readonly IntegerDeviceParameter _hybridModeParameter;
        private readonly IRadialPistonPumpDeviceModel _deviceModel;

        /// <summary>
        /// rangeNumber is used directly as an index into the child lists of the three arrays. If it
        /// is not smaller than an array's child count, the list indexer throws
        /// ArgumentOutOfRangeException during construction.
        /// </summary>
        public AnalogParameterSetSwitchRange(IRadialPistonPumpDeviceModel deviceModel, int rangeNumber)
        {
            _deviceModel = deviceModel;
            RangeNumber = rangeNumber;

            // The as-cast leaves the field null if the parameter exists but is not an
            // IntegerDeviceParameter, so the null check below covers both missing and wrongly
            // typed parameters.
            _parameterSetSwitchEnableParameter =
                deviceModel.DeviceShell.DeviceParameterList.Find("parsetena") as IntegerDeviceParameter;

            if (_parameterSetSwitchEnableParameter != null)
            {
                // Only "Value" changes matter, because IsActive depends on nothing else. Other
                // property names are ignored.
                _parameterSetSwitchEnableParameter.PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName == "Value")
                    {
                        OnPropertyChanged<AnalogParameterSetSwitchRange>(x => x.IsActive);
                    }
                };
            }

            // A change to the selected range number can flip IsActive on one instance and off on
            // another, so every instance listens here.
            _parsetnumParameter =
                deviceModel.DeviceShell.DeviceParameterList.Find("parsetnum") as IntegerDeviceParameter;
            if (_parsetnumParameter != null)
            {
                _parsetnumParameter.PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName == "Value")
                    {
                        OnPropertyChanged<AnalogParameterSetSwitchRange>(x => x.IsActive);
                    }
                };
            }

            // The array parameter is reached through its first element's
            // ParentArrayDeviceParameter. Find is called twice: once as the null test and once to
            // read the parent.
            ArrayDeviceParameter arrayPressureSetNumDeviceParameter =
                deviceModel.DeviceShell.DeviceParameterList.Find("parprssetnum[0]") != null
                    ? deviceModel.DeviceShell.DeviceParameterList.Find("parprssetnum[0]")
                        .ParentArrayDeviceParameter
                    : null;
            if (arrayPressureSetNumDeviceParameter != null)
            {
                // Skip(1) leaves element 0 without a subscription. Because RangeNumber indexes the
                // same list, a range number of 1 or higher maps onto the subscribed elements.
                foreach (
                    DeviceParameter deviceParameter in
                    arrayPressureSetNumDeviceParameter.ChildDeviceParameterList.OfType<DeviceParameter>().Skip(1))
                {
                    // The handler does not check which element changed, so a change to any range's
                    // element raises SelectedPressureParameterSetIndex on every instance.
                    deviceParameter.PropertyChanged += (s, a) =>
                    {
                        if (a.PropertyName == "Value")
                        {
                            OnPropertyChanged<AnalogParameterSetSwitchRange>(x => x.SelectedPressureParameterSetIndex);
                        }
                    };
                }

                // The full list is used here, including element 0, so RangeNumber 3 takes the
                // fourth child. A non-integer child gives null through the as-cast.
                _pressureParameterSetParameter =
                    arrayPressureSetNumDeviceParameter.ChildDeviceParameterList.OfType<DeviceParameter>().ToList()[
                        RangeNumber] as IntegerDeviceParameter;
            }

            ArrayDeviceParameter arrayControlWordDeviceParameter =
                deviceModel.DeviceShell.DeviceParameterList.Find("parctlwrd[0]") != null
                    ? deviceModel.DeviceShell.DeviceParameterList.Find("parctlwrd[0]").ParentArrayDeviceParameter
                    : null;
            if (arrayControlWordDeviceParameter != null)
            {
                foreach (
                    DeviceParameter deviceParameter in
                    arrayControlWordDeviceParameter.ChildDeviceParameterList.OfType<DeviceParameter>().Skip(1))
                {
                    deviceParameter.PropertyChanged += (s, a) =>
                    {
                        if (a.PropertyName == "Value")
                        {
                            // Every control-word property is re-raised together, because they are
                            // all decoded from the same integer. A single bit change can alter the
                            // state index as well as any flag.
                            OnPropertyChanged<AnalogParameterSetSwitchRange>(x => x.SelectedDeviceStateIndex);
                            OnPropertyChanged<AnalogParameterSetSwitchRange>(x => x.IsPressureControllerEnabled);
                            OnPropertyChanged<AnalogParameterSetSwitchRange>(x => x.IsSlaveModeEnabled);
                            OnPropertyChanged<AnalogParameterSetSwitchRange>(x => x.IsLeakageCompensationEnabled);
                            OnPropertyChanged<AnalogParameterSetSwitchRange>(x => x.IsPowerLimitationEnabled);
                            OnPropertyChanged<AnalogParameterSetSwitchRange>(x => x.IsHoldPressureEnabled);
                            OnPropertyChanged<AnalogParameterSetSwitchRange>(x => x.IsHoldPressureForced);
                            OnPropertyChanged<AnalogParameterSetSwitchRange>(x => x.IsRampStopEnabled);
                        }
                    };
                }

                // Picks this range's control word by the same RangeNumber index that the pressure
                // set uses.
                _controlWordParameter =
                    arrayControlWordDeviceParameter.ChildDeviceParameterList.OfType<DeviceParameter>().ToList()[
                        RangeNumber] as IntegerDeviceParameter;
            }

            ArrayDeviceParameter arrayHybridModeDeviceParameter =
                deviceModel.DeviceShell.DeviceParameterList.Find("parsetmod[0]") != null
                    ? deviceModel.DeviceShell.DeviceParameterList.Find("parsetmod[0]")
                        .ParentArrayDeviceParameter
                    : null;
            if (arrayHybridModeDeviceParameter != null)
            {
                foreach (
                    DeviceParameter deviceParameter in
                    arrayHybridModeDeviceParameter.ChildDeviceParameterList.OfType<DeviceParameter>().Skip(1))
                {
                    deviceParameter.PropertyChanged += (s, a) =>
                    {
                        if (a.PropertyName == "Value")
                        {
                            // Hybrid-mode changes only affect SelectedHybridModeIndex, so only
                            // that property is re-raised.
                            OnPropertyChanged<AnalogParameterSetSwitchRange>(x => x.SelectedHybridModeIndex);
                        }
                    };
                }

                // Same indexing as the other two arrays. When the lookup fails, the field is null
                // and SelectedHybridModeIndex returns -1.
                _hybridModeParameter =
                    arrayHybridModeDeviceParameter.ChildDeviceParameterList.OfType<DeviceParameter>().ToList()[
                        RangeNumber] as IntegerDeviceParameter;
            }

            // These parameters feed the RangeAsString chain: parsetitf picks the interface,
            // vlvtrdpar_N points at the input, and anNtyp selects the analog scale. A change to
            // any of them can change the displayed text. Names that are not found are skipped
            // silently.
            var parametersToWatch = new[]
                {
                    "parsetitf", "vlvtrdpar_1", "vlvtrdpar_2", "vlvtrdpar_3", "vlvtrdpar_4", "an0typ", "an1typ",
                    "an2typ", "an3typ", "an4typ"
                };
            foreach (string parameterToWatch in parametersToWatch)
            {
                DeviceParameter foundParameter = deviceModel.DeviceShell.DeviceParameterList.Find(parameterToWatch);
                if (foundParameter != null)
                {
                    foundParameter.PropertyChanged += (sender, args) =>
                    {
                        if (args.PropertyName == "Value")
                        {
                            OnPropertyChanged<AnalogParameterSetSwitchRange>(x => x.RangeAsString);
                        }
                    };
                }
            }
        }

        /// <summary>
        /// True only when both parameters exist, the selected range number equals RangeNumber, and
        /// the enable parameter is exactly 1. Every setter uses this to decide whether to call
        /// activateImmediately, which relies on the enable parameter being non-null.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return _parsetnumParameter != null && _parameterSetSwitchEnableParameter != null &&
                       (_parsetnumParameter.Value == RangeNumber && _parameterSetSwitchEnableParameter.Value == 1);
            }
        }

        /// <summary>
        /// Fixed at construction. It is the array index for this range, the value compared in
        /// IsActive, and the row chosen in the RangeAsString tables.
        /// </summary>
        public int RangeNumber { get; private set; }

        /// <summary>
        /// Zero-based view of a one-based device value: a stored 3 reads as 2, and writing 2 stores
        /// 3. Returns -1 when the parameter is missing, and then the setter does nothing.
        /// </summary>
        public int SelectedPressureParameterSetIndex
        {
            get
            {
                if (_pressureParameterSetParameter != null)
                {
                    return (int) _pressureParameterSetParameter.Value - 1;
                }

                return -1;
            }

            set
            {
                if (_pressureParameterSetParameter != null)
                {
                    // Converts back to the device's one-based numbering before writing.
                    long newValue = value + 1;
                    // The same value is handed to SetWriteLock and then encoded for Write. All
                    // setters in this class repeat this pair.
                    _pressureParameterSetParameter.SetWriteLock(newValue);
                    _deviceModel.DeviceShell.Write(_pressureParameterSetParameter,
                        _pressureParameterSetParameter.ToByteArray(newValue));

                    // The write is issued before the activation pulse, so the device sees the new
                    // set number and then sees the switch toggled.
                    if (IsActive)
                    {
                        activateImmediately();
                    }

                    // Keeps the controller's selection in step with this range. It stops at the
                    // first set whose Number equals the one-based value. If no set matches, the
                    // controller selection is left unchanged.
                    foreach (PressureParameterSet pressureParameterSet in _deviceModel.Controller.PressureParameterSets)
                    {
                        if (pressureParameterSet.Number == value + 1)
                        {
                            _deviceModel.Controller.SelectedPressureParameterSet = pressureParameterSet;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Bits 0..3 encode the state as a run of set bits from bit 0 upward: 0000 is state 0, 0001
        /// is state 1, 0011 is state 2, and 0111 is state 3. Any other pattern, such as 0010 or
        /// anything with bit 3 set, reads as -1.
        /// </summary>
        public int SelectedDeviceStateIndex
        {
            get
            {
                if (_controlWordParameter != null)
                {
                    bool bit0IsSet = _controlWordParameter.Value.IsBitSet(0);
                    bool bit1IsSet = _controlWordParameter.Value.IsBitSet(1);
                    bool bit2IsSet = _controlWordParameter.Value.IsBitSet(2);
                    bool bit3IsSet = _controlWordParameter.Value.IsBitSet(3);

                    // The checks are exhaustive over the four low bits, so higher bits such as the
                    // feature flags in bits 8..15 do not affect the result.
                    if (!bit0IsSet && !bit1IsSet && !bit2IsSet && !bit3IsSet)
                    {
                        return 0;
                    }

                    if (bit0IsSet && !bit1IsSet && !bit2IsSet && !bit3IsSet)
                    {
                        return 1;
                    }

                    if (bit0IsSet && bit1IsSet && !bit2IsSet && !bit3IsSet)
                    {
                        return 2;
                    }

                    if (bit0IsSet && bit1IsSet && bit2IsSet && !bit3IsSet)
                    {
                        return 3;
                    }
                }

                // Reached both when the parameter is missing and when the low bits hold a pattern
                // outside the four known ones.
                return -1;
            }

            set
            {
                if (_controlWordParameter != null)
                {
                    // Starts from the current word so only bits 0..3 change. A word with bit 9 set
                    // that is switched to state 2 keeps bit 9 and gets low bits 0011.
                    long newValue = _controlWordParameter.Value;
                    switch (value)
                    {
                        case 0:
                            BitOperations.SetBit(ref newValue, 0, false);
                            BitOperations.SetBit(ref newValue, 1, false);
                            BitOperations.SetBit(ref newValue, 2, false);
                            BitOperations.SetBit(ref newValue, 3, false);
                            break;
                        case 1:
                            BitOperations.SetBit(ref newValue, 0, true);
                            BitOperations.SetBit(ref newValue, 1, false);
                            BitOperations.SetBit(ref newValue, 2, false);
                            BitOperations.SetBit(ref newValue, 3, false);
                            break;
                        case 2:
                            BitOperations.SetBit(ref newValue, 0, true);
                            BitOperations.SetBit(ref newValue, 1, true);
                            BitOperations.SetBit(ref newValue, 2, false);
                            BitOperations.SetBit(ref newValue, 3, false);
                            break;
                        case 3:
                            BitOperations.SetBit(ref newValue, 0, true);
                            BitOperations.SetBit(ref newValue, 1, true);
                            BitOperations.SetBit(ref newValue, 2, true);
                            BitOperations.SetBit(ref newValue, 3, false);
                            break;
                        // Values outside 0..3, including -1, return before any write or
                        // activation, so binding -1 back to the property has no effect on the
                        // device.
                        default:
                            return;
                    }

                    // Written only after the whole bit pattern has been built, so the device
                    // receives a single write per state change.
                    _controlWordParameter.SetWriteLock(newValue);
                    _deviceModel.DeviceShell.Write(_controlWordParameter,
                        _controlWordParameter.ToByteArray(newValue));

                    if (IsActive)
                    {
                        activateImmediately();
                    }
                }
            }
        }

        /// <summary>
        /// Passes the raw device value through without offset, unlike the pressure-set index.
        /// Returns -1 when the parameter is missing.
        /// </summary>
        public int SelectedHybridModeIndex
        {
            get
            {
                if (_hybridModeParameter != null)
                {
                    return (int) _hybridModeParameter.Value;
                }

                return -1;
            }

            set
            {
                if (_hybridModeParameter != null)
                {
                    // The int value widens to the same long used by the other setters'
                    // SetWriteLock and ToByteArray calls.
                    _hybridModeParameter.SetWriteLock(value);
                    _deviceModel.DeviceShell.Write(_hybridModeParameter,
                        _hybridModeParameter.ToByteArray(value));

                    if (IsActive)
                    {
                        activateImmediately();
                    }
                }
            }
        }

        /// <summary>
        /// Bit 8 of the control word. The getter reads false when the parameter is missing.
        /// </summary>
        public bool IsPressureControllerEnabled
        {
            get { return _controlWordParameter != null && _controlWordParameter.Value.IsBitSet(8); }

            set
            {
                if (_controlWordParameter != null)
                {
                    // Read-modify-write on the current word, so only bit 8 changes and the state
                    // bits and other flags stay as they were.
                    long newValue = _controlWordParameter.Value;
                    BitOperations.SetBit(ref newValue, 8, value);

                    _controlWordParameter.SetWriteLock(newValue);
                    _deviceModel.DeviceShell.Write(_controlWordParameter,
                        _controlWordParameter.ToByteArray(newValue));

                    if (IsActive)
                    {
                        activateImmediately();
                    }
                }
            }
        }

        /// <summary>
        /// Bit 9 of the control word. When this range is active, the setter also keeps the pump
        /// model's selected control mode in step.
        /// </summary>
        public bool IsSlaveModeEnabled
        {
            get { return _controlWordParameter != null && _controlWordParameter.Value.IsBitSet(9); }

            set
            {
                if (_controlWordParameter != null)
                {
                    long newValue = _controlWordParameter.Value;
                    BitOperations.SetBit(ref newValue, 9, value);

                    _controlWordParameter.SetWriteLock(newValue);
                    _deviceModel.DeviceShell.Write(_controlWordParameter,
                        _controlWordParameter.ToByteArray(newValue));

                    if (IsActive)
                    {
                        activateImmediately();
                        // Reads the flag back from the parameter's current Value rather than from
                        // the value being set, so the mode switch follows whatever the parameter
                        // holds after the write call.
                        if (IsSlaveModeEnabled)
                        {
                            // SlaveMode is only selected when the model lists it as supported.
                            // Otherwise the bit is written but the selected mode stays as it was.
                            if (_deviceModel.SupportedControlModes.Contains(RadialPistonPumpControlMode.SlaveMode))
                            {
                                _deviceModel.SelectedControlMode = RadialPistonPumpControlMode.SlaveMode;
                            }
                        }
                        else if (_deviceModel.SelectedControlMode == RadialPistonPumpControlMode.SlaveMode)
                        {
                            // Clearing the flag only reverts the selection when SlaveMode is the
                            // one selected, and it falls back to CurrentControlMode. Other
                            // selections are left alone.
                            _deviceModel.SelectedControlMode = _deviceModel.CurrentControlMode;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Bit 10 of the control word, updated with the same read-modify-write, write and activate
        /// sequence as the other flags.
        /// </summary>
        public bool IsLeakageCompensationEnabled
        {
            get { return _controlWordParameter != null && _controlWordParameter.Value.IsBitSet(10); }

            set
            {
                if (_controlWordParameter != null)
                {
                    long newValue = _controlWordParameter.Value;
                    BitOperations.SetBit(ref newValue, 10, value);

                    _controlWordParameter.SetWriteLock(newValue);
                    _deviceModel.DeviceShell.Write(_controlWordParameter,
                        _controlWordParameter.ToByteArray(newValue));

                    if (IsActive)
                    {
                        activateImmediately();
                    }
                }
            }
        }

        /// <summary>
        /// Bit 11 of the control word, with the same write sequence.
        /// </summary>
        public bool IsPowerLimitationEnabled
        {
            get { return _controlWordParameter != null && _controlWordParameter.Value.IsBitSet(11); }

            set
            {
                if (_controlWordParameter != null)
                {
                    long newValue = _controlWordParameter.Value;
                    BitOperations.SetBit(ref newValue, 11, value);

                    _controlWordParameter.SetWriteLock(newValue);
                    _deviceModel.DeviceShell.Write(_controlWordParameter,
                        _controlWordParameter.ToByteArray(newValue));

                    if (IsActive)
                    {
                        activateImmediately();
                    }
                }
            }
        }

        /// <summary>
        /// Bit 13 of the control word. Bit 12 is not touched by any property here, so its value is
        /// preserved by every read-modify-write.
        /// </summary>
        public bool IsHoldPressureEnabled
        {
            get { return _controlWordParameter != null && _controlWordParameter.Value.IsBitSet(13); }

            set
            {
                if (_controlWordParameter != null)
                {
                    long newValue = _controlWordParameter.Value;
                    BitOperations.SetBit(ref newValue, 13, value);

                    _controlWordParameter.SetWriteLock(newValue);
                    _deviceModel.DeviceShell.Write(_controlWordParameter,
                        _controlWordParameter.ToByteArray(newValue));

                    if (IsActive)
                    {
                        activateImmediately();
                    }
                }
            }
        }

        /// <summary>
        /// Bit 14 of the control word, with the same write sequence.
        /// </summary>
        public bool IsHoldPressureForced
        {
            get { return _controlWordParameter != null && _controlWordParameter.Value.IsBitSet(14); }

            set
            {
                if (_controlWordParameter != null)
                {
                    long newValue = _controlWordParameter.Value;
                    BitOperations.SetBit(ref newValue, 14, value);

                    _controlWordParameter.SetWriteLock(newValue);
                    _deviceModel.DeviceShell.Write(_controlWordParameter,
                        _controlWordParameter.ToByteArray(newValue));

                    if (IsActive)
                    {
                        activateImmediately();
                    }
                }
            }
        }

        /// <summary>
        /// Bit 15 of the control word, with the same write sequence.
        /// </summary>
        public bool IsRampStopEnabled
        {
            get { return _controlWordParameter != null && _controlWordParameter.Value.IsBitSet(15); }

            set
            {
                if (_controlWordParameter != null)
                {
                    long newValue = _controlWordParameter.Value;
                    BitOperations.SetBit(ref newValue, 15, value);

                    _controlWordParameter.SetWriteLock(newValue);
                    _deviceModel.DeviceShell.Write(_controlWordParameter,
                        _controlWordParameter.ToByteArray(newValue));

                    if (IsActive)
                    {
                        activateImmediately();
                    }
                }
            }
        }

        /// <summary>
        /// Resolves parsetitf to an interface number, then vlvtrdpar_&lt;number&gt; to a referenced
        /// input parameter. From that input it produces a text window for this range. Whenever a
        /// step cannot be resolved, it falls back to the bare RangeNumber as text.
        /// </summary>
        public string RangeAsString
        {
            get
            {
                // With parsetitf missing the interface number is 0, which looks up vlvtrdpar_0.
                DeviceParameter inputDeviceParameter = getInputDeviceParameter(getInterfaceNumber());
                if (inputDeviceParameter == null)
                {
                    return RangeNumber.ToString();
                }

                // Inputs whose internal names start with "an" and end with "val" are analog inputs
                // whose scale comes from a sibling type parameter. All other integer inputs are
                // scaled by the fractions further down.
                if (inputDeviceParameter.InternalName.StartsWith("an") &&
                    inputDeviceParameter.InternalName.EndsWith("val"))
                {
                    // String.Replace swaps every occurrence of "val" in the name for "typ", not
                    // just the suffix.
                    var inputTypeDeviceParameter =
                        _deviceModel.DeviceShell.DeviceParameterList.Find(inputDeviceParameter.InternalName.Replace("val", "typ"))
                            as IntegerDeviceParameter;
                    // When the type parameter is missing, control skips the else branch and ends
                    // at the final RangeNumber fallback.
                    if (inputTypeDeviceParameter != null)
                    {
                        return getRangeAsStringForAnalogInput(inputTypeDeviceParameter);
                    }
                }
                else
                {
                    var integerDeviceParameter = inputDeviceParameter as IntegerDeviceParameter;
                    if (integerDeviceParameter != null)
                    {
                        // Without a percentage notation the unit stays empty and the fractions are
                        // multiplied by 1 << 14, which is 16384. For range 1 that gives "0.."
                        // followed by 0.16*16384, about 2621.44.
                        var unit = string.Empty;
                        int factorForUnit = 1 << 14;
                        // Only the first PercentageValueNotation counts. Once it is found, the
                        // scale is 100 and the unit is " %".
                        foreach (IValueNotation valueNotation in integerDeviceParameter.ValueNotations)
                        {
                            if (valueNotation is PercentageValueNotation)
                            {
                                unit = " %";
                                factorForUnit = 100;
                                break;
                            }
                        }

                        // Range n covers about 0.1+0.05n of full scale, plus or minus 0.01, with
                        // ranges 1 and 16 open at the ends. Range 2 with percent notation is built
                        // from 0.19*100 and 0.21*100, nominally "19..21 %". Because these are
                        // double products, the printed digits can differ in the last places.
                        switch (RangeNumber)
                        {
                            case 1:
                                return "0.." + (0.16*factorForUnit) + unit;
                            case 2:
                                return (0.19*factorForUnit) + ".." + (0.21*factorForUnit) + unit;
                            case 3:
                                return (0.24*factorForUnit) + ".." + (0.26*factorForUnit) + unit;
                            case 4:
                                return (0.29*factorForUnit) + ".." + (0.31*factorForUnit) + unit;
                            case 5:
                                return (0.34*factorForUnit) + ".." + (0.36*factorForUnit) + unit;
                            case 6:
                                return (0.39*factorForUnit) + ".." + (0.41*factorForUnit) + unit;
                            case 7:
                                return (0.44*factorForUnit) + ".." + (0.46*factorForUnit) + unit;
                            case 8:
                                return (0.49*factorForUnit) + ".." + (0.51*factorForUnit) + unit;
                            case 9:
                                return (0.54*factorForUnit) + ".." + (0.56*factorForUnit) + unit;
                            case 10:
                                return (0.59*factorForUnit) + ".." + (0.61*factorForUnit) + unit;
                            case 11:
                                return (0.64*factorForUnit) + ".." + (0.66*factorForUnit) + unit;
                            case 12:
                                return (0.69*factorForUnit) + ".." + (0.71*factorForUnit) + unit;
                            case 13:
                                return (0.74*factorForUnit) + ".." + (0.76*factorForUnit) + unit;
                            case 14:
                                return (0.79*factorForUnit) + ".." + (0.81*factorForUnit) + unit;
                            case 15:
                                return (0.84*factorForUnit) + ".." + (0.86*factorForUnit) + unit;
                            case 16:
                                // The upper bound here is the literal text "100", not a product
                                // with factorForUnit, so only the lower bound follows the scale.
                                return (0.89*factorForUnit) + "..100" + unit;
                        }
                    }
                }

                // Reached for range numbers outside 1..16, for non-integer inputs, and when the
                // analog type parameter is missing.
                return RangeNumber.ToString();
            }
        }

        /// <summary>
        /// These three accessors expose the resolved array elements directly and return null when
        /// the matching array was not found.
        /// </summary>
        public IntegerDeviceParameter PressureParameterSetParameter
        {
            get { return _pressureParameterSetParameter; }
        }

        public IntegerDeviceParameter ControlWordParameter
        {
            get { return _controlWordParameter; }
        }

        public IntegerDeviceParameter HybridModeParameter
        {
            get { return _hybridModeParameter; }
        }

        /// <summary>
        /// When the device is not offline, writes 0 to the enable parameter. Only in that write's
        /// success callback does it write 1, which keeps the order 0 then 1. If the first write
        /// does not succeed, the second is never sent. Callers invoke it only after IsActive is
        /// true, which guarantees the enable parameter is non-null.
        /// </summary>
        private void activateImmediately()
        {
            // Offline, nothing is written, so setters only change their own parameter without the
            // enable pulse.
            if (_deviceModel.DeviceShell.DeviceConnectionType != DeviceConnectionType.Offline)
            {
                _parameterSetSwitchEnableParameter.SetWriteLock(0);
                _deviceModel.DeviceShell.Write(_parameterSetSwitchEnableParameter,
                    _parameterSetSwitchEnableParameter.ToByteArray(0),
                    successCompleteAction: x =>
                    {
                        _parameterSetSwitchEnableParameter.SetWriteLock(1);
                        _deviceModel.DeviceShell.Write(_parameterSetSwitchEnableParameter,
                            _parameterSetSwitchEnableParameter.ToByteArray(1));
                    });
            }
        }

        /// <summary>
        /// Returns the value of parsetitf narrowed to int, or 0 when that parameter is missing or
        /// not an integer parameter.
        /// </summary>
        private int getInterfaceNumber()
        {
            var interfaceDeviceParameter = _deviceModel.DeviceShell.DeviceParameterList.Find("parsetitf") as IntegerDeviceParameter;
            if (interfaceDeviceParameter != null)
            {
                return (int) interfaceDeviceParameter.Value;
            }

            return 0;
        }

        /// <summary>
        /// vlvtrdpar_&lt;n&gt; holds a value that CalcReferencedParameter resolves against the
        /// device shell into another parameter. The result is kept only if it is an
        /// IntegerDeviceParameter, and is null otherwise.
        /// </summary>
        private DeviceParameter getInputDeviceParameter(int interfaceNumber)
        {
            var inputDeviceParameter =
                _deviceModel.DeviceShell.DeviceParameterList.Find("vlvtrdpar_" + interfaceNumber) as
                    IntegerDeviceParameter;
            // A missing or non-integer vlvtrdpar_<n> makes RangeAsString fall back to the plain
            // range number.
            if (inputDeviceParameter == null)
            {
                return null;
            }

            return DeviceParameter.CalcReferencedParameter(inputDeviceParameter.Value, _deviceModel.DeviceShell) as
                   IntegerDeviceParameter;
        }

        /// <summary>
        /// Maps the analog input type and RangeNumber to a fixed window. Types 1, 3, 6 and 9 use
        /// the -10..10 table, types 2, 4, 7 and 10 the 0..10 table, and types 5, 8, 11 and 12 the
        /// 4..20 table. Each table applies the same fractions of span as the non-analog branch.
        /// </summary>
        private string getRangeAsStringForAnalogInput(
            IntegerDeviceParameter inputTypeDeviceParameter)
        {
            // The unit is chosen separately from the table. Types 3 and 6 get " mA" but read from
            // the -10..10 table, so type 3 with range 1 yields "-10..-6.8 mA". Types outside 1..12
            // get no unit.
            string unit = string.Empty;
            if (inputTypeDeviceParameter.Value == 1 || inputTypeDeviceParameter.Value == 2 ||
                inputTypeDeviceParameter.Value == 9 || inputTypeDeviceParameter.Value == 10)
            {
                unit = " V";
            }
            else if (inputTypeDeviceParameter.Value == 3 || inputTypeDeviceParameter.Value == 4 ||
                     inputTypeDeviceParameter.Value == 5 || inputTypeDeviceParameter.Value == 6 ||
                     inputTypeDeviceParameter.Value == 7 || inputTypeDeviceParameter.Value == 8 ||
                     inputTypeDeviceParameter.Value == 11 || inputTypeDeviceParameter.Value == 12)
            {
                unit = " mA";
            }

            // Each case checks the three type groups in turn. A type matching none of them breaks
            // out to the RangeNumber fallback.
            switch (RangeNumber)
            {
                case 1:
                    if (inputTypeDeviceParameter.Value == 1 || inputTypeDeviceParameter.Value == 3 ||
                        inputTypeDeviceParameter.Value == 6 || inputTypeDeviceParameter.Value == 9)
                    {
                        // Worked example for the -10..10 table: range n is centred on n-8 with a
                        // width of plus or minus 0.2, so range 8 is "-0.2..0.2". Range 1 instead
                        // runs open from -10.
                        return "-10..-6.8" + unit;
                    }

                    if (inputTypeDeviceParameter.Value == 2 || inputTypeDeviceParameter.Value == 4 ||
                        inputTypeDeviceParameter.Value == 7 || inputTypeDeviceParameter.Value == 10)
                    {
                        // Worked example for the 0..10 table: range n is centred on 1+0.5n with a
                        // width of plus or minus 0.1, so type 2 with range 3 gives "2.4..2.6 V".
                        return "0..1.6" + unit;
                    }

                    if (inputTypeDeviceParameter.Value == 5 || inputTypeDeviceParameter.Value == 8 ||
                        inputTypeDeviceParameter.Value == 11 ||
                        inputTypeDeviceParameter.Value == 12)
                    {
                        // Worked example for the 4..20 table: range n is centred on 5.6+0.8n with
                        // a width of plus or minus 0.16, so type 12 with range 2 gives "7.04..7.36
                        // mA".
                        return "4..6.56" + unit;
                    }

                    break;
                case 2:
                    if (inputTypeDeviceParameter.Value == 1 || inputTypeDeviceParameter.Value == 3 ||
                        inputTypeDeviceParameter.Value == 6 || inputTypeDeviceParameter.Value == 9)
                    {
                        return "-6.2..-5.8" + unit;
                    }

                    if (inputTypeDeviceParameter.Value == 2 || inputTypeDeviceParameter.Value == 4 ||
                        inputTypeDeviceParameter.Value == 7 || inputTypeDeviceParameter.Value == 10)
                    {
                        return "1.9..2.1" + unit;
                    }

                    if (inputTypeDeviceParameter.Value == 5 || inputTypeDeviceParameter.Value == 8 ||
                        inputTypeDeviceParameter.Value == 11 ||
                        inputTypeDeviceParameter.Value == 12)
                    {
                        return "7.04..7.36" + unit;
                    }

                    break;
                case 3:
                    if (inputTypeDeviceParameter.Value == 1 || inputTypeDeviceParameter.Value == 3 ||
                        inputTypeDeviceParameter.Value == 6 || inputTypeDeviceParameter.Value == 9)
                    {
                        return "-5.2..-4.8" + unit;
                    }

                    if (inputTypeDeviceParameter.Value == 2 || inputTypeDeviceParameter.Value == 4 ||
                        inputTypeDeviceParameter.Value == 7 || inputTypeDeviceParameter.Value == 10)
                    {
                        return "2.4..2.6" + unit;
                    }

                    if (inputTypeDeviceParameter.Value == 5 || inputTypeDeviceParameter.Value == 8 ||
                        inputTypeDeviceParameter.Value == 11 ||
                        inputTypeDeviceParameter.Value == 12)
                    {
                        return "7.84..8.16" + unit;
                    }

                    break;
                case 4:
                    if (inputTypeDeviceParameter.Value == 1 || inputTypeDeviceParameter.Value == 3 ||
                        inputTypeDeviceParameter.Value == 6 || inputTypeDeviceParameter.Value == 9)
                    {
                        return "-4.2..-3.8" + unit;
                    }

                    if (inputTypeDeviceParameter.Value == 2 || inputTypeDeviceParameter.Value == 4 ||
                        inputTypeDeviceParameter.Value == 7 || inputTypeDeviceParameter.Value == 10)
                    {
                        return "2.9..3.1" + unit;
                    }

                    if (inputTypeDeviceParameter.Value == 5 || inputTypeDeviceParameter.Value == 8 ||
                        inputTypeDeviceParameter.Value == 11 ||
                        inputTypeDeviceParameter.Value == 12)
                    {
                        return "8.64..8.96" + unit;
                    }

                    break;
                case 5:
                    if (inputTypeDeviceParameter.Value == 1 || inputTypeDeviceParameter.Value == 3 ||
                        inputTypeDeviceParameter.Value == 6 || inputTypeDeviceParameter.Value == 9)
                    {
                        return "-3.2..-2.8" + unit;
                    }

                    if (inputTypeDeviceParameter.Value == 2 || inputTypeDeviceParameter.Value == 4 ||
                        inputTypeDeviceParameter.Value == 7 || inputTypeDeviceParameter.Value == 10)
                    {
                        return "3.4..3.6" + unit;
                    }

                    if (inputTypeDeviceParameter.Value == 5 || inputTypeDeviceParameter.Value == 8 ||
                        inputTypeDeviceParameter.Value == 11 || inputTypeDeviceParameter.Value == 12)
                    {
                        return "9.44..9.76" + unit;
                    }

                    break;
                case 6:
                    if (inputTypeDeviceParameter.Value == 1 || inputTypeDeviceParameter.Value == 3 ||
                        inputTypeDeviceParameter.Value == 6 || inputTypeDeviceParameter.Value == 9)
                    {
                        return "-2.2..-1.8" + unit;
                    }

                    if (inputTypeDeviceParameter.Value == 2 || inputTypeDeviceParameter.Value == 4 ||
                        inputTypeDeviceParameter.Value == 7 || inputTypeDeviceParameter.Value == 10)
                    {
                        return "3.9..4.1" + unit;
                    }

                    if (inputTypeDeviceParameter.Value == 5 || inputTypeDeviceParameter.Value == 8 ||
                        inputTypeDeviceParameter.Value == 11 ||
                        inputTypeDeviceParameter.Value == 12)
                    {
                        return "10.24..10.56" + unit;
                    }

                    break;
                case 7:
                    if (inputTypeDeviceParameter.Value == 1 || inputTypeDeviceParameter.Value == 3 ||
                        inputTypeDeviceParameter.Value == 6 || inputTypeDeviceParameter.Value == 9)
                    {
                        return "-1.2..-0.8" + unit;
                    }

                    if (inputTypeDeviceParameter.Value == 2 || inputTypeDeviceParameter.Value == 4 ||
                        inputTypeDeviceParameter.Value == 7 || inputTypeDeviceParameter.Value == 10)
                    {
                        return "4.4..4.6" + unit;
                    }

                    if (inputTypeDeviceParameter.Value == 5 || inputTypeDeviceParameter.Value == 8 ||
                        inputTypeDeviceParameter.Value == 11 ||
                        inputTypeDeviceParameter.Value == 12)
                    {
                        return "11.04..11.36" + unit;
                    }

                    break;
                case 8:
                    if (inputTypeDeviceParameter.Value == 1 || inputTypeDeviceParameter.Value == 3 ||
                        inputTypeDeviceParameter.Value == 6 || inputTypeDeviceParameter.Value == 9)
                    {
                        return "-0.2..0.2" + unit;
                    }

                    if (inputTypeDeviceParameter.Value == 2 || inputTypeDeviceParameter.Value == 4 ||
                        inputTypeDeviceParameter.Value == 7 || inputTypeDeviceParameter.Value == 10)
                    {
                        return "4.9..5.1" + unit;
                    }

                    if (inputTypeDeviceParameter.Value == 5 || inputTypeDeviceParameter.Value == 8 ||
                        inputTypeDeviceParameter.Value == 11 ||
                        inputTypeDeviceParameter.Value == 12)
                    {
                        return "11.84..12.16" + unit;
                    }

                    break;
                case 9:
                    if (inputTypeDeviceParameter.Value == 1 || inputTypeDeviceParameter.Value == 3 ||
                        inputTypeDeviceParameter.Value == 6 || inputTypeDeviceParameter.Value == 9)
                    {
                        return "0.8..1.2" + unit;
                    }

                    if (inputTypeDeviceParameter.Value == 2 || inputTypeDeviceParameter.Value == 4 ||
                        inputTypeDeviceParameter.Value == 7 || inputTypeDeviceParameter.Value == 10)
                    {
                        return "5.4..5.6" + unit;
                    }

                    if (inputTypeDeviceParameter.Value == 5 || inputTypeDeviceParameter.Value == 8 ||
                        inputTypeDeviceParameter.Value == 11 ||
                        inputTypeDeviceParameter.Value == 12)
                    {
                        return "12.64..12.96" + unit;
                    }

                    break;
                case 10:
                    if (inputTypeDeviceParameter.Value == 1 || inputTypeDeviceParameter.Value == 3 ||
                        inputTypeDeviceParameter.Value == 6 || inputTypeDeviceParameter.Value == 9)
                    {
                        return "1.8..2.2" + unit;
                    }

                    if (inputTypeDeviceParameter.Value == 2 || inputTypeDeviceParameter.Value == 4 ||
                        inputTypeDeviceParameter.Value == 7 || inputTypeDeviceParameter.Value == 10)
                    {
                        return "5.9..6.1" + unit;
                    }

                    if (inputTypeDeviceParameter.Value == 5 || inputTypeDeviceParameter.Value == 8 ||
                        inputTypeDeviceParameter.Value == 11 || inputTypeDeviceParameter.Value == 12)
                    {
                        return "13.44..13.76" + unit;
                    }

                    break;
                case 11:
                    if (inputTypeDeviceParameter.Value == 1 || inputTypeDeviceParameter.Value == 3 ||
                        inputTypeDeviceParameter.Value == 6 || inputTypeDeviceParameter.Value == 9)
                    {
                        return "2.8..3.2" + unit;
                    }

                    if (inputTypeDeviceParameter.Value == 2 || inputTypeDeviceParameter.Value == 4 ||
                        inputTypeDeviceParameter.Value == 7 || inputTypeDeviceParameter.Value == 10)
                    {
                        return "6.4..6.6" + unit;
                    }

                    if (inputTypeDeviceParameter.Value == 5 || inputTypeDeviceParameter.Value == 8 ||
                        inputTypeDeviceParameter.Value == 11 ||
                        inputTypeDeviceParameter.Value == 12)
                    {
                        return "14.24..14.56" + unit;
                    }

                    break;
                case 12:
                    if (inputTypeDeviceParameter.Value == 1 || inputTypeDeviceParameter.Value == 3 ||
                        inputTypeDeviceParameter.Value == 6 || inputTypeDeviceParameter.Value == 9)
                    {
                        return "3.8..4.2" + unit;
                    }

                    if (inputTypeDeviceParameter.Value == 2 || inputTypeDeviceParameter.Value == 4 ||
                        inputTypeDeviceParameter.Value == 7 || inputTypeDeviceParameter.Value == 10)
                    {
                        return "6.9..7.1" + unit;
                    }

                    if (inputTypeDeviceParameter.Value == 5 || inputTypeDeviceParameter.Value == 8 ||
                        inputTypeDeviceParameter.Value == 11 ||
                        inputTypeDeviceParameter.Value == 12)
                    {
                        return "15.04..15.36" + unit;
                    }

                    break;
                case 13:
                    if (inputTypeDeviceParameter.Value == 1 || inputTypeDeviceParameter.Value == 3 ||
                        inputTypeDeviceParameter.Value == 6 || inputTypeDeviceParameter.Value == 9)
                    {
                        return "4.8..5.2" + unit;
                    }

                    if (inputTypeDeviceParameter.Value == 2 || inputTypeDeviceParameter.Value == 4 ||
                        inputTypeDeviceParameter.Value == 7 || inputTypeDeviceParameter.Value == 10)
                    {
                        return "7.4..7.6" + unit;
                    }

                    if (inputTypeDeviceParameter.Value == 5 || inputTypeDeviceParameter.Value == 8 ||
                        inputTypeDeviceParameter.Value == 11 ||
                        inputTypeDeviceParameter.Value == 12)
                    {
                        return "15.84..16.16" + unit;
                    }

                    break;
                case 14:
                    if (inputTypeDeviceParameter.Value == 1 || inputTypeDeviceParameter.Value == 3 ||
                        inputTypeDeviceParameter.Value == 6 || inputTypeDeviceParameter.Value == 9)
                    {
                        return "5.8..6.2" + unit;
                    }

                    if (inputTypeDeviceParameter.Value == 2 || inputTypeDeviceParameter.Value == 4 ||
                        inputTypeDeviceParameter.Value == 7 || inputTypeDeviceParameter.Value == 10)
                    {
                        return "7.9..8.1" + unit;
                    }

                    if (inputTypeDeviceParameter.Value == 5 || inputTypeDeviceParameter.Value == 8 ||
                        inputTypeDeviceParameter.Value == 11 ||
                        inputTypeDeviceParameter.Value == 12)
                    {
                        return "16.64..16.96" + unit;
                    }

                    break;
                case 15:
                    if (inputTypeDeviceParameter.Value == 1 || inputTypeDeviceParameter.Value == 3 ||
                        inputTypeDeviceParameter.Value == 6 || inputTypeDeviceParameter.Value == 9)
                    {
                        return "6.8..7.2" + unit;
                    }

                    if (inputTypeDeviceParameter.Value == 2 || inputTypeDeviceParameter.Value == 4 ||
                        inputTypeDeviceParameter.Value == 7 || inputTypeDeviceParameter.Value == 10)
                    {
                        return "8.4..8.6" + unit;
                    }

                    if (inputTypeDeviceParameter.Value == 5 || inputTypeDeviceParameter.Value == 8 ||
                        inputTypeDeviceParameter.Value == 11 ||
                        inputTypeDeviceParameter.Value == 12)
                    {
                        return "17.44..17.76" + unit;
                    }

                    break;
                // Range 16 is open at the top and ends at each table's full-scale value of 10, 10
                // or 20.
                case 16:
                    if (inputTypeDeviceParameter.Value == 1 || inputTypeDeviceParameter.Value == 3 ||
                        inputTypeDeviceParameter.Value == 6 || inputTypeDeviceParameter.Value == 9)
                    {
                        return "7.8..10" + unit;
                    }

                    if (inputTypeDeviceParameter.Value == 2 || inputTypeDeviceParameter.Value == 4 ||
                        inputTypeDeviceParameter.Value == 7 || inputTypeDeviceParameter.Value == 10)
                    {
                        return "8.9..10" + unit;
                    }

                    if (inputTypeDeviceParameter.Value == 5 || inputTypeDeviceParameter.Value == 8 ||
                        inputTypeDeviceParameter.Value == 11 ||
                        inputTypeDeviceParameter.Value == 12)
                    {
                        return "18.24..20" + unit;
                    }

                    break;
            }

            // Reached for range numbers outside 1..16 and for type values outside 1..12.
            return RangeNumber.ToString();
        }
    }
}
