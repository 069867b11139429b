/*
 * Models an axis-control valve on top of ValveDeviceModel by translating the device's "ctlmod"
 * integer parameter to and from AxisControlValveControlMode values and deriving the supported
 * modes from bits of the "devcap" parameter. InitializeDeviceModelFeatures looks up both
 * parameters and subscribes to their value changes. It then runs the base initialization and
 * builds the axis sensors, set point conditionings and controller. A selected mode is kept in
 * _selectedControlMode apart from the device's current mode, and only ActivateSelectedControlMode
 * writes that selection to the device. Each devcap change rebuilds the supported list and then
 * pulls the current and selected modes back into it where it can.
 */
#pragma warning disable CA1068, CA1062, CA1305
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    using Common;
    using Features.Controller;
    using Features.Sensors;
    using Features.SignalConditionings;
    using Properties;
    using Services;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading;

    /// <inheritdoc cref="IAxisControlValveDeviceModel" />
    public class AxisControlValveDeviceModel : ValveDeviceModel, IAxisControlValveDeviceModel
    {
        // Members
        private AxisControlValveControlMode? _selectedControlMode;
        /// <summary>
        /// Created lazily by the SupportedControlModes getter; until then it is null, and all
        /// access goes through that getter.
        /// </summary>
        private NotifyChangeCollection<AxisControlValveControlMode> _supportedControlModes;

        /// <inheritdoc />
        public AxisControlValveDeviceModel(IDeviceShell deviceShell)
             : base(deviceShell)
        {
        }

        /// <inheritdoc />
        public AxisControlValveControlMode CurrentControlMode
        {
            get
            {
                // With no ctlmod parameter found, the mode always reads as
                // ControlModeIsNotDefined.
                if (this.ControlModeDeviceParameter != null)
                {
                    // Maps the raw ctlmod code to a mode, e.g. 9 gives AxisPosition and 14 gives
                    // PFlowControl; codes 6, 10 to 12 and any other unlisted value fall through to
                    // ControlModeIsNotDefined.
                    switch (this.ControlModeDeviceParameter.Value)
                    {
                        case 1:
                        {
                            return AxisControlValveControlMode.SpoolPositionOpenLoop;
                        }

                        case 2:
                        {
                            return AxisControlValveControlMode.SpoolPositionClosedLoop;
                        }

                        case 3:
                        {
                            return AxisControlValveControlMode.PressureControlOpenLoop;
                        }

                        case 4:
                        {
                            return AxisControlValveControlMode.PressureControlClosedLoop;
                        }

                        case 5:
                        {
                            return AxisControlValveControlMode.PqClosedLoop;
                        }

                        case 7:
                        {
                            return AxisControlValveControlMode.AxisVelocity;
                        }

                        case 8:
                        {
                            return AxisControlValveControlMode.ForceControl;
                        }

                        case 9:
                        {
                            return AxisControlValveControlMode.AxisPosition;
                        }

                        case 13:
                        {
                            return AxisControlValveControlMode.FlowControl;
                        }

                        case 14:
                        {
                            return AxisControlValveControlMode.PFlowControl;
                        }
                    }
                }

                return AxisControlValveControlMode.ControlModeIsNotDefined;
            }

            set
            {
                if (this.ControlModeDeviceParameter != null)
                {
                    long ctlmodValue;

                    // Inverse of the getter's mapping, so a value written here reads back as the
                    // same mode once the parameter holds it.
                    switch (value)
                    {
                        case AxisControlValveControlMode.SpoolPositionOpenLoop:
                        {
                            ctlmodValue = 1;
                            break;
                        }

                        case AxisControlValveControlMode.SpoolPositionClosedLoop:
                        {
                            ctlmodValue = 2;
                            break;
                        }

                        case AxisControlValveControlMode.PressureControlOpenLoop:
                        {
                            ctlmodValue = 3;
                            break;
                        }

                        case AxisControlValveControlMode.PressureControlClosedLoop:
                        {
                            ctlmodValue = 4;
                            break;
                        }

                        case AxisControlValveControlMode.PqClosedLoop:
                        {
                            ctlmodValue = 5;
                            break;
                        }

                        case AxisControlValveControlMode.AxisVelocity:
                        {
                            ctlmodValue = 7;
                            break;
                        }

                        case AxisControlValveControlMode.ForceControl:
                        {
                            ctlmodValue = 8;
                            break;
                        }

                        case AxisControlValveControlMode.AxisPosition:
                        {
                            ctlmodValue = 9;
                            break;
                        }

                        case AxisControlValveControlMode.FlowControl:
                        {
                            ctlmodValue = 13;
                            break;
                        }

                        case AxisControlValveControlMode.PFlowControl:
                        {
                            ctlmodValue = 14;
                            break;
                        }

                        default:
                        {
                            // Modes with no code, such as ControlModeIsNotDefined, leave the
                            // method without writing anything to the device.
                            return;
                        }
                    }

                    // The code is passed to SetWriteLock before the write, and ToByteArray encodes
                    // that same code as the parameter's raw bytes for DeviceShell.Write.
                    this.ControlModeDeviceParameter.SetWriteLock(ctlmodValue);
                    this.DeviceShell.Write(
                        this.ControlModeDeviceParameter,
                        this.ControlModeDeviceParameter.ToByteArray(ctlmodValue),
                        true,
                        true,
                        true,
                        true,
                        true,
                        null,
                        null,
                        null,
                        null,
                        false,
                        true);
                }
            }
        }

        /// <inheritdoc />
        public AxisControlValveControlMode SelectedControlMode
        {
            get
            {
                // The stored selection wins only while it is still in SupportedControlModes;
                // otherwise the device's current mode is reported, so a mode removed by a devcap
                // change stops showing as selected even though the field still holds it.
                if (_selectedControlMode != null && this.SupportedControlModes.Contains(_selectedControlMode.Value))
                {
                    return _selectedControlMode.Value;
                }
                else
                {
                    return this.CurrentControlMode;
                }
            }

            set
            {
                // Only a real change raises PropertyChanged, and nothing is sent to the device
                // here; ActivateSelectedControlMode does that.
                if (_selectedControlMode != value)
                {
                    _selectedControlMode = value;
                    this.OnPropertyChanged<AxisControlValveDeviceModel>(x => x.SelectedControlMode);
                }
            }
        }

        /// <inheritdoc />
        public NotifyChangeCollection<AxisControlValveControlMode> SupportedControlModes
        {
            get
            {
                // The collection is built once, with a callback that raises PropertyChanged for
                // SupportedControlModes whenever it reports a change.
                return _supportedControlModes ??
                    (_supportedControlModes = new NotifyChangeCollection<AxisControlValveControlMode>(() => this.OnPropertyChanged<AxisControlValveDeviceModel>(x => x.SupportedControlModes)));
            }
        }

        /// <inheritdoc />
        public AxisPositionSensors AxisPositionSensors { get; private set; }

        /// <inheritdoc />
        public AxisVelocitySensors AxisVelocitySensors { get; private set; }

        /// <inheritdoc />
        public override void ActivateSelectedControlMode()
        {
            // Goes through the CurrentControlMode setter, so nothing is written when ctlmod is
            // missing or the selection has no code.
            this.CurrentControlMode = this.SelectedControlMode;
        }

        /// <summary>
        /// Test method for valve capabilities
        /// </summary>
        /// <param name="vendorId">vendor id</param>
        /// <param name="deviceProfileNumber">device profile</param>
        /// <param name="deviceCapability">device capabilities</param>
        /// <returns>true if axis control</returns>
        public static bool IsAxisControlValve(long vendorId, long deviceProfileNumber, long deviceCapability)
        {
            // Needs IsValve to hold and at least one of devcap bits 17 to 21 to be set; for
            // example, a valve whose devcap has only bit 18 set qualifies, while one with none of
            // those bits does not. Bit 17 counts here although UpdateSupportedControlModes ties no
            // mode to it.
            return IsValve(vendorId, deviceProfileNumber, deviceCapability) &&
                (deviceCapability.IsBitSet(17) || deviceCapability.IsBitSet(18) || deviceCapability.IsBitSet(19) || deviceCapability.IsBitSet(20) || deviceCapability.IsBitSet(21));
        }

        /// <inheritdoc />
        protected override void InitializeDeviceModelFeatures()
        {
            // The as-cast gives null when devcap is absent or not an integer parameter; then no
            // supported modes are derived and the handler below is never attached.
            this.DeviceCapabilityDeviceParameter = this.DeviceShell.DeviceParameterList.Find("devcap") as IntegerDeviceParameter;

            if (this.DeviceCapabilityDeviceParameter != null)
            {
                // Later devcap value changes rebuild the supported list and raise StageType; other
                // property changes on the parameter are ignored.
                this.DeviceCapabilityDeviceParameter.PropertyChanged += delegate (object s, System.ComponentModel.PropertyChangedEventArgs a)
                {
                    if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                    {
                        this.UpdateSupportedControlModes(s as IntegerDeviceParameter);
                        this.OnPropertyChanged<AxisControlValveDeviceModel>(x => x.StageType);
                    }
                };

                // The handler only fires on changes, so the list is filled once from the value
                // devcap holds now.
                this.UpdateSupportedControlModes(this.DeviceCapabilityDeviceParameter);
                this.OnPropertyChanged<AxisControlValveDeviceModel>(x => x.StageType);
                this.OnPropertyChanged<AxisControlValveDeviceModel>(x => x.SupportedControlModes);
                this.OnPropertyChanged<AxisControlValveDeviceModel>(x => x.CurrentControlMode);
            }

            // This lookup runs after the initial UpdateSupportedControlModes call, so that call
            // reads and writes through whatever ControlModeDeviceParameter held before this
            // assignment.
            this.ControlModeDeviceParameter = this.DeviceShell.DeviceParameterList.Find("ctlmod") as IntegerDeviceParameter;
            if (this.ControlModeDeviceParameter != null)
            {
                this.ControlModeDeviceParameter.PropertyChanged += delegate (object s, System.ComponentModel.PropertyChangedEventArgs a)
                {
                    if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                    {
                        // Both properties are raised because SelectedControlMode falls back to
                        // CurrentControlMode whenever the stored selection is unsupported.
                        this.OnPropertyChanged<AxisControlValveDeviceModel>(x => x.SelectedControlMode);
                        this.OnPropertyChanged<AxisControlValveDeviceModel>(x => x.CurrentControlMode);
                    }
                };

                this.OnPropertyChanged<AxisControlValveDeviceModel>(x => x.ControlModeDeviceParameter);
                this.OnPropertyChanged<AxisControlValveDeviceModel>(x => x.SelectedControlMode);
                this.OnPropertyChanged<AxisControlValveDeviceModel>(x => x.CurrentControlMode);
            }

            // Everything below is built after the base initialization and takes StateMachine,
            // TransducerInterfaces and PressureSensors from this model.
            base.InitializeDeviceModelFeatures();

            // Axis position sensors
            this.AxisPositionSensors = new AxisPositionSensors(this, this.StateMachine, this.TransducerInterfaces, () => this.OnPropertyChanged<AxisControlValveDeviceModel>(x => x.AxisPositionSensors));
            // Each feature gets a callback that raises PropertyChanged for its own property, and
            // one notification is raised right after it is assigned.
            this.OnPropertyChanged<AxisControlValveDeviceModel>(x => x.AxisPositionSensors);

            // Axis velocity sensors
            this.AxisVelocitySensors = new AxisVelocitySensors(this, this.StateMachine, this.TransducerInterfaces, () => this.OnPropertyChanged<AxisControlValveDeviceModel>(x => x.AxisVelocitySensors));
            this.OnPropertyChanged<AxisControlValveDeviceModel>(x => x.AxisVelocitySensors);

            // Summary of sensors
            this.Sensors = new Features.Sensors.Sensors(this.AxisPositionSensors, this.AxisVelocitySensors, this.PressureSensors, null, () => this.OnPropertyChanged<AxisControlValveDeviceModel>(x => x.Sensors));
            // The summary combines the two axis sensor groups created just above with
            // PressureSensors, so it has to be built after them; its fourth argument is passed as
            // null.
            this.OnPropertyChanged<HydraulicDeviceModel>(x => x.Sensors);

            // Spool position set point conditioning
            this.PositionSetPointConditionings = new SpoolPositionSetPointConditionings(this, this.StateMachine, () => this.OnPropertyChanged<AxisControlValveDeviceModel>(x => x.PositionSetPointConditionings));
            // Spool position set point conditionings take the model and StateMachine like the
            // sensors do.
            this.OnPropertyChanged<AxisControlValveDeviceModel>(x => x.PositionSetPointConditionings);

            // Flow set point conditioning
            this.FlowSetPointConditionings = new FlowSetPointConditionings(this, () => this.OnPropertyChanged<DigitalControlValveDeviceModel>(x => x.FlowSetPointConditionings));
            this.OnPropertyChanged<DigitalControlValveDeviceModel>(x => x.FlowSetPointConditionings);

            // Axis controller
            this.Controller = new ValveController(this, this.StateMachine);
            // The controller is built last, after the sensors and set point conditionings are in
            // place.
            this.OnPropertyChanged<AxisControlValveDeviceModel>(x => x.Controller);
        }

        /// <inheritdoc />
        public override string GetResourceString(string key, CultureInfo cultureInfo = null)
        {
            try
            {
                // Looks the key up in this model's resources in the given culture, or the current
                // UI culture when none is given; a null result falls back to the base lookup with
                // the caller's culture argument.
                return AxisControlValveDeviceModelResources.ResourceManager.GetString(key, cultureInfo ?? Thread.CurrentThread.CurrentUICulture) ?? base.GetResourceString(key, cultureInfo);
            }
            catch
            {
                // Any exception in the lookup falls back to the base lookup with a null culture.
                return base.GetResourceString(key, null);
            }
        }

        /// <summary>
        /// Each mode is tied to one devcap bit: set means it is added if absent, clear means it is
        /// removed if present. This keeps the collection free of duplicates and in step with the
        /// bits. For example, with only bits 20 and 26 set, the list ends up holding just
        /// SpoolPositionClosedLoop and AxisPosition. The parameter must not be null.
        /// </summary>
        private void UpdateSupportedControlModes(IntegerDeviceParameter deviceCapabilitiyDeviceParameter)
        {
            if (deviceCapabilitiyDeviceParameter.Value.IsBitSet(25))
            {
                if (!this.SupportedControlModes.Contains(AxisControlValveControlMode.SpoolPositionOpenLoop))
                {
                    this.SupportedControlModes.Add(AxisControlValveControlMode.SpoolPositionOpenLoop);
                }
            }
            else if (this.SupportedControlModes.Contains(AxisControlValveControlMode.SpoolPositionOpenLoop))
            {
                this.SupportedControlModes.Remove(AxisControlValveControlMode.SpoolPositionOpenLoop);
            }

            if (deviceCapabilitiyDeviceParameter.Value.IsBitSet(26))
            {
                if (!this.SupportedControlModes.Contains(AxisControlValveControlMode.SpoolPositionClosedLoop))
                {
                    this.SupportedControlModes.Add(AxisControlValveControlMode.SpoolPositionClosedLoop);
                }
            }
            else if (this.SupportedControlModes.Contains(AxisControlValveControlMode.SpoolPositionClosedLoop))
            {
                this.SupportedControlModes.Remove(AxisControlValveControlMode.SpoolPositionClosedLoop);
            }

            if (deviceCapabilitiyDeviceParameter.Value.IsBitSet(27))
            {
                if (!this.SupportedControlModes.Contains(AxisControlValveControlMode.PressureControlOpenLoop))
                {
                    this.SupportedControlModes.Add(AxisControlValveControlMode.PressureControlOpenLoop);
                }
            }
            else if (this.SupportedControlModes.Contains(AxisControlValveControlMode.PressureControlOpenLoop))
            {
                this.SupportedControlModes.Remove(AxisControlValveControlMode.PressureControlOpenLoop);
            }

            if (deviceCapabilitiyDeviceParameter.Value.IsBitSet(28))
            {
                if (!this.SupportedControlModes.Contains(AxisControlValveControlMode.PressureControlClosedLoop))
                {
                    this.SupportedControlModes.Add(AxisControlValveControlMode.PressureControlClosedLoop);
                }
            }
            else if (this.SupportedControlModes.Contains(AxisControlValveControlMode.PressureControlClosedLoop))
            {
                this.SupportedControlModes.Remove(AxisControlValveControlMode.PressureControlClosedLoop);
            }

            if (deviceCapabilitiyDeviceParameter.Value.IsBitSet(29))
            {
                if (!this.SupportedControlModes.Contains(AxisControlValveControlMode.PqClosedLoop))
                {
                    this.SupportedControlModes.Add(AxisControlValveControlMode.PqClosedLoop);
                }
            }
            else if (this.SupportedControlModes.Contains(AxisControlValveControlMode.PqClosedLoop))
            {
                this.SupportedControlModes.Remove(AxisControlValveControlMode.PqClosedLoop);
            }

            // Axis velocity, force, axis position and flow control use bits 18 to 21, below the
            // spool and pressure bits 25 to 29.
            if (deviceCapabilitiyDeviceParameter.Value.IsBitSet(18))
            {
                if (!this.SupportedControlModes.Contains(AxisControlValveControlMode.AxisVelocity))
                {
                    this.SupportedControlModes.Add(AxisControlValveControlMode.AxisVelocity);
                }
            }
            else if (this.SupportedControlModes.Contains(AxisControlValveControlMode.AxisVelocity))
            {
                this.SupportedControlModes.Remove(AxisControlValveControlMode.AxisVelocity);
            }

            if (deviceCapabilitiyDeviceParameter.Value.IsBitSet(19))
            {
                if (!this.SupportedControlModes.Contains(AxisControlValveControlMode.ForceControl))
                {
                    this.SupportedControlModes.Add(AxisControlValveControlMode.ForceControl);
                }
            }
            else if (this.SupportedControlModes.Contains(AxisControlValveControlMode.ForceControl))
            {
                this.SupportedControlModes.Remove(AxisControlValveControlMode.ForceControl);
            }

            if (deviceCapabilitiyDeviceParameter.Value.IsBitSet(20))
            {
                if (!this.SupportedControlModes.Contains(AxisControlValveControlMode.AxisPosition))
                {
                    this.SupportedControlModes.Add(AxisControlValveControlMode.AxisPosition);
                }
            }
            else if (this.SupportedControlModes.Contains(AxisControlValveControlMode.AxisPosition))
            {
                this.SupportedControlModes.Remove(AxisControlValveControlMode.AxisPosition);
            }

            if (deviceCapabilitiyDeviceParameter.Value.IsBitSet(21))
            {
                if (!this.SupportedControlModes.Contains(AxisControlValveControlMode.FlowControl))
                {
                    this.SupportedControlModes.Add(AxisControlValveControlMode.FlowControl);
                }
            }
            else if (this.SupportedControlModes.Contains(AxisControlValveControlMode.FlowControl))
            {
                this.SupportedControlModes.Remove(AxisControlValveControlMode.FlowControl);
            }

            // PFlowControl is tied to bit 0, outside the 18 to 29 range used by the other modes.
            if (deviceCapabilitiyDeviceParameter.Value.IsBitSet(0))
            {
                if (!this.SupportedControlModes.Contains(AxisControlValveControlMode.PFlowControl))
                {
                    this.SupportedControlModes.Add(AxisControlValveControlMode.PFlowControl);
                }
            }
            else if (this.SupportedControlModes.Contains(AxisControlValveControlMode.PFlowControl))
            {
                this.SupportedControlModes.Remove(AxisControlValveControlMode.PFlowControl);
            }

            // When the device's mode is no longer supported, the first supported mode is written
            // to the device. If the list is empty, FirstOrDefault yields the enum's default value,
            // and that is only written if the setter has a code for it.
            if (!this.SupportedControlModes.Contains(this.CurrentControlMode))
            {
                this.CurrentControlMode = this.SupportedControlModes.FirstOrDefault();
            }

            // The getter already falls back to CurrentControlMode, so this fires only when the
            // current mode is itself outside the list, for example when the list is empty; the
            // stored selection is then overwritten with it.
            if (!this.SupportedControlModes.Contains(this.SelectedControlMode))
            {
                this.SelectedControlMode = this.CurrentControlMode;
            }
        }
    }
}
