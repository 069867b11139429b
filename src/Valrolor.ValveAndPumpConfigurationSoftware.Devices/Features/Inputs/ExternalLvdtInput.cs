using System;
using System.Linq;

using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs
{
    /// <summary>
    /// External LVDT input of the device.
    /// </summary>
    public class ExternalLvdtInput : Input
    {
        #region Member Fields

        private bool _isCableBreakDetected;
        private bool _isPositionOutOfRangeDetected;
        private bool _isCircuitFailureDetected;

        #endregion

        #region Construction

        /// <summary>
        /// Constructs an instance of <see cref="ExternalLvdtInput"/> with its
        /// device component.
        /// </summary>
        /// <param name="deviceModel"><see cref="IDeviceModel"/>.</param>
        /// <param name="stateMachine"><see cref="StateMachine"/>.</param>
        /// <param name="valueDeviceParameter"><see cref="ValueDeviceParameter"/>.</param>
        /// <param name="cableBreakFaultReactionDeviceParameter"><see cref="CableBreakFaultReactionDeviceParameter"/>.</param>
        /// <param name="positionOutOfRangeFaultReactionDeviceParameter"><see cref="PositionOutOfRangeFaultReactionDeviceParameter"/>.</param>
        /// <param name="circuitFailureFaultReactionDeviceParameter"><see cref="CircuitFailureFaultReactionDeviceParameter"/>.</param>
        public ExternalLvdtInput(IDeviceModel deviceModel,
            StateMachine.StateMachine stateMachine,
            NumericDeviceParameter valueDeviceParameter,
            NumericDeviceParameter cableBreakFaultReactionDeviceParameter,
            NumericDeviceParameter positionOutOfRangeFaultReactionDeviceParameter,
            NumericDeviceParameter circuitFailureFaultReactionDeviceParameter)
        {
            // Each subscription below holds a reference to this input from the device model, the
            // state machine, the configuration and the parameters, and none of them is ever
            // removed, so this input lives as long as the longest-lived of those sources.
            DeviceModel = deviceModel;
            StateMachine = stateMachine;

            // The state machine is optional. Without it, the existing and effective properties are
            // refreshed only by device model, configuration and parameter changes.
            if (stateMachine != null)
            {
                stateMachine.PropertyChanged += (s, a) =>
                {
                    // Only a change of the current state is relayed, and
                    // IsUsedInSelectedControlMode is not raised here because it depends only on
                    // the device model.
                    if (a.PropertyName == nameof(global::Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine.StateMachine.CurrentState))
                    {
                        OnPropertyChanged(nameof(IsExisting));
                        OnPropertyChanged(nameof(IsEffective));
                        OnPropertyChanged(nameof(EffectiveInputSignalName));
                        OnPropertyChanged(nameof(EffectiveOutputSignalName));
                        OnPropertyChanged(nameof(PrefixSignalName));
                    }
                };
            }

            // Control mode, hardware generation and stage type all feed IsEffective and
            // IsUsedInSelectedControlMode, so a change to any of them must re-raise every property
            // derived from them.
            deviceModel.PropertyChanged += (s, a) =>
            {
                if ((a.PropertyName == nameof(IRadialPistonPumpDeviceModel.SelectedControlMode)) 
                    || (a.PropertyName == nameof(IHydraulicDeviceModel.HardwareGeneration)) 
                    || (a.PropertyName == nameof(IHydraulicDeviceModel.StageType)))
                {
                    OnPropertyChanged(nameof(IsExisting));
                    OnPropertyChanged(nameof(IsEffective));
                    OnPropertyChanged(nameof(EffectiveInputSignalName));
                    OnPropertyChanged(nameof(EffectiveOutputSignalName));
                    OnPropertyChanged(nameof(PrefixSignalName));
                    OnPropertyChanged(nameof(IsUsedInSelectedControlMode));
                }
            };

            // Only hydraulic models expose a device configuration, so for other models a change of
            // the external LVDT existence flag raises nothing here.
            var hydraulicDeviceModel = deviceModel as IHydraulicDeviceModel;
            if (hydraulicDeviceModel?.DeviceConfiguration != null)
            {
                hydraulicDeviceModel.DeviceConfiguration.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == nameof(hydraulicDeviceModel.DeviceConfiguration.IsExternalLVDTExisting))
                        OnPropertyChanged(nameof(IsExisting));
                };
            }

            ValueDeviceParameter = valueDeviceParameter;
            CableBreakFaultReactionDeviceParameter = cableBreakFaultReactionDeviceParameter;
            PositionOutOfRangeFaultReactionDeviceParameter = positionOutOfRangeFaultReactionDeviceParameter;
            CircuitFailureFaultReactionDeviceParameter = circuitFailureFaultReactionDeviceParameter;

            // The name is computed on every read, so a later change of stage type is picked up
            // without rebuilding the string. Valves take precedence over pumps, and the generic
            // name is the fallback.
            LocalizedName = new LocalizedString(() => {
                var deviceModelValve = DeviceModel as IValveDeviceModel;
                if (deviceModelValve != null)
                {
                    if (deviceModelValve.StageType == StageType.SingleStage)
                        return Resources.SingleLvdtInputName;
                    else
                        return Resources.MainstageLvdtInputName;
                }
                else if (DeviceModel is IRadialPistonPumpDeviceModel)
                {
                    return Resources.PumpLvdtInputName;
                }
                else
                {
                    return Resources.ExternalLvdtInputName;
                }
            });

            LocalizedDescription = new LocalizedString(() => {
                var deviceModelValve = DeviceModel as IValveDeviceModel;
                if (deviceModelValve != null)
                {
                    if (deviceModelValve.StageType == StageType.SingleStage)
                        return Resources.SingleLvdtInputDescription;
                    else
                        return Resources.MainstageLvdtInputDescription;
                }
                else if (DeviceModel is IRadialPistonPumpDeviceModel)
                {
                    return Resources.PumpLVDTInputDescription;
                }
                else
                {
                    return Resources.ExternalLvdtInputDescription;
                }
            });

            // The type text is the same text as the description, read at the time it is requested.
            LocalizedType = new LocalizedString(() => {
                return LocalizedDescription.ToString();
            });

            // Each fault reaction parameter may be null. When one is null, the matching
            // Is…Effective property always returns false and has no change notification from the
            // parameter.
            if(CableBreakFaultReactionDeviceParameter is not null)
            {
                CableBreakFaultReactionDeviceParameter.PropertyChanged += (s, a) => {
                    if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                        OnPropertyChanged((ExternalLvdtInput x) => x.IsCableBreakEffective);
                };
            }

            if (PositionOutOfRangeFaultReactionDeviceParameter is not null)
            {
                PositionOutOfRangeFaultReactionDeviceParameter.PropertyChanged += (s, a) => {
                    if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                        OnPropertyChanged((ExternalLvdtInput x) => x.IsPositionOutOfRangeEffective);
                };
            }

            if (CircuitFailureFaultReactionDeviceParameter is not null)
            {
                CircuitFailureFaultReactionDeviceParameter.PropertyChanged += (s, a) => {
                    if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                        OnPropertyChanged((ExternalLvdtInput x) => x.IsCircuitFailureEffective);
                };
            }

            // The switch parameter is looked up by key and may be absent or of another type. In
            // that case it stays null and takes no part in IsExisting.
            MainStageSpoolPositionValueInputSwitchDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("stgsplvalpar") as NumericDeviceParameter;
            if (MainStageSpoolPositionValueInputSwitchDeviceParameter is not null)
            {
                MainStageSpoolPositionValueInputSwitchDeviceParameter.PropertyChanged += (s, a) => {
                    if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                        OnPropertyChanged((ExternalLvdtInput x) => x.IsExisting);
                };
            }

            // A zero value of this parameter, like one of the two switch values below, lets
            // IsExisting depend on the configuration flag.
            StgItfNumDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("stgitfnum") as NumericDeviceParameter;
            if (StgItfNumDeviceParameter is not null)
            {
                StgItfNumDeviceParameter.PropertyChanged += (s, a) => {
                    if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                        OnPropertyChanged((ExternalLvdtInput x) => x.IsExisting);
                };
            }

            // Add to parameter monitor list
            AddToDeviceParameterMonitorList(ValueDeviceParameter);
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets whether the input exists or not in the hardware configuration.
        /// </summary>
        public bool IsExisting
        {
            get
            {
                // These two switch values are compared against the decimal NumericValue through an
                // implicit conversion from int.
                int singleStageValueInputSwitch = 842334224;
                int pilotStageValueInputSwitch = 842334240;

                // If both parameters are null, both comparisons are false and the input never
                // exists.
                if ((StgItfNumDeviceParameter?.NumericValue == 0M) ||
                    (MainStageSpoolPositionValueInputSwitchDeviceParameter?.NumericValue == singleStageValueInputSwitch || MainStageSpoolPositionValueInputSwitchDeviceParameter?.NumericValue == pilotStageValueInputSwitch))
                {
                    // Even when the parameter test passes, the input exists only if the
                    // configuration shell reports the external LVDT. A null anywhere in the chain
                    // yields false.
                    return DeviceModel?.DeviceShell?.DeviceConfigurationShell?.IsExternalLVDTExisting == true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets whether the input is effective or not in the selected control mode.
        /// </summary>
        public bool IsEffective
        {
            get
            {
                // A nonexistent input is never effective, whatever the control mode is.
                if (!IsExisting)
                    return false;

                if (DeviceModel is IRadialPistonPumpDeviceModel)
                {
                    // This repeated type test only introduces the typed variable. Once the outer
                    // test has passed it cannot fail.
                    if (!(DeviceModel is IRadialPistonPumpDeviceModel radialPistonPumpDeviceModel))
                        return false;

                    // Hardware generations not listed fall through the switch to the checks below
                    // and end at false.
                    switch (radialPistonPumpDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                            // The Div generation additionally allows open-loop pressure control,
                            // which the Nvce, X15 and Dcv4 generations do not.
                            return new RadialPistonPumpControlMode[] {
                                            RadialPistonPumpControlMode.StrokeRingPositionClosedLoop,
                                            RadialPistonPumpControlMode.PressureControlOpenLoop,
                                            RadialPistonPumpControlMode.PressureControlClosedLoop,
                                            RadialPistonPumpControlMode.PqClosedLoop,
                                            RadialPistonPumpControlMode.SlaveMode}.Contains(radialPistonPumpDeviceModel.SelectedControlMode);
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            return new RadialPistonPumpControlMode[] {
                                            RadialPistonPumpControlMode.StrokeRingPositionClosedLoop,
                                            RadialPistonPumpControlMode.PressureControlClosedLoop,
                                            RadialPistonPumpControlMode.PqClosedLoop,
                                            RadialPistonPumpControlMode.SlaveMode}.Contains(radialPistonPumpDeviceModel.SelectedControlMode);
                    }
                }

                if (DeviceModel is IDigitalControlValveDeviceModel)
                {
                    if (!(DeviceModel is IDigitalControlValveDeviceModel digitalControlValveDeviceModel))
                        return false;

                    switch (digitalControlValveDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            // For digital control valves the input is effective only on a
                            // dual-stage valve in one of these modes.
                            return new DigitalControlValveControlMode[] {
                                            DigitalControlValveControlMode.SpoolPositionClosedLoop,
                                            DigitalControlValveControlMode.PressureControlOpenLoop,
                                            DigitalControlValveControlMode.PressureControlClosedLoop,
                                            DigitalControlValveControlMode.PqClosedLoop,
                                            DigitalControlValveControlMode.FlowControl,
                                            DigitalControlValveControlMode.PFlowControl}.Contains
                                            (digitalControlValveDeviceModel.SelectedControlMode) 
                                            && digitalControlValveDeviceModel.StageType == StageType.DualStage;
                    }
                }

                if (DeviceModel is IAxisControlValveDeviceModel)
                {
                    if (!(DeviceModel is IAxisControlValveDeviceModel axisControlValveDeviceModel))
                        return false;

                    switch (axisControlValveDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            // Axis control valves add the axis position, axis velocity and force
                            // modes to the set used by digital control valves, and also require a
                            // dual stage.
                            return new AxisControlValveControlMode[] {
                                            AxisControlValveControlMode.SpoolPositionClosedLoop,
                                            AxisControlValveControlMode.PressureControlOpenLoop,
                                            AxisControlValveControlMode.PressureControlClosedLoop,
                                            AxisControlValveControlMode.PqClosedLoop,
                                            AxisControlValveControlMode.AxisPosition,
                                            AxisControlValveControlMode.AxisVelocity,
                                            AxisControlValveControlMode.ForceControl,
                                            AxisControlValveControlMode.FlowControl,
                                            AxisControlValveControlMode.PFlowControl}.Contains
                                            (axisControlValveDeviceModel.SelectedControlMode) 
                                            && axisControlValveDeviceModel.StageType == StageType.DualStage;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Gets the input signal name.
        /// </summary>
        public string InputSignalName
        {
            // The input signal name is always empty, so EffectiveInputSignalName is empty whether
            // or not the input is effective.
            get { return ""; }
        }

        /// <summary>
        /// Gets the input signal name if the input is effective, otherwise an empty string.
        /// </summary>
        public string EffectiveInputSignalName
        {
            get
            {
                if (!IsEffective)
                    return "";

                return InputSignalName;
            }
        }

        /// <summary>
        /// Gets the output signal name if the input is effective, otherwise an empty string.
        /// </summary>
        public string EffectiveOutputSignalName
        {
            get
            {
                if (!IsEffective)
                    return "";

                // Example: for this type the result is "ExternalLvdtInput|1".
                return string.Format("{0}|1", SignalName);
            }
        }

        /// <summary>
        /// Gets the signal name.
        /// </summary>
        public string SignalName
        {
            // The type name is used, so a subclass reports its own class name as the signal name.
            get { return GetType().Name; }
        }

        /// <summary>
        /// Gets the prefix of the signal name.
        /// </summary>
        public string PrefixSignalName
        {
            get
            {
                // Inputs that are not effective get this prefix in front of their signal names.
                if (!IsEffective)
                    return "IGNORE_";

                return "";
            }
        }

        /// <summary>
        /// Gets whether the input is in use or not.
        /// </summary>
        public override bool IsInUse
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the device model.
        /// </summary>
        public IDeviceModel DeviceModel { get; }

        /// <summary>
        /// Gets the state machine.
        /// </summary>
        public StateMachine.StateMachine StateMachine { get; }

        /// <summary>
        /// Gets the device parameter of the cable break fault reaction.
        /// </summary>
        public NumericDeviceParameter CableBreakFaultReactionDeviceParameter { get; private set; }

        /// <summary>
        /// Gets the device parameter of the position out of range fault reaction.
        /// </summary>
        public NumericDeviceParameter PositionOutOfRangeFaultReactionDeviceParameter { get; private set; }

        /// <summary>
        /// Gets the device parameter of the circuit failure fault reaction.
        /// </summary>
        public NumericDeviceParameter CircuitFailureFaultReactionDeviceParameter { get; private set; }

        /// <summary>
        /// Gets the device parameter of the main stage spool position value input switch.
        /// </summary>
        public NumericDeviceParameter MainStageSpoolPositionValueInputSwitchDeviceParameter { get; private set; }

        /// <summary>
        /// Gets the device parameter of the stage interface number.
        /// </summary>
        public NumericDeviceParameter StgItfNumDeviceParameter { get; private set; }

        /// <summary>
        /// Gets the localized name.
        /// </summary>
        public LocalizedString LocalizedName { get; private set; }

        /// <summary>
        /// Gets the localized description.
        /// </summary>
        public LocalizedString LocalizedDescription { get; private set; }

        /// <summary>
        /// Gets the localized type.
        /// </summary>
        public LocalizedString LocalizedType { get; private set; }

        /// <summary>
        /// Gets and sets the flag whether the cable break has been detected or not.
        /// </summary>
        public bool IsCableBreakDetected
        {
            get { return _isCableBreakDetected; }
            // Only internal code may set the flag. Raising notifications only on an actual change
            // avoids redundant updates of IsErrorActive and IsCableBreakEffective.
            internal set
            {
                if (value != _isCableBreakDetected)
                {
                    _isCableBreakDetected = value;
                    OnPropertyChanged((ExternalLvdtInput x) => x.IsCableBreakDetected);
                    OnPropertyChanged((ExternalLvdtInput x) => x.IsErrorActive);
                    OnPropertyChanged((ExternalLvdtInput x) => x.IsCableBreakEffective);
                }
            }
        }


        /// <summary>
        /// Gets whether the cable break detected flag is effective or not.
        /// The cable break detected flag is being effective if the reaction
        /// to the flag has been activated.
        /// </summary>
        public bool IsCableBreakEffective
        {
            get
            {
                // A detected fault counts as effective only when a reaction parameter exists and
                // its value is nonzero. Zero means no reaction is configured.
                if (CableBreakFaultReactionDeviceParameter is not null
                    && IsCableBreakDetected
                    && CableBreakFaultReactionDeviceParameter.NumericValue != 0M)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets and sets the flag whether the position out of range has been detected or not.
        /// </summary>
        public bool IsPositionOutOfRangeDetected
        {
            get { return _isPositionOutOfRangeDetected; }
            internal set
            {
                if (value != _isPositionOutOfRangeDetected)
                {
                    _isPositionOutOfRangeDetected = value;
                    OnPropertyChanged((ExternalLvdtInput x) => x.IsPositionOutOfRangeDetected);
                    OnPropertyChanged((ExternalLvdtInput x) => x.IsErrorActive);
                    OnPropertyChanged((ExternalLvdtInput x) => x.IsPositionOutOfRangeEffective);
                }
            }
        }


        /// <summary>
        /// Gets whether the position out of range detected flag is effective or not.
        /// The position out of range detected flag is being effective if the reaction
        /// to the flag has been activated.
        /// </summary>
        public bool IsPositionOutOfRangeEffective
        {
            get
            {
                if (PositionOutOfRangeFaultReactionDeviceParameter is not null
                    && IsPositionOutOfRangeDetected 
                    && PositionOutOfRangeFaultReactionDeviceParameter.NumericValue != 0M)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets and sets the flag whether the circuit failure has been detected or not.
        /// </summary>
        public bool IsCircuitFailureDetected
        {
            get { return _isCircuitFailureDetected; }
            internal set
            {
                if (value != _isCircuitFailureDetected)
                {
                    _isCircuitFailureDetected = value;
                    OnPropertyChanged((ExternalLvdtInput x) => x.IsCircuitFailureDetected);
                    OnPropertyChanged((ExternalLvdtInput x) => x.IsErrorActive);
                    OnPropertyChanged((ExternalLvdtInput x) => x.IsCircuitFailureEffective);
                }
            }
        }


        /// <summary>
        /// Gets whether the circuit failure detected flag is effective or not.
        /// The circuit failure detected flag is being 
        /// effective if the reaction to the flag has been activated.
        /// </summary>
        public bool IsCircuitFailureEffective
        {
            get {
                if (CircuitFailureFaultReactionDeviceParameter is not null
                    && IsCircuitFailureDetected
                    && CircuitFailureFaultReactionDeviceParameter.NumericValue != 0M)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets whether the error is active or not.
        /// This error is active if one of the detection flags is set.
        /// </summary>
        public bool IsErrorActive
        {
            get
            {
                // The error is active on detection alone, regardless of whether a fault reaction
                // is configured.
                return (IsCableBreakDetected || IsPositionOutOfRangeDetected || IsCircuitFailureDetected);
            }
        }

        /// <summary>
        /// Gets whether the input termal approach is in use in the selected control mode.
        /// </summary>
        public bool IsUsedInSelectedControlMode
        {
            get {
                // On pumps this always holds, independent of the mode. On valves it holds only in
                // the two flow control modes.
                if (DeviceModel is IRadialPistonPumpDeviceModel)
                {
                    return true;
                }

                if (DeviceModel is IDigitalControlValveDeviceModel digitalControlValveDeviceModel)
                {
                    return digitalControlValveDeviceModel.SelectedControlMode == DigitalControlValveControlMode.FlowControl
                        || digitalControlValveDeviceModel.SelectedControlMode == DigitalControlValveControlMode.PFlowControl;
                }

                if (DeviceModel is IAxisControlValveDeviceModel axisControlValveDeviceModel )
                {
                    return axisControlValveDeviceModel.SelectedControlMode == AxisControlValveControlMode.FlowControl
                        || axisControlValveDeviceModel.SelectedControlMode == AxisControlValveControlMode.PFlowControl;
                }

                return false;
            }
        }

        #endregion
    }
}
