/*
 * Presents one device fault reaction as bindable state. Each checkbox property reads a single bit
 * of the fault reaction's integer device parameter, and each setter changes that bit in a copy of
 * the value and writes it back through the device shell. The two drop-down selections cache bits
 * 5-7 (NVCE) and bits 0-2 (DCV4) in fields, which are refreshed from the parameter whenever its
 * Value changes. Changes to the parameter's Value, to the device access level and to the main
 * window's user level are forwarded as property notifications, so the bit, counter and enablement
 * bindings re-read their values.
 */
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.FaultReactions;
using System.Collections.Generic;
using System.ComponentModel;
using static Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.FaultReactions.Properties.Resources;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.FaultReactions
{
    public class FaultReactionViewModel : Windows.ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Backing field for the NVCE drop-down, holding only bits 5-7 of the parameter; it is set
        /// either by the user through the property setter or from the device by
        /// UpdateSelectedFaultReactionValue.
        /// </summary>
        private int _selectedFaultReactionValueNvce;
        /// <summary>
        /// Backing field for the DCV4 drop-down, holding bits 0-2 of the parameter, so any value
        /// from 0 to 7 can be stored here even though the list offers 0 to 4.
        /// </summary>
        private int _selectedFaultReactionValueDcv4;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public FaultReactionViewModel(FaultReaction faultReaction)
        {
            // Every other property derives from this fault reaction, so it is assigned before
            // anything below reads FaultReactionDeviceParameter or DeviceModel.
            FaultReaction = faultReaction;
            // Without a parameter, no device events are subscribed and both selections keep their
            // default of 0; only the main window subscription below can still happen.
            if (FaultReactionDeviceParameter != null)
            {
                FaultReactionDeviceParameter.PropertyChanged += new PropertyChangedEventHandler(
                    (s, a) =>
                    {
                        // Only Value changes matter here. Each listed property is computed from
                        // Value, so each is re-raised to make its binding re-read the new bits.
                        // The drop-down fields are refreshed first so that their own notifications
                        // carry the device's current bits.
                        if (a.PropertyName == nameof(FaultReactionDeviceParameter.Value))
                        {
                            UpdateSelectedFaultReactionValue();
                            OnPropertyChanged(nameof(IsBit00Set));
                            OnPropertyChanged(nameof(IsBit01Set));
                            OnPropertyChanged(nameof(IsBit02Set));
                            OnPropertyChanged(nameof(IsBit03Set));
                            OnPropertyChanged(nameof(IsBit04Set));
                            OnPropertyChanged(nameof(IsBit12Set));
                            OnPropertyChanged(nameof(IsBit13Set));
                            OnPropertyChanged(nameof(FaultReactionConfigValue));
                            OnPropertyChanged(nameof(FaultCounter));
                            OnPropertyChanged(nameof(IsEnabledForConfiguration));
                        }
                    });

                // DeviceModel is reached through the parameter's device shell, so this
                // subscription needs both a HydraulicDeviceModel and an access level monitor.
                if (DeviceModel?.AccessLevelMonitor != null)
                {
                    DeviceModel.AccessLevelMonitor.PropertyChanged += new PropertyChangedEventHandler(
                        (s, a) =>
                        {
                            // The access level is one of the inputs of IsEnabledForConfiguration,
                            // so that is the only property that needs re-evaluating.
                            if (a.PropertyName == nameof(DeviceModel.AccessLevelMonitor.CurrentAccessLevel))
                            {
                                OnPropertyChanged(nameof(IsEnabledForConfiguration));
                            }
                        });
                }

                // Refresh the selected fault reaction value.
                UpdateSelectedFaultReactionValue();
            }
            // MainViewModel is looked up from the application's main window at this moment; if the
            // window or its data context is not there yet, this instance never observes user level
            // changes.
            if (MainViewModel != null)
            {
                MainViewModel.PropertyChanged += new PropertyChangedEventHandler(
                    (s, a) => 
                    {
                        // A UserLevel change is the trigger for re-reading
                        // IsEnabledForConfiguration, which checks IsMinInUserLevelTeststand on the
                        // main view model.
                        if (a.PropertyName == nameof(MainViewModel.UserLevel))
                        {
                            OnPropertyChanged(nameof(IsEnabledForConfiguration));
                        }
                    });
            }
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The list of actions for the fault reaction NVCE.
        /// This list is associated to a combobox control with the 
        /// NVCE config parameter.
        /// </summary>
        public List<int> AvailableFaultReactionValuesNvce { get; } = new List<int>
            {
                0,
                32,
                64,
                128
            };

        /// <summary>
        /// The list of actions for the fault reaction DCV4.
        /// This list is associated to a combobox control with the 
        /// DCV4 config parameter.
        /// </summary>
        public List<int> AvailableFaultReactionValuesDcv4 { get; } = new List<int>
            {
                0,
                1,
                2,
                3,
                4
            };

        #region DCV32  Fault Reaction Bit0  - State Determination
        /// <summary>
        /// Checkbox state for bit 0. The getter returns false when there is no parameter. The
        /// setter changes only bit 0 of the value as read and writes the whole value to the device.
        /// Bit 0 is also one of the three bits that SelectedFaultReactionValueDcv4 writes.
        /// </summary>
        public bool IsBit00Set
        {
            get
            {
                return FaultReactionDeviceParameter != null
                        ? BitOperations.IsBitSet(FaultReactionDeviceParameter.Value, 0)
                        : false;
            }
            set
            {
                // Sets the Bit00 of FaultReactionParameter
                if (FaultReactionDeviceParameter != null)
                {
                    // Example: for a Value of 0b1010, setting true gives 0b1011 (11), and setting
                    // false leaves 0b1010.
                    long longValue = (long)FaultReactionDeviceParameter.Value;
                    BitOperations.SetBit(ref longValue, 0, value);
                    // The new value is passed to SetWriteLock before the device write; every
                    // setter in this class that changes the parameter ends with this same pair of
                    // calls.
                    FaultReactionDeviceParameter.SetWriteLock(longValue);
                    // The setter raises no notification itself; the checkbox refreshes when the
                    // parameter reports a Value change, which the constructor's handler forwards.
                    DeviceModel.DeviceShell.Write(FaultReactionDeviceParameter, FaultReactionDeviceParameter.ToByteArray(longValue),
                                true, true, true, true, true);
                }
            }
        }
        #endregion

        #region DCV32  Fault Reaction Bit1  - Internal Position Fault Monitoring
        /// <summary>
        /// Same pattern as IsBit00Set, applied to bit 1, which the DCV4 selection also writes.
        /// </summary>
        public bool IsBit01Set
        {
            get
            {
                return FaultReactionDeviceParameter != null
                        ? BitOperations.IsBitSet(FaultReactionDeviceParameter.Value, 1)
                        : false;
            }
            set
            {
                // Sets the Bit01 of FaultReactionParameter
                if (FaultReactionDeviceParameter != null)
                {
                    long longValue = (long)FaultReactionDeviceParameter.Value;
                    BitOperations.SetBit(ref longValue, 1, value);
                    FaultReactionDeviceParameter.SetWriteLock(longValue);
                    DeviceModel.DeviceShell.Write(FaultReactionDeviceParameter, FaultReactionDeviceParameter.ToByteArray(longValue),
                                true, true, true, true, true);
                }
            }
        }
        #endregion

        #region DCV32  Fault Reaction Bit2  - Control Valve Saturation Monitor

        /// <summary>
        /// Same pattern, applied to bit 2, the highest of the bits that the DCV4 selection writes.
        /// </summary>
        public bool IsBit02Set
        {
            get
            {
                return FaultReactionDeviceParameter != null
                        ? BitOperations.IsBitSet(FaultReactionDeviceParameter.Value, 2)
                        : false;
            }
            set
            {
                // Sets the Bit02 of FaultReactionParameter
                if (FaultReactionDeviceParameter != null)
                {
                    long longValue = (long)FaultReactionDeviceParameter.Value;
                    BitOperations.SetBit(ref longValue, 2, value);
                    FaultReactionDeviceParameter.SetWriteLock(longValue);
                    DeviceModel.DeviceShell.Write(FaultReactionDeviceParameter, FaultReactionDeviceParameter.ToByteArray(longValue),
                                true, true, true, true, true);
                }
            }
        }
        #endregion

        #region DCV32  Fault Reaction Bit3.  - Power Monitor

        /// <summary>
        /// Same pattern, applied to bit 3. Besides driving the checkbox, a set bit 3 makes
        /// IsEnabledForConfiguration false unless one of that property's overriding conditions
        /// holds.
        /// </summary>
        public bool IsBit03Set
        {
            get
            {
                return FaultReactionDeviceParameter != null
                        ? BitOperations.IsBitSet(FaultReactionDeviceParameter.Value, 3)
                        : false;
            }
            set
            {
                // Sets the Bit03 of FaultReactionParameter
                if (FaultReactionDeviceParameter != null)
                {
                    long longValue = (long)FaultReactionDeviceParameter.Value;
                    BitOperations.SetBit(ref longValue, 3, value);
                    FaultReactionDeviceParameter.SetWriteLock(longValue);
                    DeviceModel.DeviceShell.Write(FaultReactionDeviceParameter, FaultReactionDeviceParameter.ToByteArray(longValue),
                                true, true, true, true, true);
                }
            }
        }
        #endregion

        #region DCV4   Fault Reaction Bit4
        /// <summary>
        /// Same pattern, applied to bit 4, which neither drop-down selection writes.
        /// </summary>
        public bool IsBit04Set
        {
            get
            {
                return FaultReactionDeviceParameter != null
                        ? BitOperations.IsBitSet(FaultReactionDeviceParameter.Value, 4)
                        : false;
            }
            set
            {
                // Sets the Bit04 of FaultReactionParameter
                if (FaultReactionDeviceParameter != null)
                {
                    long longValue = (long)FaultReactionDeviceParameter.Value;
                    BitOperations.SetBit(ref longValue, 4, value);
                    FaultReactionDeviceParameter.SetWriteLock(longValue);
                    DeviceModel.DeviceShell.Write(FaultReactionDeviceParameter, FaultReactionDeviceParameter.ToByteArray(longValue),
                                true, true, true, true, true);
                }
            }
        }
        #endregion

        #region DCV32  Fault Reaction Bit12  - State Determination
        /// <summary>
        /// Same pattern, applied to bit 12. Bits 12 and 13 lie above the counter bits 8-11 read by
        /// FaultCounter, but inside the 16 bits of FaultReactionConfigValue.
        /// </summary>
        public bool IsBit12Set
        {
            get
            {
                return FaultReactionDeviceParameter != null
                        ? BitOperations.IsBitSet(FaultReactionDeviceParameter.Value, 12)
                        : false;
            }
            set
            {
                // Sets the Bit12 of FaultReactionParameter
                if (FaultReactionDeviceParameter != null)
                {
                    long longValue = (long)FaultReactionDeviceParameter.Value;
                    BitOperations.SetBit(ref longValue, 12, value);
                    FaultReactionDeviceParameter.SetWriteLock(longValue);
                    DeviceModel.DeviceShell.Write(FaultReactionDeviceParameter, FaultReactionDeviceParameter.ToByteArray(longValue),
                                true, true, true, true, true);
                }
            }
        }
        #endregion

        #region DCV32  Fault Reaction Bit13  - State Determination
        /// <summary>
        /// Same pattern, applied to bit 13.
        /// </summary>
        public bool IsBit13Set
        {
            get
            {
                return FaultReactionDeviceParameter != null
                        ? BitOperations.IsBitSet(FaultReactionDeviceParameter.Value, 13)
                        : false;
            }
            set
            {
                // Sets the Bit13 of FaultReactionParameter
                if (FaultReactionDeviceParameter != null)
                {
                    long longValue = (long)FaultReactionDeviceParameter.Value;
                    BitOperations.SetBit(ref longValue, 13, value);
                    FaultReactionDeviceParameter.SetWriteLock(longValue);
                    DeviceModel.DeviceShell.Write(FaultReactionDeviceParameter, FaultReactionDeviceParameter.ToByteArray(longValue),
                                                            true, true, true, true, true);
                }
            }
        }
        #endregion

        #region Fault Reaction Config Value

        /// <summary>
        /// The fault reaction config value, as the lower 16 bits of the parameter.
        /// </summary>
        public int FaultReactionConfigValue
        {
            get
            {
                int faultReactionConfigValue = 0;

                if (FaultReactionDeviceParameter != null)
                {
                    // The mask keeps bits 0-15 and drops everything above them; example: a Value
                    // of 0x12345 gives 0x2345 (9029).
                    faultReactionConfigValue = (int)FaultReactionDeviceParameter.Value & 0xFFFF;
                }

                return faultReactionConfigValue;
            }
        }

        /// <summary>
        /// Fault counter taken from bits 8-11 of the parameter, so it ranges from 0 to 15, and it
        /// is 0 when there is no parameter.
        /// </summary>
        public int FaultCounter
        {
            get
            {
                int faultCounter = 0;

                if (FaultReactionDeviceParameter != null)
                {
                    // Example: a Value of 0x0A35 masks to 0x0A00 and shifts right by 8 to give 10.
                    faultCounter = ((int)FaultReactionDeviceParameter.Value & 0xF00) >> 8;
                }

                return faultCounter;
            }
        }

        #endregion Fault Reaction Config Value

        #region SelectedFaultReactionValue NVCE

		/// <summary>
		/// The selected value in the fault dropdown list for the NVCE.
		/// </summary>
		public int SelectedFaultReactionValueNvce
        {
            get
            {
                return _selectedFaultReactionValueNvce;
            }
            set
            {
                // Repeated pushes of the same value from the binding are ignored.
                // UpdateSelectedFaultReactionValue writes the field directly, so a refresh from
                // the device never reaches this branch and never causes a write back.
                if (value != _selectedFaultReactionValueNvce)
                {
                    _selectedFaultReactionValueNvce = value;
                    OnPropertyChanged(nameof(SelectedFaultReactionValueNvce));
                    
                    // Update the corresponding device parameter.
                    long longValue = (long)FaultReactionDeviceParameter.Value;
                    // Only bits 5-7 of the selection are copied into the value as read, and all
                    // other bits stay as they were. Example: selecting 64 over a Value of 0xA1
                    // clears bits 5 and 7 and sets bit 6, giving 0x41.
                    BitOperations.SetBit(ref longValue, 5, BitOperations.IsBitSet((long)SelectedFaultReactionValueNvce, 5));
                    BitOperations.SetBit(ref longValue, 6, BitOperations.IsBitSet((long)SelectedFaultReactionValueNvce, 6));
                    BitOperations.SetBit(ref longValue, 7, BitOperations.IsBitSet((long)SelectedFaultReactionValueNvce, 7));
                    FaultReactionDeviceParameter.SetWriteLock(longValue);
                    DeviceModel.DeviceShell.Write(FaultReactionDeviceParameter, FaultReactionDeviceParameter.ToByteArray(longValue),
                                true, true, true, true, true);
                }
            }
        }

        #endregion SelectedFaultReactionValue

        #region SelectedFaultReactionValue DCV4

		/// <summary>
		/// The selected value in the fault dropdown list for the DCV4.
		/// </summary>
		public int SelectedFaultReactionValueDcv4
		{
            get
            {
                return _selectedFaultReactionValueDcv4;
            }
            set
            {
                // As with the NVCE selection, an unchanged value causes no device write.
                if (value != _selectedFaultReactionValueDcv4)
                {
                    _selectedFaultReactionValueDcv4 = value;
                    OnPropertyChanged(nameof(SelectedFaultReactionValueDcv4));

                    // Update the corresponding device parameter.
                    long longValue = (long)FaultReactionDeviceParameter.Value;
                    // Bits 0-2 of the selection replace bits 0-2 of the value, the same bits that
                    // the IsBit00Set to IsBit02Set checkboxes edit. Example: selecting 3 over a
                    // Value of 0x14 sets bits 0 and 1 and clears bit 2, giving 0x13.
                    BitOperations.SetBit(ref longValue, 0, BitOperations.IsBitSet((long)SelectedFaultReactionValueDcv4, 0));
                    BitOperations.SetBit(ref longValue, 1, BitOperations.IsBitSet((long)SelectedFaultReactionValueDcv4, 1));
                    BitOperations.SetBit(ref longValue, 2, BitOperations.IsBitSet((long)SelectedFaultReactionValueDcv4, 2));
                    FaultReactionDeviceParameter.SetWriteLock(longValue);
                    DeviceModel.DeviceShell.Write(FaultReactionDeviceParameter, FaultReactionDeviceParameter.ToByteArray(longValue),
                                true, true, true, true, true);
                }
            }
        }

        #endregion SelectedFaultReactionValue


        #region IsEnabledForConfiguration

        /// <summary>
        /// Should the fault reaction configuration be enabled?
        /// </summary>
        public bool IsEnabledForConfiguration
        {
            // Re-evaluated whenever the constructor's handlers see a parameter Value change, an
            // access level change or a main window UserLevel change.
            get
            {
                // Editing is always allowed on Dcv4, at test stand user level or above, or at
                // Factory access or above. Otherwise it is allowed only while bit 3 is clear.
                if (DeviceModel?.HardwareGeneration == HydraulicDeviceHardwareGeneration.Dcv4 ||
                    MainViewModel?.IsMinInUserLevelTeststand == true ||
                    DeviceModel?.AccessLevelMonitor?.CurrentAccessLevel >= AccessLevel.Level4)
                {
                    return true;
                }
                // With no parameter, IsBit03Set reads false, so configuration is then enabled.
                return !IsBit03Set;
            }
        }

        #endregion IsEnabledForConfiguration

        #region DeviceModel

        /// <summary>
        /// The device model.
        /// </summary>
        public HydraulicDeviceModel DeviceModel => FaultReactionDeviceParameter?.DeviceShell?.DeviceModel as HydraulicDeviceModel;

        #endregion DeviceModel

        #region FaultReactionDeviceParameter

        /// <summary>
        /// The fault reaction device parameter for this viewmodel.
        /// </summary>
        public IntegerDeviceParameter FaultReactionDeviceParameter => FaultReaction?.FaultReactionDeviceParameter;

        #endregion FaultReactionDeviceParameter

        #region FaultReaction

        /// <summary>
        /// The underlying fault reaction.
        /// </summary>
        public FaultReaction FaultReaction { get; }

        #endregion FaultReaction

        #region MainViewModel

        /// <summary>
        /// The view model of the application's main window.
        /// </summary>
        private MainViewModel MainViewModel => App.CurrentApp?.MainWindow?.DataContext as MainViewModel;

        #endregion MainViewModel

        #endregion Properties

        #region Methods

        /// <summary>
        /// Refreshes the drop-down backing field that matches the device's hardware generation from
        /// the parameter's current value, writing the field directly so the setter's device write
        /// is skipped. It is called once at construction and on each Value change, in both cases
        /// only when a parameter exists.
        /// </summary>
        private void UpdateSelectedFaultReactionValue()
        {
            // A null device model falls to the default branch, as does any other generation, and
            // both selections are then left unchanged.
            switch (DeviceModel?.HardwareGeneration)
            {
                case HydraulicDeviceHardwareGeneration.Nvce:
                    {
                        // Take the three NVCE bits (5-7) for the NVCE selection drop down.
                        var nvce = 0L;
                        // Same result as masking Value with 0xE0. Example: a Value of 0x45 has bit
                        // 6 set and bits 5 and 7 clear, giving 64.
                        BitOperations.SetBit(ref nvce, 5, BitOperations.IsBitSet(FaultReactionDeviceParameter.Value, 5));
                        BitOperations.SetBit(ref nvce, 6, BitOperations.IsBitSet(FaultReactionDeviceParameter.Value, 6));
                        BitOperations.SetBit(ref nvce, 7, BitOperations.IsBitSet(FaultReactionDeviceParameter.Value, 7));
                        _selectedFaultReactionValueNvce = (int)nvce;
                        OnPropertyChanged(nameof(SelectedFaultReactionValueNvce));
                        break;
                    }
                // Example: a Value of 0x13 keeps bits 0 and 1 and selects 3.
                case HydraulicDeviceHardwareGeneration.Dcv4:
                    {
                        // Take the three DCV4 bits (0-2) for the DCV4 selection drop down.
                        _selectedFaultReactionValueDcv4 = (int)FaultReactionDeviceParameter.Value & 0x0007;
                        OnPropertyChanged(nameof(SelectedFaultReactionValueDcv4));
                        break;
                    }
                default:
                    break;
            }
        }

        #endregion Methods
    }
}
