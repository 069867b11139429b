/*
 * Shows the bits of a device's "devcap" integer parameter as boolean properties that a WPF view
 * can bind to. The converter builds a view model from a HydraulicDeviceModel. The view model looks
 * up the parameter, listens for changes to its Value and raises a change notification for every
 * flag. Getters read single bits through IsBitSet. Setters go through SetBit, which does a
 * read-modify-write of the whole value on a background thread and sends the result to the device
 * shell. Bits 12, 13 and 14 share bit 15, which is kept set while at least one of them is set.
 */
using System.Windows.Controls;
using System.Windows;
using System.Threading;
using System;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TabView
{
    using Devices;
    using Valrolor.Common;
    using UI.Services;
    using System.Windows.Data;
    using System.Globalization;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Logic for the Device Capability user control.
    /// </summary>
    public partial class DeviceCapabilityUserControl : UserControl
    {
        #region Public Method

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceCapabilityUserControl"/> class.
        /// </summary>
        public DeviceCapabilityUserControl()
        {
            this.InitializeComponent();
        }

        #endregion
    }

    /// <summary>
    /// Exposes each bit as a property. Bit index = byte * 8 + bit, so byte 3 bit 5 is 3 * 8 + 5 =
    /// 29.
    /// </summary>
    public class DeviceCapabilityViewModel : NotifyPropertyChangedItem
    {
        #region Properties

        /// <summary>
        /// Not backed by any bit, so it reads true even when the "devcap" parameter is missing.
        /// </summary>
        public bool ValvePumpFlag
        {
            get { return true; }
        }

        //DRIVE P_FLOW
        // BYTE 0  BIT 0 (0x00000001)
         public bool DrivePFlowFlag
        {
            // Bit index 0 is the lowest bit, mask 0x00000001.
            get { return this.IsBitSet(0); }
            set { this.SetBit(0, value); }
        }

        //DRIVE P_FLOW POWER LIMITATION
        // BYTE 0  BIT 1 (0x00000002)
         public bool DrivePFlowPowerLimitationFlag
        {
            get { return this.IsBitSet(1); }
            set { this.SetBit(1, value); }
        }

        // BYTE 3 BIT 5 (0x20000000)
        public bool PQFlag
        {
            // Byte 3 bit 5 gives index 29, and 1 << 29 = 0x20000000, which matches the mask above.
            get { return this.IsBitSet(29); }
            set { this.SetBit(29, value); }
        }

        //BYTE 3 BIT 2
        public bool SpoolPositionClosedLoopFlag
        {
            // Byte 3 bit 2 gives 3 * 8 + 2 = 26.
            get { return this.IsBitSet(26); }
            set { this.SetBit(26, value); }
        }

        // BYTE 3 BIT 1        Open Loop Spool Position/Recipe Driven, closed loop pressure only with locked spool position(in same device)
        public bool SpoolPositionOpenLoopFlag
        {
            get { return this.IsBitSet(25); }
            set { this.SetBit(25, value); }
        }

        // BYTE 3, BIT 4        Closed Loop Pressure P (NG VCD) P_Option(FW 3.7) , controller designation (Closed Loop 
        public bool PressureClosedLoopFlag
        {
            get { return this.IsBitSet(28); }
            set { this.SetBit(28, value); }
        }

        // BYTE 3 BIT 3        Open Loop Pressure(IZ, current level)
        public bool PressureOpenLoopFlag
        {
            get { return this.IsBitSet(27); }
            set { this.SetBit(27, value); }
        }

        //BYTE 3 BIT 7
        public bool ModularDeviceFlag
        {
            get { return this.IsBitSet(31); }
            set { this.SetBit(31, value); }
        }

        // BYTE 1 BIT 4        pump controller same as in CD…
        // turning this on, must turn bit 5 and 6 off
        // turning this off, if 5 or 6 is on, keep at least one on
        public bool PumpControllerFlag
        {
            // Setting this also sets bit 15 in the same write. Clearing it clears bit 15 only if
            // bits 13 and 14 are both clear. Example: 0xB000 (bits 12, 13, 15) becomes 0xA000,
            // because two-stage is still on. Clearing two-stage after that finds bits 12 and 14
            // clear, so bits 13 and 15 both go and the value becomes 0x0000.
            get { return this.IsBitSet(12); }
            set 
            {
                if (value == true)
                {
                    this.SetBit(12, true, 15, true);
                    return;
                }
                // Reads the other flags from the parameter's current Value, so it sees only what
                // that value holds at the time of the call.
                if (this.TwoStageValveControllerFlag || this.DualSolenoidFlag == true)
                {
                    this.SetBit(12, false);
                    return;
                }
                this.SetBit(12, false, 15, false);
                return;
            }
        }

        // BYTE 1 BIT 5        2-stage
        public bool TwoStageValveControllerFlag
        {
            // Same rule as PumpControllerFlag, applied to bit 13 and checked against bits 12 and
            // 14.
            get { return this.IsBitSet(13); }
            set
            {
                if (value == true)
                {
                    this.SetBit(13, true, 15, true);
                    return;
                }
                if (this.PumpControllerFlag || this.DualSolenoidFlag == true)
                {
                    this.SetBit(13, false);
                    return;
                }
                this.SetBit(13, false, 15, false);
                return;
            }
        }

        // BYTE 1 BIT 6      Dual Solenoid
        public bool DualSolenoidFlag
        {
            // Same rule as PumpControllerFlag, applied to bit 14 and checked against bits 12 and
            // 13.
            get { return this.IsBitSet(14); }
            set
            {
                if (value == true)
                {
                    this.SetBit(14, true, 15, true);
                    return;
                }
                if (this.PumpControllerFlag || this.TwoStageValveControllerFlag == true)
                {
                    this.SetBit(14, false);
                    return;
                }
                this.SetBit(14, false, 15, false);
                return;
            }
        }

        // BYTE 2 BIT 0        (DRIVE) equivalent to BITs 17, 18, 19, 20, 21 for some CD versions
        //                     Note: LOGICAL CHECK – If Bits 17,18,19,20 or 21 set
        //                     but not set Bit 16 as well (possible because of old bits) set bit 16
        //                     (read only)
        public bool DriveFlag
        {
            // When the shell is online and any of bits 17 to 21 is set, it returns true and also
            // calls SetBit(16, true), so every read under that condition starts a device write. In
            // any other case, including offline, it returns stored bit 16 and writes nothing.
            get
            {
                // DeviceModel.DeviceShell is used here even when the "devcap" parameter is null.
                if (this.DeviceModel.DeviceShell.DeviceConnectionType == DeviceConnectionType.Online)
                {
                    if (this.IsBitSet(17) ||
                        this.IsBitSet(18) ||
                        this.IsBitSet(19) ||
                        this.IsBitSet(20) ||
                        this.IsBitSet(21))
                    {
                        this.SetBit(16, true);
                        return true;
                    }
                }
                return this.IsBitSet(16);
            }
        }

        // BYTE 1 BIT 7        further features “not listed” (first to be able to integrate, for example, devices that were developed for other customers)
        public bool ManufacturerSpecificFlag
        {
            // Read-only here. It changes only as a side effect of the three controller setters.
            get { return this.IsBitSet(15); }
        }

        // BYTE 2 BIT 1        Drive Movement Open Loop/Freewheel
        public bool DriveMovementOpenLoopFlag
        {
            get { return this.IsBitSet(17); }
            set { this.SetBit(17, value); }
        }

        // BYTE 2 BIT 2        Drive Velocity
        public bool DriveVelocityFlag
        {
            get { return this.IsBitSet(18); }
            set { this.SetBit(18, value); }
        }

        // BYTE 2 BIT 3        Drive Force
        public bool DriveForceFlag
        {
            get { return this.IsBitSet(19); }
            set { this.SetBit(19, value); }
        }

        // BYTE 2 BIT 4        Drive Position (closed-loop possible)
        public bool DrivePositionFlag
        {
            get { return this.IsBitSet(20); }
            set { this.SetBit(20, value); }
        }

        // BYTE 2 BIT 5        Drive Flow (closed-loop possible)
        public bool DriveFlowFlag
        {
            get { return this.IsBitSet(21); }
            set { this.SetBit(21, value); }
        }

        #endregion

        #region Constructor 

        /// <summary>
        /// If "devcap" is absent or is not an IntegerDeviceParameter, the parameter stays null.
        /// Every bit then reads false, setters do nothing and no change handler is attached.
        /// </summary>
        public DeviceCapabilityViewModel(IHydraulicDeviceModel deviceModel)
        {
            this.DeviceModel = deviceModel;
            this.DeviceCapabilityParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("devcap") 
                as IntegerDeviceParameter; 
            if (this.DeviceCapabilityParameter != null) 
            {
                // Any change to Value can touch any bit, so the handler raises a notification for
                // every flag, not just the changed one. Other property names are ignored.
                this.DeviceCapabilityParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == "Value")
                    {
                        this.OnPropertyChanged<DeviceCapabilityViewModel>(x => x.ValvePumpFlag);
                        this.OnPropertyChanged<DeviceCapabilityViewModel>(x => x.PQFlag);
                        this.OnPropertyChanged<DeviceCapabilityViewModel>(x => x.SpoolPositionClosedLoopFlag);
                        this.OnPropertyChanged<DeviceCapabilityViewModel>(x => x.SpoolPositionOpenLoopFlag);
                        this.OnPropertyChanged<DeviceCapabilityViewModel>(x => x.PressureClosedLoopFlag);
                        this.OnPropertyChanged<DeviceCapabilityViewModel>(x => x.PressureOpenLoopFlag);
                        this.OnPropertyChanged<DeviceCapabilityViewModel>(x => x.PumpControllerFlag);
                        this.OnPropertyChanged<DeviceCapabilityViewModel>(x => x.DualSolenoidFlag);
                        this.OnPropertyChanged<DeviceCapabilityViewModel>(x => x.TwoStageValveControllerFlag);
                        this.OnPropertyChanged<DeviceCapabilityViewModel>(x => x.DriveFlag);
                        this.OnPropertyChanged<DeviceCapabilityViewModel>(x => x.DrivePFlowFlag);
                        this.OnPropertyChanged<DeviceCapabilityViewModel>(x => x.DrivePFlowPowerLimitationFlag);
                        this.OnPropertyChanged<DeviceCapabilityViewModel>(x => x.DrivePositionFlag);
                        this.OnPropertyChanged<DeviceCapabilityViewModel>(x => x.DriveVelocityFlag);
                        this.OnPropertyChanged<DeviceCapabilityViewModel>(x => x.DriveForceFlag);
                        this.OnPropertyChanged<DeviceCapabilityViewModel>(x => x.ManufacturerSpecificFlag);
                        this.OnPropertyChanged<DeviceCapabilityViewModel>(x => x.DriveMovementOpenLoopFlag);
                        this.OnPropertyChanged<DeviceCapabilityViewModel>(x => x.DriveFlowFlag);
                        this.OnPropertyChanged<DeviceCapabilityViewModel>(x => x.ModularDeviceFlag);
                        
                    }
                };
            }
        }
        #endregion

        #region Public Properties

        public IntegerDeviceParameter DeviceCapabilityParameter { get; }

        public IHydraulicDeviceModel DeviceModel { get; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns false for every bit when the parameter is missing, so unbound flags show as
        /// cleared.
        /// </summary>
        private bool IsBitSet(int bitIndex)
        {
            if (this.DeviceCapabilityParameter == null)
            {
                return false;
            }
            return Valrolor.Common.BitOperations.IsBitSet(this.DeviceCapabilityParameter.Value, bitIndex);
        }

        /// <summary>
        /// Static, so one lock serves all view model instances. Read-modify-write sequences from
        /// different setter threads therefore run one after another and don't interleave.
        /// </summary>
        private static readonly object WriteSync = new object();

        /// <summary>
        /// The optional second bit is applied only when both bitIndex2 and set2 are given. The
        /// controller setters use it to change bit 15 together with their own bit.
        /// </summary>
        private void SetBit(int bitIndex, bool set, int? bitIndex2 = null, bool? set2 = null)
        {
            // With no "devcap" parameter, there is nothing to write.
            if (this.DeviceCapabilityParameter == null)
            {
                return;
            }
            // A new thread per call means the setter returns before the device write is done.
            var thread = new Thread( () =>
                {
                    // The context is the class name plus the first bit index, for example
                    // "DeviceCapabilityViewModel12" for the pump controller bit. It is set before
                    // the lock is taken.
                    DeviceParameterErrorDecorationService.CurrentContext = nameof(DeviceCapabilityViewModel) + bitIndex;

                    lock (WriteSync)
                    {
                        // Value is read inside the lock so the change is applied on top of
                        // whatever value is current when this thread gets its turn.
                        long value = this.DeviceCapabilityParameter.Value;
                        BitOperations.SetBit(ref value, bitIndex, set);
                        if (bitIndex2 != null && set2 != null)
                        {
                            BitOperations.SetBit(ref value, bitIndex2.Value, set2.Value);
                        }

                        // The new value is passed to SetWriteLock before the encoded bytes of the
                        // same value go to the shell's Write.
                        this.DeviceCapabilityParameter.SetWriteLock(value);
                        this.DeviceCapabilityParameter.DeviceShell.Write(
                            this.DeviceCapabilityParameter,
                            this.DeviceCapabilityParameter.ToByteArray(value),
                            true,
                            true,
                            true,
                            true,
                            true);
                    }

                    return;
                });
            thread.Start();
        }

        #endregion
    }

    /// <summary>
    /// Used from XAML to turn a bound HydraulicDeviceModel into its view model. Each Convert call
    /// creates a new instance with its own Value subscription.
    /// </summary>
    [ValueConversion(typeof(HydraulicDeviceModel), typeof(DeviceCapabilityViewModel))]
    public class DeviceCapabilityViewModelConverter : IValueConverter
    {
        #region Public Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is HydraulicDeviceModel deviceModel)
            {
                return new DeviceCapabilityViewModel(deviceModel);
            }

            // Any other input, including null, yields null, so bindings to the flags find no
            // source.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings can use this converter, because converting back always throws.
            throw new NotImplementedException();
        }

        #endregion
    }
}
