/*
 * Models a radial piston pump by turning three integer device parameters into typed properties and
 * keeping them in step with the device. The ctlmod value maps to CurrentControlMode and the
 * pmpmstslv value maps to OperationType; the setters write the mapped integers back through
 * DeviceShell.Write. Bits of devcap decide which modes go into SupportedControlModes.
 * InitializeDeviceModelFeatures looks up those parameters, subscribes to their changes, builds the
 * sensor, set point, parameter set switch and controller features, and relays each change as
 * property notifications. The constructor's handler on the model's own notifications turns
 * slave-state changes into a rebuild of the supported modes, which keeps slave status, the
 * supported list and the selection consistent.
 */
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.AnalogParameterSetSwitch;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Sensors;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings;
using System;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    /// <summary>
    /// Slave state comes from two sources: IsInSlaveOperationType, which reads the operation type,
    /// and IsInSlaveControllerMode, which reads the parameter set switch or a control word bit.
    /// CurrentControlMode, IsControlModeActivatable and the supported list all depend on that
    /// state.
    /// </summary>
    public class RadialPistonPumpDeviceModel : HydraulicDeviceModel, IRadialPistonPumpDeviceModel
    {
        //#############################################################################################################

        #region Fields

        private RadialPistonPumpControlMode? _selectedControlMode;

        /// <summary>
        /// Created lazily by the SupportedControlModes getter; read it through that property so the
        /// change callback is attached.
        /// </summary>
        private NotifyChangeCollection<RadialPistonPumpControlMode> _supportedControlModes;

        #endregion

        //#############################################################################################################

        #region Initialization

        public RadialPistonPumpDeviceModel(IDeviceShell deviceShell)
            : base(deviceShell)
        {
            // Listens to this model's own notifications. Any code that raises
            // IsInSlaveOperationType or IsInSlaveControllerMode therefore also triggers a rebuild
            // of the supported modes; that includes the pmpmstslv, parameter set switch and
            // control word handlers and the final notifications of InitializeDeviceModelFeatures.
            PropertyChanged += (s, a) =>
            {
                if (new[] { nameof(IsInSlaveOperationType), nameof(IsInSlaveControllerMode) }.Contains(a.PropertyName))
                {
                    // Looked up on each notification rather than cached. When devcap is absent or
                    // is not an IntegerDeviceParameter, the rebuild is skipped.
                    IntegerDeviceParameter deviceCapabilitiyDeviceParameter = DeviceShell.DeviceParameterList.Find("devcap") as IntegerDeviceParameter;
                    if (deviceCapabilitiyDeviceParameter != null)
                    {
                        // The rebuild runs before IsControlModeActivatable is re-raised below, so
                        // that flag is read against the updated list and selection.
                        this.updateSupportedControlModes(deviceCapabilitiyDeviceParameter);
                    }
                }
                // IsControlModeActivatable is computed from these three properties, so it is
                // re-announced whenever any of them is announced.
                if (new[] { nameof(IsInSlaveOperationType), nameof(IsInSlaveControllerMode), nameof(SelectedControlMode) }.Contains(a.PropertyName))
                {
                    OnPropertyChanged(nameof(IsControlModeActivatable));
                }
            };
        }

        #endregion

        //#############################################################################################################

        #region Properties

        /// <summary>
        /// Gets the type of the stage type.
        /// </summary>
        /// <value>
        /// The type of the stage type.
        /// </value>
        public override StageType StageType
        {
            get
            {
                // Fixed value: this model always reports a dual stage device.
                return StageType.DualStage;
            }
        }

        /// <summary>
        /// Gets or sets the current operating mode.
        /// </summary>
        /// <value>
        /// The current operating mode.
        /// </value>
        public RadialPistonPumpControlMode CurrentControlMode
        {
            get
            {
                // Slave controller mode overrides the ctlmod value. While that flag holds, the
                // getter reports SlaveMode whatever the parameter contains.
                if (IsInSlaveControllerMode)
                {
                    return RadialPistonPumpControlMode.SlaveMode;
                }

                if (ControlModeDeviceParameter != null)
                {
                    // Maps the raw ctlmod values 1 to 5 onto modes; for example, 4 gives
                    // PressureControlClosedLoop. Any other value, or a missing parameter, falls
                    // through to ControlModeIsNotDefined.
                    switch (ControlModeDeviceParameter.Value)
                    {
                        case 1:
                            return RadialPistonPumpControlMode.StrokeRingPositionOpenLoop;
                        case 2:
                            return RadialPistonPumpControlMode.StrokeRingPositionClosedLoop;
                        case 3:
                            return RadialPistonPumpControlMode.PressureControlOpenLoop;
                        case 4:
                            return RadialPistonPumpControlMode.PressureControlClosedLoop;
                        case 5:
                            return RadialPistonPumpControlMode.PqClosedLoop;
                    }
                }

                return RadialPistonPumpControlMode.ControlModeIsNotDefined;
            }
            set
            {
                // Without a ctlmod parameter the assignment is ignored and no notification is
                // raised.
                if (ControlModeDeviceParameter != null)
                {
                    long lValue = 0;

                    switch (value)
                    {
                        // SlaveMode has no ctlmod code, so nothing is written. The setter only
                        // re-announces CurrentControlMode so that bindings reread the getter,
                        // which yields SlaveMode only while IsInSlaveControllerMode is true.
                        case RadialPistonPumpControlMode.SlaveMode:
                            OnPropertyChanged(nameof(CurrentControlMode));
                            return;
                        case RadialPistonPumpControlMode.StrokeRingPositionOpenLoop:
                            lValue = 1;
                            break;
                        case RadialPistonPumpControlMode.StrokeRingPositionClosedLoop:
                            lValue = 2;
                            break;
                        case RadialPistonPumpControlMode.PressureControlOpenLoop:
                            lValue = 3;
                            break;
                        case RadialPistonPumpControlMode.PressureControlClosedLoop:
                            lValue = 4;
                            break;
                        case RadialPistonPumpControlMode.PqClosedLoop:
                            lValue = 5;
                            break;
                        // ControlModeIsNotDefined and any other unmapped value write nothing to
                        // the device.
                        default:
                            return;
                    }

                    // Inverse of the getter's table; for example, PqClosedLoop becomes 5.
                    // SetWriteLock receives the same value before DeviceShell.Write sends its byte
                    // form from ToByteArray.
                    ControlModeDeviceParameter.SetWriteLock(lValue);
                    DeviceShell.Write(ControlModeDeviceParameter, ControlModeDeviceParameter.ToByteArray(lValue));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the control mode is activatable.
        /// </summary>
        /// <value>
        /// <c>true</c> if the control mode is activatable; otherwise, <c>false</c>.
        /// </value>
        public bool IsControlModeActivatable
        {
            get
            {
                // Only a slave pump can block activation. The result is false when the controller
                // already runs in slave mode or when SlaveMode itself is selected; a solo or
                // master pump always gets true.
                if (IsInSlaveOperationType)
                {
                    if (IsInSlaveControllerMode)
                    {
                        return false;
                    }
                    if (SelectedControlMode == RadialPistonPumpControlMode.SlaveMode)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Gets or sets the selected control mode.
        /// </summary>
        /// <value>
        /// The selected control mode.
        /// </value>
        public RadialPistonPumpControlMode SelectedControlMode
        {
            get
            {
                // Falls back to the live CurrentControlMode when nothing has been chosen yet or
                // the stored choice has dropped out of SupportedControlModes, so a choice that is
                // no longer supported is never returned.
                if (_selectedControlMode != null && SupportedControlModes.Contains((RadialPistonPumpControlMode)_selectedControlMode))
                {
                    return (RadialPistonPumpControlMode)_selectedControlMode;
                }
                return CurrentControlMode;
            }
            set
            {
                // Compares against the stored field, not the getter. The first assignment
                // therefore always stores and notifies, because the field starts as null. Storing
                // does not touch the device; only ActivateSelectedControlMode writes.
                if (value != _selectedControlMode)
                {
                    _selectedControlMode = value;
                    OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.SelectedControlMode);
                }
            }
        }

        /// <summary>
        /// Gets or sets the type of the operation.
        /// </summary>
        /// <value>
        /// The type of the operation.
        /// </value>
        public RadialPistonPumpOperationType OperationType
        {
            get
            {
                if (MasterSlaveModeDeviceParameter != null)
                {
                    // pmpmstslv encodes -2 and -1 as the two master variants, 0 as solo, and 1 to
                    // 3 as slave numbers; for example, 2 gives SlavePump2. Unknown values and a
                    // missing parameter both read as SoloPump.
                    switch (MasterSlaveModeDeviceParameter.Value)
                    {
                        case -2:
                            return RadialPistonPumpOperationType.MasterPumpWithoutBusTermination;
                        case -1:
                            return RadialPistonPumpOperationType.MasterPumpWithBusTermination;
                        case 0:
                            return RadialPistonPumpOperationType.SoloPump;
                        case 1:
                            return RadialPistonPumpOperationType.SlavePump1;
                        case 2:
                            return RadialPistonPumpOperationType.SlavePump2;
                        case 3:
                            return RadialPistonPumpOperationType.SlavePump3;
                    }
                }

                return RadialPistonPumpOperationType.SoloPump;
            }
            set
            {
                if (MasterSlaveModeDeviceParameter != null)
                {
                    long lValue = 0;

                    switch (value)
                    {
                        case RadialPistonPumpOperationType.MasterPumpWithoutBusTermination:
                            lValue = -2;
                            break;
                        case RadialPistonPumpOperationType.MasterPumpWithBusTermination:
                            lValue = -1;
                            break;
                        case RadialPistonPumpOperationType.SoloPump:
                            lValue = 0;
                            break;
                        case RadialPistonPumpOperationType.SlavePump1:
                            lValue = 1;
                            break;
                        case RadialPistonPumpOperationType.SlavePump2:
                            lValue = 2;
                            break;
                        case RadialPistonPumpOperationType.SlavePump3:
                            lValue = 3;
                            break;
                        // Values outside the enumeration write 0, the solo code.
                        default:
                            lValue = 0;
                            break;
                    }

                    // Same write sequence as the CurrentControlMode setter: SetWriteLock with the
                    // value, then DeviceShell.Write with its bytes.
                    MasterSlaveModeDeviceParameter.SetWriteLock(lValue);
                    DeviceShell.Write(MasterSlaveModeDeviceParameter, MasterSlaveModeDeviceParameter.ToByteArray(lValue));
                }
            }
        }

        /// <summary>
        /// Gets the control mode device parameter.
        /// </summary>
        /// <value>
        /// The control mode device parameter.
        /// </value>
        public IntegerDeviceParameter ControlModeDeviceParameter
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the master slave mode device parameter.
        /// </summary>
        /// <value>
        /// The master Slave mode device parameter.
        /// </value>
        public IntegerDeviceParameter MasterSlaveModeDeviceParameter
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the radial piston pump controller.
        /// </summary>
        /// <value>
        /// The radial piston pump controller.
        /// </value>
        public RadialPistonPumpController RadialPistonPumpController
        {
            get
            {
                // Typed view of the base Controller; it returns null when Controller holds an
                // object of another type.
                return Controller as RadialPistonPumpController;
            }
            private set
            {
                Controller = value;
            }
        }

        /// <summary>
        /// Gets the supported control modes. Use this property to add/remove items.
        /// </summary>
        /// <value>
        /// The supported control modes.
        /// </value>
        public NotifyChangeCollection<RadialPistonPumpControlMode> SupportedControlModes
        {
            get
            {
                // Created on first access with a callback that raises a SupportedControlModes
                // notification. The adds and removes in updateSupportedControlModes go through
                // this instance.
                return _supportedControlModes ?? (_supportedControlModes = new NotifyChangeCollection<RadialPistonPumpControlMode>(() =>
                    OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.SupportedControlModes)));
            }
        }

        /// <summary>
        /// Gets the rotation speed sensors.
        /// </summary>
        /// <value>
        /// The rotation speed sensors.
        /// </value>
        public RotationSpeedSensors RotationSpeedSensors
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the analog parameter set switch.
        /// </summary>
        /// <value>
        /// The analog parameter set switch.
        /// </value>
        /// <value>
        /// The analog parameter set switch.
        /// </value>
        public AnalogParameterSetSwitch AnalogParameterSetSwitch
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is in slave operation type.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is in slave operation type; otherwise, <c>false</c>.
        /// </value>
        public bool IsInSlaveOperationType
        {
            get
            {
                // True only for pmpmstslv values 1, 2 and 3. The master values -2 and -1 and the
                // solo value 0 all count as not slave.
                return OperationType == RadialPistonPumpOperationType.SlavePump1 ||
                    OperationType == RadialPistonPumpOperationType.SlavePump2 ||
                    OperationType == RadialPistonPumpOperationType.SlavePump3;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is in slave controller mode.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is in slave controller mode; otherwise, <c>false</c>.
        /// </value>
        public bool IsInSlaveControllerMode
        {
            get
            {
                // Slave controller mode is only possible on a slave pump, so solo and master pumps
                // return false without reading the switch or the control word.
                if (!IsInSlaveOperationType)
                {
                    return false;
                }

                // An effective analog parameter set switch takes precedence over the control word.
                // Its first active range decides, and with no active range the result is false
                // even when control word bit 9 is set.
                if (AnalogParameterSetSwitch?.IsEffective ?? false)
                {
                    return AnalogParameterSetSwitch.Ranges.FirstOrDefault(x => x.IsActive)?.IsSlaveModeEnabled ?? false;
                }

                // Otherwise bit 9 of the control word parameter that the state machine currently
                // reports decides. A missing state machine or parameter yields false.
                if (StateMachine?.CurrentControlWordDeviceParameter != null)
                {
                    if (BitOperations.IsBitSet(StateMachine.CurrentControlWordDeviceParameter.Value, 9))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        #endregion

        //#############################################################################################################

        #region Methods

        /// <summary>
        /// Activates the selected control mode.
        /// </summary>
        public override void ActivateSelectedControlMode()
        {
            // Goes through the CurrentControlMode setter. Selecting SlaveMode only re-announces
            // the current mode, and selecting ControlModeIsNotDefined writes nothing.
            CurrentControlMode = SelectedControlMode;
        }

        /// <summary>
        /// This method determines whether the device is a radial piston pump.
        /// </summary>
        /// <param name="vendorId">The vendor id.</param>
        /// <param name="deviceProfileNumber">The device profile number.</param>
        /// <param name="deviceCapability">The device capability.</param>
        /// <returns>
        ///   <c>true</c> if the device is a radial piston pump; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsRadialPistonPump(long vendorId, long deviceProfileNumber, long deviceCapability)
        {
            // Needs both the hydraulic device check on vendor and profile and bit 12 of the
            // capability value. A hydraulic device without that bit is not treated as this pump.
            return HydraulicDeviceModel.IsHydraulicDevice(vendorId, deviceProfileNumber) &&
                BitOperations.IsBitSet(deviceCapability, 12);
        }

        /// <summary>
        /// Initializes the device model type features.
        /// </summary>
        protected override void InitializeDeviceModelFeatures()
        {
            #region Initialize device capability parameter related features.

            // Capability-dependent modes are set up first. The handler below rebuilds
            // SupportedControlModes each time devcap's Value changes.
            IntegerDeviceParameter deviceCapabilitiyDeviceParameter = DeviceShell.DeviceParameterList.Find("devcap") as IntegerDeviceParameter;

            if (deviceCapabilitiyDeviceParameter != null)
            {
                deviceCapabilitiyDeviceParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                    {
                        updateSupportedControlModes(s as IntegerDeviceParameter);
                    }
                };
                // Runs the rebuild once for the current value, before ctlmod and pmpmstslv are
                // looked up further down. The notification at the end of this method repeats the
                // rebuild through the constructor's handler once every parameter and feature is in
                // place.
                updateSupportedControlModes(deviceCapabilitiyDeviceParameter);
                OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.SupportedControlModes);
                OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.CurrentControlMode);
            }

            #endregion

            //---------------------------------------------------------------------------------------------------------

            #region Initialize control mode parameter related features.

            ControlModeDeviceParameter = DeviceShell.DeviceParameterList.Find("ctlmod") as IntegerDeviceParameter;

            // A ctlmod change affects both the live mode and the selection, because
            // SelectedControlMode falls back to CurrentControlMode.
            if (ControlModeDeviceParameter != null)
            {
                ControlModeDeviceParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                    {
                        OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.SelectedControlMode);
                        OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.CurrentControlMode);
                    }
                };
                // Announced once after the lookup so that bindings made earlier pick up the
                // parameter and the modes it yields.
                OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.ControlModeDeviceParameter);
                OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.SelectedControlMode);
                OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.CurrentControlMode);
            }

            #endregion

            #region Initialize master slave mode parameter related features.

            MasterSlaveModeDeviceParameter = DeviceShell.DeviceParameterList.Find("pmpmstslv") as IntegerDeviceParameter;

            if (MasterSlaveModeDeviceParameter != null)
            {
                // A pmpmstslv change can switch slave status on or off. Raising
                // IsInSlaveOperationType and IsInSlaveControllerMode also reaches the
                // constructor's handler, which rebuilds the supported modes and adds or drops
                // SlaveMode.
                MasterSlaveModeDeviceParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                    {
                        OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.OperationType);
                        OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.CurrentControlMode);
                        OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.IsInSlaveOperationType);
                        OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.IsInSlaveControllerMode);
                    }
                };
                OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.MasterSlaveModeDeviceParameter);
                OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.OperationType);
                OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.CurrentControlMode);
            }

            #endregion

            //---------------------------------------------------------------------------------------------------------

            base.InitializeDeviceModelFeatures();

            //---------------------------------------------------------------------------------------------------------

            #region Initialize the rotation speed sensors.

            RotationSpeedSensors = new RotationSpeedSensors(this, StateMachine, TransducerInterfaces, () =>
                OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.RotationSpeedSensors));

            // RotationSpeedSensors is built after the base call, with the StateMachine and
            // TransducerInterfaces values present at that point. It is announced once here, and
            // its callback re-raises it later.
            OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.RotationSpeedSensors);

            #endregion

            //---------------------------------------------------------------------------------------------------------

            #region Initialize sensors update related properties.

            Sensors = new Features.Sensors.Sensors(null, null,
                PressureSensors,
                RotationSpeedSensors, () =>
                OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.Sensors));

            // Sensors combines PressureSensors with the rotation speed sensors built just above,
            // so it has to follow their construction; its two leading arguments are passed as
            // null.
            OnPropertyChanged<HydraulicDeviceModel>(x => x.Sensors);

            #endregion

            //---------------------------------------------------------------------------------------------------------

            #region Initialize the stroke ring position set point conditionings.

            PositionSetPointConditionings = new StrokeRingPositionSetPointConditionings(this, StateMachine, () =>
                OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.PositionSetPointConditionings));

            // The stroke ring position set point conditionings get the state machine and re-raise
            // their property through the callback.
            OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.PositionSetPointConditionings);

            #endregion

            //---------------------------------------------------------------------------------------------------------

            #region Initialize the flow set point conditionings.

            FlowSetPointConditionings = new FlowSetPointConditionings(this, () =>
                OnPropertyChanged<DigitalControlValveDeviceModel>(x => x.FlowSetPointConditionings));

            // Announced once after construction; the callback passed above re-raises it on later
            // changes.
            OnPropertyChanged<DigitalControlValveDeviceModel>(x => x.FlowSetPointConditionings);

            #endregion

            //---------------------------------------------------------------------------------------------------------

            #region Initialize the analog parameter set switch.

            AnalogParameterSetSwitch = new AnalogParameterSetSwitch(this, TransducerInterfaces);
            // IsInSlaveControllerMode reads IsEffective and the active range, so a change of
            // either re-raises it together with CurrentControlMode. Through the constructor's
            // handler this also rebuilds the supported modes.
            AnalogParameterSetSwitch.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == nameof(AnalogParameterSetSwitch.IsEffective) || a.PropertyName == nameof(AnalogParameterSetSwitch.ActiveRangeNumber))
                {
                    OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.IsInSlaveControllerMode);
                    OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.CurrentControlMode);
                }
            };

            OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.AnalogParameterSetSwitch);

            #endregion

            //---------------------------------------------------------------------------------------------------------

            #region Initialize the controller.

            Controller = new RadialPistonPumpController(this, StateMachine);
            // Assigned through the base Controller, which the RadialPistonPumpController property
            // reads back through its cast.
            OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.Controller);

            #endregion

            //---------------------------------------------------------------------------------------------------------

            #region Initialize slave status update related properties.

            if (StateMachine != null)
            {
                // IsInSlaveControllerMode reads bit 9 of CurrentControlWordDeviceParameter, so a
                // switch to another parameter object is relayed here.
                StateMachine.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == nameof(StateMachine.CurrentControlWordDeviceParameter))
                    {
                        OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.IsInSlaveControllerMode);
                        OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.CurrentControlMode);
                    }
                };
                // Value changes of LocalControlWordDeviceParameter and ControlWordDeviceParameter
                // are relayed too. Each subscription is made only if that parameter exists when
                // this method runs.
                if (StateMachine.LocalControlWordDeviceParameter != null)
                {
                    StateMachine.LocalControlWordDeviceParameter.PropertyChanged += (s, a) =>
                    {
                        if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                        {
                            OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.IsInSlaveControllerMode);
                            OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.CurrentControlMode);
                        }
                    };
                }
                if (StateMachine.ControlWordDeviceParameter != null)
                {
                    StateMachine.ControlWordDeviceParameter.PropertyChanged += (s, a) =>
                    {
                        if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                        {
                            OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.IsInSlaveControllerMode);
                            OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.CurrentControlMode);
                        }
                    };
                }
            }

            // Raised whether or not a state machine exists. Besides refreshing bindings, it
            // reaches the constructor's handler and reruns updateSupportedControlModes now that
            // ctlmod, pmpmstslv and the parameter set switch are all assigned.
            OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.IsInSlaveControllerMode);
            OnPropertyChanged<RadialPistonPumpDeviceModel>(x => x.CurrentControlMode);

            #endregion

            //---------------------------------------------------------------------------------------------------------
        }

        /// <summary>
        /// Gets the resource string.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="cultureInfo">The culture info.</param>
        /// <returns>
        /// The resource string.
        /// </returns>
        public override string GetResourceString(string key, CultureInfo cultureInfo = null)
        {
            try
            {
                // Looks the key up in this model's resources, using the given culture or else the
                // current UI culture. A key that is not found there (null) is passed to the base
                // with the original culture argument.
                return Properties.RadialPistonPumpDeviceModelResources.ResourceManager.GetString(key, cultureInfo ?? Thread.CurrentThread.CurrentUICulture) ?? base.GetResourceString(key, cultureInfo);
            }
            catch
            {
                // Any exception during the lookup falls back to the base lookup without the
                // culture argument.
                return base.GetResourceString(key);
            }
        }

        /// <summary>
        /// Rebuilds SupportedControlModes from the capability parameter and the operation type,
        /// then moves the current and selected modes onto supported entries. The parameter must not
        /// be null because its Value is read without a check. The constructor's handler tests the
        /// result of Find before passing it.
        /// </summary>
        private void updateSupportedControlModes(IntegerDeviceParameter deviceCapabilitiyDeviceParameter)
        {
            // If the operation type is no longer slave but the selected
            // control mode is slave control mode then select another control
            // mode.
            if (SelectedControlMode == RadialPistonPumpControlMode.SlaveMode && !IsInSlaveOperationType)
            {
                // Stores the live mode in place of a leftover SlaveMode choice before the list
                // changes, so the field does not keep SlaveMode once the pump is no longer a
                // slave.
                SelectedControlMode = CurrentControlMode;
            }

            #region Update supported control modes.

            // Capability bits 25 to 29 each map to one mode: 25 stroke ring open loop, 26 stroke
            // ring closed loop, 27 pressure open loop, 28 pressure closed loop and 29 pQ closed
            // loop. Each mode is added only if missing and removed only if present, so repeated
            // calls leave no duplicates and change nothing when the list already matches.
            if (BitOperations.IsBitSet(deviceCapabilitiyDeviceParameter.Value, 25))
            {
                if (!SupportedControlModes.Contains(RadialPistonPumpControlMode.StrokeRingPositionOpenLoop))
                {
                    SupportedControlModes.Add(RadialPistonPumpControlMode.StrokeRingPositionOpenLoop);
                }
            }
            else
            {
                if (SupportedControlModes.Contains(RadialPistonPumpControlMode.StrokeRingPositionOpenLoop))
                {
                    SupportedControlModes.Remove(RadialPistonPumpControlMode.StrokeRingPositionOpenLoop);
                }
            }

            if (BitOperations.IsBitSet(deviceCapabilitiyDeviceParameter.Value, 26))
            {
                if (!SupportedControlModes.Contains(RadialPistonPumpControlMode.StrokeRingPositionClosedLoop))
                {
                    SupportedControlModes.Add(RadialPistonPumpControlMode.StrokeRingPositionClosedLoop);
                }
            }
            else
            {
                if (SupportedControlModes.Contains(RadialPistonPumpControlMode.StrokeRingPositionClosedLoop))
                {
                    SupportedControlModes.Remove(RadialPistonPumpControlMode.StrokeRingPositionClosedLoop);
                }
            }

            if (BitOperations.IsBitSet(deviceCapabilitiyDeviceParameter.Value, 27))
            {
                if (!SupportedControlModes.Contains(RadialPistonPumpControlMode.PressureControlOpenLoop))
                {
                    SupportedControlModes.Add(RadialPistonPumpControlMode.PressureControlOpenLoop);
                }
            }
            else
            {
                if (SupportedControlModes.Contains(RadialPistonPumpControlMode.PressureControlOpenLoop))
                {
                    SupportedControlModes.Remove(RadialPistonPumpControlMode.PressureControlOpenLoop);
                }
            }

            if (BitOperations.IsBitSet(deviceCapabilitiyDeviceParameter.Value, 28))
            {
                if (!SupportedControlModes.Contains(RadialPistonPumpControlMode.PressureControlClosedLoop))
                {
                    SupportedControlModes.Add(RadialPistonPumpControlMode.PressureControlClosedLoop);
                }
            }
            else
            {
                if (SupportedControlModes.Contains(RadialPistonPumpControlMode.PressureControlClosedLoop))
                {
                    SupportedControlModes.Remove(RadialPistonPumpControlMode.PressureControlClosedLoop);
                }
            }

            if (BitOperations.IsBitSet(deviceCapabilitiyDeviceParameter.Value, 29))
            {
                if (!SupportedControlModes.Contains(RadialPistonPumpControlMode.PqClosedLoop))
                {
                    SupportedControlModes.Add(RadialPistonPumpControlMode.PqClosedLoop);
                }
            }
            else
            {
                if (SupportedControlModes.Contains(RadialPistonPumpControlMode.PqClosedLoop))
                {
                    SupportedControlModes.Remove(RadialPistonPumpControlMode.PqClosedLoop);
                }
            }

            #endregion

            //---------------------------------------------------------------------------------------------------------

            #region Update slave control mode.

            if (IsInSlaveOperationType)
            {
                // SlaveMode has no capability bit. It is listed exactly while the operation type
                // is a slave pump, and it is appended after any capability modes added in this
                // call.
                if (!SupportedControlModes.Contains(RadialPistonPumpControlMode.SlaveMode))
                {
                    SupportedControlModes.Add(RadialPistonPumpControlMode.SlaveMode);
                }
            }
            else
            {
                if (SupportedControlModes.Contains(RadialPistonPumpControlMode.SlaveMode))
                {
                    SupportedControlModes.Remove(RadialPistonPumpControlMode.SlaveMode);
                }
            }

            #endregion

            //---------------------------------------------------------------------------------------------------------

            #region Update the control mode if not listet.

            if (!SupportedControlModes.Contains(CurrentControlMode))
            {
                // Writes the first supported mode to the device when the live mode is not listed.
                // Example: a fresh list built from bits 26 and 28 on a solo pump is
                // StrokeRingPositionClosedLoop, PressureControlClosedLoop; with ctlmod 1 the live
                // mode is missing, so 2 is written. On an empty list FirstOrDefault gives the
                // enum's default value, which the setter writes only if it is one of the five
                // mapped modes.
                CurrentControlMode = SupportedControlModes.FirstOrDefault();
            }
            // Checked after the possible write above; a selection that is no longer listed is
            // replaced by the live mode.
            if (!SupportedControlModes.Contains(SelectedControlMode))
            {
                SelectedControlMode = CurrentControlMode;
            }

            #endregion

            //---------------------------------------------------------------------------------------------------------
        }

        #endregion

        //#############################################################################################################
    }
}
