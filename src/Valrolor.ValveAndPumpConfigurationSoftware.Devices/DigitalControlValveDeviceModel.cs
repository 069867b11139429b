/*
 * Models a digital control valve on top of the valve base model. The device's integer control-mode
 * parameter "ctlmod" is translated to and from the control-mode enum. Bits of the capability
 * parameter "devcap" decide which modes appear in SupportedControlModes. A selected mode is kept
 * apart from the current one and only reaches the device when ActivateSelectedControlMode writes
 * it through CurrentControlMode. InitializeDeviceModelFeatures finds both parameters, hooks their
 * Value changes to recompute supported modes and raise notifications, lets the base class
 * initialize, then builds sensors, set-point conditionings and the controller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    /// <summary>
    /// Adds control-mode handling, capability-based mode support and digital-valve features to
    /// ValveDeviceModel; device reads and writes go through DeviceShell.
    /// </summary>
    public class DigitalControlValveDeviceModel : ValveDeviceModel, IDigitalControlValveDeviceModel
    {
        #region Control Mode

        /// <summary>
        /// Null until SelectedControlMode is first set. The getter treats null, or a value missing
        /// from SupportedControlModes, as no selection and returns the current mode instead.
        /// </summary>
        private DigitalControlValveControlMode? _selectedControlMode;

        /// <summary>
        /// Gets or sets the current <see cref="DigitalControlValveControlMode" /> of the device. The property will
        /// attempt to write to the device.
        /// </summary>
        public DigitalControlValveControlMode CurrentControlMode
        {
            get
            {
                // Decodes the raw parameter value on every access, with nothing cached. Codes 1 to
                // 5, 13 and 14 map to modes, so a value of 13 reads as FlowControl. A value of 6
                // or 0, or a missing "ctlmod" parameter, reads as ControlModeIsNotDefined.
                if (ControlModeDeviceParameter != null)
                {
                    switch (ControlModeDeviceParameter.Value)
                    {
                        case 1:
                            return DigitalControlValveControlMode.SpoolPositionOpenLoop;
                        case 2:
                            return DigitalControlValveControlMode.SpoolPositionClosedLoop;
                        case 3:
                            return DigitalControlValveControlMode.PressureControlOpenLoop;
                        case 4:
                            return DigitalControlValveControlMode.PressureControlClosedLoop;
                        case 5:
                            return DigitalControlValveControlMode.PqClosedLoop;
                        case 13:
                            return DigitalControlValveControlMode.FlowControl;
                        case 14:
                            return DigitalControlValveControlMode.PFlowControl;
                    }
                }

                return DigitalControlValveControlMode.ControlModeIsNotDefined;
            }

            set
            {
                if (ControlModeDeviceParameter != null)
                {
                    long controlMode;
                    
                    // Encodes the mode with the inverse of the getter's table.
                    // ControlModeIsNotDefined, and any enum value not listed, leaves by the
                    // default branch before anything is written, so assigning it does nothing; the
                    // same holds when "ctlmod" was not found.
                    switch (value)
                    {
                        case DigitalControlValveControlMode.SpoolPositionOpenLoop:
                            controlMode = 1;
                            break;
                        case DigitalControlValveControlMode.SpoolPositionClosedLoop:
                            controlMode = 2;
                            break;
                        case DigitalControlValveControlMode.PressureControlOpenLoop:
                            controlMode = 3;
                            break;
                        case DigitalControlValveControlMode.PressureControlClosedLoop:
                            controlMode = 4;
                            break;
                        case DigitalControlValveControlMode.PqClosedLoop:
                            controlMode = 5;
                            break;
                        case DigitalControlValveControlMode.FlowControl:
                            controlMode = 13;
                            break;
                        case DigitalControlValveControlMode.PFlowControl:
                            controlMode = 14;
                            break;
                        default:
                            return;
                    }

                    /* Set the write lock to the appropriate value */
                    ControlModeDeviceParameter.SetWriteLock(controlMode);
                    // The write lock is given the same code as the value before the write is
                    // issued. The property stores no mode of its own. Its getter keeps returning
                    // the parameter's Value until that Value changes, and the Value handler in
                    // InitializeDeviceModelFeatures then raises the change notifications.
                    DeviceShell.Write(ControlModeDeviceParameter, ControlModeDeviceParameter.ToByteArray(controlMode));
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected <see cref="DigitalControlValveControlMode" /> i.e. the value that will
        /// be set as current control mode if ActivateSelectedControlMode() is invoked. The property will not
        /// attempt to write to the device.
        /// </summary>
        public DigitalControlValveControlMode SelectedControlMode
        {
            // A stored selection wins only while it is still in SupportedControlModes. Example:
            // with PqClosedLoop selected and capability bit 29 later cleared, the mode is removed
            // from the list, and this getter falls back to CurrentControlMode without the field
            // changing.
            get
            {
                /* Check the SelectedControlMode property checked */
                if (_selectedControlMode.HasValue &&
                    SupportedControlModes.Contains(_selectedControlMode.Value))
                {
                    /* Return selected control mode */
                    return _selectedControlMode.Value;
                }
                
                /* Return current control mode */
                return CurrentControlMode;
            }

            // Any value is stored, supported or not; filtering happens in the getter. Because the
            // field starts null, the first assignment always raises the notification, even if it
            // matches the current mode.
            set
            {
                /* Check the SelectedControlMode property needs updating */
                if (value != _selectedControlMode)
                {
                    /* Update and notify */
                    _selectedControlMode = value;
                    OnPropertyChanged<DigitalControlValveDeviceModel>(x => x.SelectedControlMode);
                }
            }
        }

        private NotifyChangeCollection<DigitalControlValveControlMode> _supportedControlModes;

        /// <summary>
        /// Gets the supported control modes.
        /// </summary>
        public NotifyChangeCollection<DigitalControlValveControlMode> SupportedControlModes
        {
            get
            {
                // Created lazily on first access. The callback handed to the collection raises a
                // SupportedControlModes property-change notification from this model.
                return _supportedControlModes ??
                       (_supportedControlModes = new NotifyChangeCollection<DigitalControlValveControlMode>(
                           () => { OnPropertyChanged<DigitalControlValveDeviceModel>(x => x.SupportedControlModes); }));
            }
        }

        /// <summary>
        /// Sets the <see cref="P:Valrolor.ValveAndPumpConfigurationSoftware.Devices.DigitalControlValveDeviceModel.CurrentControlMode" />
        /// to <see cref="P:Valrolor.ValveAndPumpConfigurationSoftware.Devices.DigitalControlValveDeviceModel.SelectedControlMode" />
        /// </summary>
        public override void ActivateSelectedControlMode()
        {
            // Writes through the CurrentControlMode setter, so nothing happens if "ctlmod" is
            // missing or the selection is ControlModeIsNotDefined. With no valid selection the
            // getter returns the current mode, and that same code is written back to the device.
            CurrentControlMode = this.SelectedControlMode;
        }

        #endregion

        /// <summary>
        /// Only forwards the shell to the base; parameters and features are set up later in
        /// InitializeDeviceModelFeatures.
        /// </summary>
        public DigitalControlValveDeviceModel(IDeviceShell deviceShell)
            : base(deviceShell)
        {
        }

        #region Identification

        /// <summary>
        /// Hides the base class's static method of the same name. A device qualifies only when
        /// IsValve accepts it and none of capability bits 17 to 21 is set. For example, a valve
        /// whose capability has bit 19 set returns false.
        /// </summary>
        public static new bool IsDigitalControlValve(long vendorId, long deviceProfileNumber, long deviceCapability)
        {
            return IsValve(vendorId, deviceProfileNumber, deviceCapability) &&
                   /* is NOT proportional */
                   !BitOperations.IsBitSet(deviceCapability, 17) &&
                   /* is NOT pressure stage */
                   !BitOperations.IsBitSet(deviceCapability, 18) &&
                   /* is NOT flow digital */
                   !BitOperations.IsBitSet(deviceCapability, 19) &&
                   /* is NOT external hall position interface */
                   !BitOperations.IsBitSet(deviceCapability, 20) &&
                   /* is NOT analog flow feedback */
                   !BitOperations.IsBitSet(deviceCapability, 21);
        }

        #endregion
        
        #region Device model features

        /// <summary>
        /// Runs in this order: the capability parameter, so SupportedControlModes is filled; then
        /// the control-mode parameter; then base initialization. Only after that are the remaining
        /// features created, each followed by its own notification. These are the sensors (given
        /// PressureSensors, with every other source passed as null), the position and flow
        /// set-point conditionings, and the valve controller. The position conditionings and the
        /// controller share StateMachine.
        /// </summary>
        protected override void InitializeDeviceModelFeatures()
        {
            /* Create/find device device parameter */
            DeviceCapabilityDeviceParameter = DeviceShell.DeviceParameterList.Find("devcap") as IntegerDeviceParameter;
            // If "devcap" is missing or is not an IntegerDeviceParameter, no handler is attached
            // and this model never fills SupportedControlModes, so SelectedControlMode falls back
            // to the current mode unless other code fills the list.
            if (DeviceCapabilityDeviceParameter != null)
            {
                /* Register interest in property changes */
                DeviceCapabilityDeviceParameter.PropertyChanged +=
                    delegate(Object s, PropertyChangedEventArgs a)
                    {
                        // Only Value changes recompute the supported modes. The sender passed on
                        // is the capability parameter the handler was attached to.
                        if (a.PropertyName == "Value")
                        {
                            /* Add / Remove supported control modes */
                            UpdateSupportedControlModes(s as IntegerDeviceParameter);
                            
                            /* Notify interested parties of updated stage type */
                            OnPropertyChanged<DigitalControlValveDeviceModel>(x => x.StageType);
                        }
                    };
                
                /* Add / Remove supported control modes */
                UpdateSupportedControlModes(DeviceCapabilityDeviceParameter);

                /* Notify interested parties of updated stage type */
                OnPropertyChanged<DigitalControlValveDeviceModel>(x => x.StageType);
                // After the first pass, listeners are told about the list and the current mode,
                // since UpdateSupportedControlModes may have rewritten the current mode.
                OnPropertyChanged<DigitalControlValveDeviceModel>(x => x.SupportedControlModes);
                OnPropertyChanged<DigitalControlValveDeviceModel>(x => x.CurrentControlMode);
            }

            /* Create/find control mode device parameter */
            ControlModeDeviceParameter = DeviceShell.DeviceParameterList.Find("ctlmod") as IntegerDeviceParameter;
            // If "ctlmod" is missing, CurrentControlMode reads ControlModeIsNotDefined and its
            // setter does nothing, so mode changes cannot reach the device.
            if (ControlModeDeviceParameter != null)
            {
                ControlModeDeviceParameter.PropertyChanged +=
                    delegate(Object s, PropertyChangedEventArgs a)
                    {
                        if (a.PropertyName == "Value")
                        {
                            // A device-side change to "ctlmod" affects SelectedControlMode too,
                            // because with no valid selection that property mirrors the current
                            // mode.
                            OnPropertyChanged<DigitalControlValveDeviceModel>(x => x.SelectedControlMode);
                            OnPropertyChanged<DigitalControlValveDeviceModel>(x => x.CurrentControlMode);
                        }
                    };

                /* Notify interested parties of updated values */
                OnPropertyChanged<DigitalControlValveDeviceModel>(x => x.ControlModeDeviceParameter);
                OnPropertyChanged<DigitalControlValveDeviceModel>(x => x.SelectedControlMode);
                OnPropertyChanged<DigitalControlValveDeviceModel>(x => x.CurrentControlMode);
            }

            /* Allow the base class to initialize its features */
            base.InitializeDeviceModelFeatures();

            /* Create sensors */
            Sensors = new Devices.Features.Sensors.Sensors(
                null,
                null,
                PressureSensors,
                null,
                () => OnPropertyChanged<DigitalControlValveDeviceModel>(x => x.Sensors));
            
            /* Notify interested parties of updated value */
            OnPropertyChanged<HydraulicDeviceModel>(x => x.Sensors);

            /* Create position set point conditioning */
            PositionSetPointConditionings = new Devices.Features.SignalConditionings.SpoolPositionSetPointConditionings(
                this,
                StateMachine,
                () => OnPropertyChanged<DigitalControlValveDeviceModel>(x => x.PositionSetPointConditionings));

            /* Notify interested parties of updated value */
            OnPropertyChanged<DigitalControlValveDeviceModel>(x => x.PositionSetPointConditionings);

            /* Create flow set point conditioning */
            FlowSetPointConditionings = new Devices.Features.SignalConditionings.FlowSetPointConditionings(
                this,
                () => OnPropertyChanged<DigitalControlValveDeviceModel>(x => x.FlowSetPointConditionings));

            /* Notify interested parties of updated value */
            OnPropertyChanged<DigitalControlValveDeviceModel>(x => x.FlowSetPointConditionings);

            /* Create the valve controller feature */
            Controller = new Devices.Features.Controller.ValveController(
                this,
                StateMachine);

            /* Notify interested parties of updated value */
            OnPropertyChanged<DigitalControlValveDeviceModel>(x => x.Controller);
        }
        
        #endregion
        
        #region Localized resource support

        public override string GetResourceString(string key, System.Globalization.CultureInfo cultureInfo = null)
        {
            try
            {
                // Looks the key up in this class's resources for the given culture, or for the
                // current UI culture when none is given. A null result falls through to the base
                // with the original culture argument.
                return DigitalControlValveDeviceModelResources.ResourceManager.GetString(key,
                    cultureInfo ?? System.Threading.Thread.CurrentThread.CurrentUICulture) ??
                       base.GetResourceString(key, cultureInfo);
            }
            catch
            {
                // On any exception the base is asked without a culture, so it applies its own
                // default.
                return base.GetResourceString(key);
            }
        }

        #endregion

        /// <summary>
        /// Syncs SupportedControlModes with the capability value, one mode per bit: 25 spool
        /// position open loop, 26 spool position closed loop, 27 pressure open loop, 28 pressure
        /// closed loop, 29 p/Q, 21 flow control and 0 p/flow. Each mode is added only if absent and
        /// removed only if present, so the list holds no duplicates and unchanged bits cause no
        /// collection changes. Afterwards an unsupported current mode is replaced by the first mode
        /// the collection yields, and that mode is written to the device. An unsupported selection
        /// is reset to the current mode.
        /// </summary>
        private void UpdateSupportedControlModes(IntegerDeviceParameter deviceCapabilitiyDeviceParameter)
        {
            /* Does the device support spool position OL control? */
            if (deviceCapabilitiyDeviceParameter.Value.IsBitSet(25))
            {
                // Example: on a first pass with only bits 25 and 26 set, this block adds
                // SpoolPositionOpenLoop and the next one adds SpoolPositionClosedLoop. Every other
                // block finds its mode absent and removes nothing. If the device then reports code
                // 4, PressureControlClosedLoop is not in the list, so the current mode is replaced
                // by the collection's first element.
                if (!SupportedControlModes.Contains(DigitalControlValveControlMode.SpoolPositionOpenLoop))
                {
                    SupportedControlModes.Add(DigitalControlValveControlMode.SpoolPositionOpenLoop);
                }
            }
            else
            {
                if (SupportedControlModes.Contains(DigitalControlValveControlMode.SpoolPositionOpenLoop))
                {
                    // Removal keeps the list aligned when a later "devcap" value clears a bit that
                    // was set before.
                    SupportedControlModes.Remove(DigitalControlValveControlMode.SpoolPositionOpenLoop);
                }
            }

            /* Does the device support spool position CL control? */
            if (deviceCapabilitiyDeviceParameter.Value.IsBitSet(26))
            {
                if (!SupportedControlModes.Contains(DigitalControlValveControlMode.SpoolPositionClosedLoop))
                {
                    SupportedControlModes.Add(DigitalControlValveControlMode.SpoolPositionClosedLoop);
                }
            }
            else
            {
                if (SupportedControlModes.Contains(DigitalControlValveControlMode.SpoolPositionClosedLoop))
                {
                    SupportedControlModes.Remove(DigitalControlValveControlMode.SpoolPositionClosedLoop);
                }
            }

            /* Does the device support pressure control (OL)? */
            if (deviceCapabilitiyDeviceParameter.Value.IsBitSet(27))
            {
                if (!SupportedControlModes.Contains(DigitalControlValveControlMode.PressureControlOpenLoop))
                {
                    SupportedControlModes.Add(DigitalControlValveControlMode.PressureControlOpenLoop);
                }
            }
            else
            {
                if (SupportedControlModes.Contains(DigitalControlValveControlMode.PressureControlOpenLoop))
                {
                    SupportedControlModes.Remove(DigitalControlValveControlMode.PressureControlOpenLoop);
                }
            }

            /* Does the device support pressure control (CL)? */
            if (deviceCapabilitiyDeviceParameter.Value.IsBitSet(28))
            {
                if (!SupportedControlModes.Contains(DigitalControlValveControlMode.PressureControlClosedLoop))
                {
                    SupportedControlModes.Add(DigitalControlValveControlMode.PressureControlClosedLoop);
                }
            }
            else
            {
                if (SupportedControlModes.Contains(DigitalControlValveControlMode.PressureControlClosedLoop))
                {
                    SupportedControlModes.Remove(DigitalControlValveControlMode.PressureControlClosedLoop);
                }
            }

            /* Does the device support load sense p/q? */
            if (deviceCapabilitiyDeviceParameter.Value.IsBitSet(29))
            {
                if (!SupportedControlModes.Contains(DigitalControlValveControlMode.PqClosedLoop))
                {
                    SupportedControlModes.Add(DigitalControlValveControlMode.PqClosedLoop);
                }
            }
            else
            {
                if (SupportedControlModes.Contains(DigitalControlValveControlMode.PqClosedLoop))
                {
                    SupportedControlModes.Remove(DigitalControlValveControlMode.PqClosedLoop);
                }
            }

            /* Does the device support flow control? */
            if (deviceCapabilitiyDeviceParameter.Value.IsBitSet(21))
            {
                // Flow control is keyed to bit 21, outside the 25 to 29 block used above.
                if (!SupportedControlModes.Contains(DigitalControlValveControlMode.FlowControl))
                {
                    SupportedControlModes.Add(DigitalControlValveControlMode.FlowControl);
                }
            }
            else
            {
                if (SupportedControlModes.Contains(DigitalControlValveControlMode.FlowControl))
                {
                    SupportedControlModes.Remove(DigitalControlValveControlMode.FlowControl);
                }
            }

            /* Is the device cabable of f/p control? */
            if (deviceCapabilitiyDeviceParameter.Value.IsBitSet(0))
            {
                // p/flow control is tested on bit 0, the lowest capability bit.
                if (!SupportedControlModes.Contains(DigitalControlValveControlMode.PFlowControl))
                {
                    SupportedControlModes.Add(DigitalControlValveControlMode.PFlowControl);
                }
            }
            else
            {
                if (SupportedControlModes.Contains(DigitalControlValveControlMode.PFlowControl))
                {
                    SupportedControlModes.Remove(DigitalControlValveControlMode.PFlowControl);
                }
            }

            /* Check the current control mode is supported */
            if (!SupportedControlModes.Contains(CurrentControlMode))
            {
                /* Set the current control mode to the first supported control mode if CurrentControlMode is not supported, e.g. (flow) saftey limit */
                CurrentControlMode = SupportedControlModes.FirstOrDefault();
            }

            /* Check the selected control mode is supported */
            if (!SupportedControlModes.Contains(SelectedControlMode))
            {
                /* Set the selected control mode to the current control mode if SelectedControlMode is not supported */
                SelectedControlMode = this.CurrentControlMode;
            }
        }
    }
}
