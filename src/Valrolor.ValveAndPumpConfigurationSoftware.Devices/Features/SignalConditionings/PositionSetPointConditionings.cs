/*
 * Builds the chain of position set-point signal conditioning stages for a hydraulic device. It
 * also reports whether that chain exists and is in effect for the device's kind, hardware
 * generation and control mode. The constructor subscribes to change events on the state machine,
 * the device model and the device configuration. It re-raises notifications for the computed flags
 * and signal names, and it adds or removes stages when their supported flags change. Each stage
 * property looks up its device parameters by name in the device shell's parameter list, usually
 * trying a spool-named parameter before a flow-named one, and caches what it creates. The
 * constructor adds the non-null stages in a fixed order: limit, offset and scale, ramp, gain,
 * characteristic, dead band, zero correction.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings
{
    /// <summary>
    /// Add, Remove and Items come from the base class. The signal name is taken from the concrete
    /// derived type, and derived classes may set LocalizedName.
    /// </summary>
    public abstract class PositionSetPointConditionings : SignalConditioningsBase, ISignalConditionings, IDeviceParameterMonitorItem
    {
        /// <summary>
        /// The device model must not be null, while the state machine may be. The stage getters all
        /// read DeviceModel, so the Add calls at the end of the constructor must stay after the
        /// assignment below.
        /// </summary>
        public PositionSetPointConditionings([NotNull] IHydraulicDeviceModel deviceModel, StateMachine.StateMachine stateMachine, System.Action changeAction)
        {
            // Assigned first because every stage getter and ValueDeviceParameter dereference
            // DeviceModel when the constructor calls them further down.
            DeviceModel = deviceModel;

            // With no state machine, state changes do not refresh the flags; only device model and
            // configuration changes do.
            if (stateMachine != null)
            {
                // The handler is an anonymous lambda that is kept nowhere, so this subscription
                // stays attached for the life of the state machine.
                stateMachine.PropertyChanged += (s, a) =>
                {
                    // Property names are compared as string literals, so renaming CurrentState on
                    // the state machine would silently stop this refresh.
                    if (a.PropertyName == "CurrentState")
                    {
                        // These four properties are computed on every read and have no backing
                        // field, so raising these notifications is the only way listeners learn
                        // they may have changed.
                        OnPropertyChanged(nameof(IsExisting));
                        OnPropertyChanged(nameof(IsEffective));
                        OnPropertyChanged(nameof(EffectiveInputSignalName));
                        OnPropertyChanged(nameof(EffectiveOutputSignalName));
                    }
                };
            }

            deviceModel.PropertyChanged += (s, a) =>
            {
                // Mode, generation, stage type and controller changes trigger the same four
                // notifications as a state change, since IsExisting, IsEffective and
                // InputSignalName read the device's mode, generation and controller.
                if (a.PropertyName == "SelectedControlMode" || a.PropertyName == "HardwareGeneration" || a.PropertyName == "StageType" || a.PropertyName == "Controller")
                {
                    OnPropertyChanged(nameof(IsExisting));
                    OnPropertyChanged(nameof(IsEffective));
                    OnPropertyChanged(nameof(EffectiveInputSignalName));
                    OnPropertyChanged(nameof(EffectiveOutputSignalName));
                }
            };

            // Each branch keeps Items in step with one supported flag. It notifies the property,
            // reads it again, and then adds or removes the cached stage object.
            DeviceModel.DeviceConfiguration.PropertyChanged += (s, a) =>
            {
                // Example: when the scaling flag turns false, the getter clears its active field
                // and returns null, so the cached instance is removed. When the flag turns true
                // again, the same instance comes back and is added again.
                if (a.PropertyName == "IsSpoolPositionSetpointConditioning_ScalingActiveSupported")
                {
                    OnPropertyChanged(nameof(OffsetAndScaleSignalConditioning));

                    // Removal goes through the instance field because the property now returns
                    // null. The Contains checks stop a duplicate add or a second remove when the
                    // flag is raised again without changing.
                    if ((OffsetAndScaleSignalConditioning == null) && Items.Contains(_offsetAndScaleSignalConditioningInstance))
                        Remove(_offsetAndScaleSignalConditioningInstance);

                    else if ((OffsetAndScaleSignalConditioning != null) && (Items.Contains(OffsetAndScaleSignalConditioning) == false))
                        Add(OffsetAndScaleSignalConditioning);

                }

                // Same pattern for the limit stage, which is keyed on the limit touch check flag.
                if (a.PropertyName == "IsSpoolPositionSetpointConditioning_LimitTouchCheckSupported")
                {
                    OnPropertyChanged(nameof(LimitSignalConditioning));

                    if ((LimitSignalConditioning == null) && Items.Contains(_limitSignalConditioningInstance))
                        Remove(_limitSignalConditioningInstance);

                    else if ((LimitSignalConditioning != null) && (Items.Contains(LimitSignalConditioning) == false))
                        Add(LimitSignalConditioning);
                }
                // The gain getter also returns null for VDMA profile devices and radial piston
                // pumps. For those devices, turning this flag on adds nothing.
                if (a.PropertyName == "IsSpoolPositionActuatorConditioning_DirectionalGainScalingSupported")
                {
                    OnPropertyChanged(nameof(GainSignalConditioning));

                    if ((GainSignalConditioning == null) && Items.Contains(_gainSignalConditioningInstance))
                        Remove(_gainSignalConditioningInstance);

                    else if ((GainSignalConditioning != null) && (Items.Contains(GainSignalConditioning) == false))
                        Add(GainSignalConditioning);
                }

                // As with gain, the characteristic stage stays null for VDMA profile devices and
                // radial piston pumps, whatever this flag says.
                if (a.PropertyName == "IsSpoolPositionActuatorConditioning_CompensateCharacteristicSupported")
                {
                    OnPropertyChanged(nameof(CharacteristicSignalConditioning));

                    if ((CharacteristicSignalConditioning == null) && Items.Contains(_characteristicSignalConditioningInstance))
                        Remove(_characteristicSignalConditioningInstance);

                    else if ((CharacteristicSignalConditioning != null) && (Items.Contains(CharacteristicSignalConditioning) == false))
                        Add(CharacteristicSignalConditioning);
                }
                // The zero correction getter returns null for VDMA profile devices, so turning the
                // flag on adds nothing for them.
                if (a.PropertyName == "IsSpoolPositionActuatorConditioning_ZeroCorrectionSupported")
                {
                    OnPropertyChanged(nameof(ZeroCorrectionSignalConditioning));

                    if ((ZeroCorrectionSignalConditioning == null) && Items.Contains(_zeroCorrectionSignalConditioningInstance))
                        Remove(_zeroCorrectionSignalConditioningInstance);

                    else if ((ZeroCorrectionSignalConditioning != null) && (Items.Contains(ZeroCorrectionSignalConditioning) == false))
                        Add(ZeroCorrectionSignalConditioning);
                }
            };


            // ValueDeviceParameter is read once here. Later changes of generation or profile do
            // not add or remove anything from the monitor list.
            if (ValueDeviceParameter != null)
            { _deviceParameterMonitorList.Add(ValueDeviceParameter); }

            // The order of these Add calls sets the initial stage order in Items. Ramp and dead
            // band have no supported flag, so the handlers above never add or remove them later.
            if (LimitSignalConditioning != null)
            { Add(LimitSignalConditioning); }

            if (OffsetAndScaleSignalConditioning != null)
            { Add(OffsetAndScaleSignalConditioning); }

            // Ramp is null when no ramp type parameter is found under either name.
            if (RampSignalConditioning != null)
            { Add(RampSignalConditioning); }

            if (GainSignalConditioning != null)
            { Add(GainSignalConditioning); }

            if (CharacteristicSignalConditioning != null)
            { Add(CharacteristicSignalConditioning); }

            // Dead band is null for VDMA profile devices and radial piston pumps. For any other
            // device it is created, even when none of its parameters is found.
            if (DeadBandSignalConditioning != null)
            { Add(DeadBandSignalConditioning); }

            if (ZeroCorrectionSignalConditioning != null)
            { Add(ZeroCorrectionSignalConditioning); }

        }

        /// <summary>
        /// Set once in the constructor and never replaced.
        /// </summary>
        public IHydraulicDeviceModel DeviceModel { get; }

        /// <summary>
        /// True only for radial piston pumps, digital control valves and axis control valves of the
        /// Nvce, X15, Div or Dcv4 generations. For the two valve kinds it is also false in
        /// FlowControl and PFlowControl modes. Any other device kind or generation falls through to
        /// false.
        /// </summary>
        public bool IsExisting
        {
            get
            {
                // Type pattern cases are tried top to bottom, so a model matching more than one
                // interface takes the first matching case.
                switch (DeviceModel)
                {
                    case IRadialPistonPumpDeviceModel rpp:
                        switch (rpp.HardwareGeneration)
                        {
                            case HydraulicDeviceHardwareGeneration.Nvce:
                            case HydraulicDeviceHardwareGeneration.X15:
                            case HydraulicDeviceHardwareGeneration.Div:
                            case HydraulicDeviceHardwareGeneration.Dcv4:
                                return true;
                        }
                        break;

                    case IDigitalControlValveDeviceModel dcv:
                        switch (dcv.HardwareGeneration)
                        {
                            case HydraulicDeviceHardwareGeneration.Nvce:
                            case HydraulicDeviceHardwareGeneration.X15:
                            case HydraulicDeviceHardwareGeneration.Div:
                            case HydraulicDeviceHardwareGeneration.Dcv4:
                                // Example: a digital control valve of the X15 generation in
                                // FlowControl mode gives false, while the same valve in
                                // SpoolPositionClosedLoop gives true.
                                return (dcv.SelectedControlMode != DigitalControlValveControlMode.FlowControl) && (dcv.SelectedControlMode != DigitalControlValveControlMode.PFlowControl);
                        }
                        break;

                    case IAxisControlValveDeviceModel acv:
                        switch (acv.HardwareGeneration)
                        {
                            case HydraulicDeviceHardwareGeneration.Nvce:
                            case HydraulicDeviceHardwareGeneration.X15:
                            case HydraulicDeviceHardwareGeneration.Div:
                            case HydraulicDeviceHardwareGeneration.Dcv4:
                                return (acv.SelectedControlMode != AxisControlValveControlMode.FlowControl) && (acv.SelectedControlMode != AxisControlValveControlMode.PFlowControl);
                        }
                        break;
                }
                return false;
            }
        }

        /// <summary>
        /// Requires IsExisting, then checks the selected control mode against a list per device
        /// kind. The Div generation also accepts PressureControlOpenLoop, which the other three
        /// generations do not. Example: a radial piston pump in PressureControlOpenLoop is
        /// effective on Div but not on Nvce.
        /// </summary>
        public bool IsEffective
        {
            get
            {
                // This guard also keeps flow-mode valves from ever being effective, since
                // IsExisting is false for them.
                if (!IsExisting) return false;

                switch (DeviceModel)
                {
                    case IRadialPistonPumpDeviceModel rpp:
                        switch (rpp.HardwareGeneration)
                        {
                            case HydraulicDeviceHardwareGeneration.Div:
                                // Pumps also count SlaveMode as effective, on every generation
                                // that reaches this switch.
                                return new[] { RadialPistonPumpControlMode.StrokeRingPositionOpenLoop, RadialPistonPumpControlMode.StrokeRingPositionClosedLoop, RadialPistonPumpControlMode.PressureControlOpenLoop, RadialPistonPumpControlMode.PqClosedLoop, RadialPistonPumpControlMode.SlaveMode }.Contains(rpp.SelectedControlMode);
                            case HydraulicDeviceHardwareGeneration.Nvce:
                            case HydraulicDeviceHardwareGeneration.X15:
                            case HydraulicDeviceHardwareGeneration.Dcv4:
                                return new[] { RadialPistonPumpControlMode.StrokeRingPositionOpenLoop, RadialPistonPumpControlMode.StrokeRingPositionClosedLoop, RadialPistonPumpControlMode.PqClosedLoop, RadialPistonPumpControlMode.SlaveMode }.Contains(rpp.SelectedControlMode);
                        }
                        break;

                    case IDigitalControlValveDeviceModel dcv:
                        switch (dcv.HardwareGeneration)
                        {
                            case HydraulicDeviceHardwareGeneration.Div:
                                return new[] { DigitalControlValveControlMode.SpoolPositionOpenLoop, DigitalControlValveControlMode.SpoolPositionClosedLoop, DigitalControlValveControlMode.PressureControlOpenLoop, DigitalControlValveControlMode.PqClosedLoop }.Contains(dcv.SelectedControlMode);
                            case HydraulicDeviceHardwareGeneration.Nvce:
                            case HydraulicDeviceHardwareGeneration.X15:
                            case HydraulicDeviceHardwareGeneration.Dcv4:
                                return new[] { DigitalControlValveControlMode.SpoolPositionOpenLoop, DigitalControlValveControlMode.SpoolPositionClosedLoop, DigitalControlValveControlMode.PqClosedLoop }.Contains(dcv.SelectedControlMode);
                        }
                        break;

                    case IAxisControlValveDeviceModel acv:
                        switch (acv.HardwareGeneration)
                        {
                            case HydraulicDeviceHardwareGeneration.Div:
                                // Axis control valves are also effective in AxisPosition and
                                // AxisVelocity modes, which feed this stage from an axis
                                // controller (see InputSignalName).
                                return new[] { AxisControlValveControlMode.SpoolPositionOpenLoop, AxisControlValveControlMode.SpoolPositionClosedLoop, AxisControlValveControlMode.PressureControlOpenLoop, AxisControlValveControlMode.PqClosedLoop, AxisControlValveControlMode.AxisPosition, AxisControlValveControlMode.AxisVelocity }.Contains(acv.SelectedControlMode);
                            case HydraulicDeviceHardwareGeneration.Nvce:
                            case HydraulicDeviceHardwareGeneration.X15:
                            case HydraulicDeviceHardwareGeneration.Dcv4:
                                return new[] { AxisControlValveControlMode.SpoolPositionOpenLoop, AxisControlValveControlMode.SpoolPositionClosedLoop, AxisControlValveControlMode.PqClosedLoop, AxisControlValveControlMode.AxisPosition, AxisControlValveControlMode.AxisVelocity }.Contains(acv.SelectedControlMode);
                        }
                        break;
                }
                return false;
            }
        }

        /// <summary>
        /// Names the upstream signal as a name followed by "|2". A slave pump takes its master's
        /// top output if the master is effective, and otherwise the master's input name. A valve
        /// whose axis position or axis velocity controller is effective takes that controller's
        /// signal name. Div devices in PressureControlOpenLoop get "PressureSetPoint|2", and all
        /// other cases of these device kinds get "PositionSetPoint|2".
        /// </summary>
        public string InputSignalName
        {
            get
            {
                switch (DeviceModel)
                {
                    case IRadialPistonPumpDeviceModel rpp:
                        if (rpp.SelectedControlMode == RadialPistonPumpControlMode.SlaveMode)
                        {
                            // With no controller the condition is false through ?? false, and the
                            // else branch then yields null via the null-conditional access.
                            if (rpp.RadialPistonPumpController?.MasterPump.IsEffective ?? false)
                                return $"{rpp.RadialPistonPumpController?.MasterPump.TopOutputSignalName}|2";
                            else
                                return rpp.RadialPistonPumpController?.MasterPump.InputSignalName;
                        }
                        else if ((rpp.HardwareGeneration == HydraulicDeviceHardwareGeneration.Div) && (rpp.SelectedControlMode == RadialPistonPumpControlMode.PressureControlOpenLoop))
                            return "PressureSetPoint|2";  // hack so that PFlow Manu has a valid value for Pressure SetPoint
                        else
                            return "PositionSetPoint|2";

                    case IValveDeviceModel valveDeviceModel:
                        // Axis position is checked before axis velocity, so when both report
                        // effective the position controller's signal is used.
                        if (valveDeviceModel.ValveController?.AxisPositionController.IsEffective ?? false)
                            return $"{valveDeviceModel.ValveController.AxisPositionController.SignalName}|2";
                        else if (valveDeviceModel.ValveController?.AxisVelocityController.IsEffective ?? false)
                            return $"{valveDeviceModel.ValveController?.AxisVelocityController.SignalName}|2";
                        else if (valveDeviceModel.HardwareGeneration == HydraulicDeviceHardwareGeneration.Div)
                        {
                            // Each as cast yields null for the other valve kind, so its comparison
                            // is false and the next check runs.
                            if (((valveDeviceModel as IDigitalControlValveDeviceModel)?.SelectedControlMode == DigitalControlValveControlMode.PressureControlOpenLoop))
                                return "PressureSetPoint|2";  // hack so that PFlow Manu has a valid value for Pressure SetPoint
                            else if (((valveDeviceModel as IAxisControlValveDeviceModel)?.SelectedControlMode == AxisControlValveControlMode.PressureControlOpenLoop))
                                return "PressureSetPoint|2";  // hack so that PFlow Manu has a valid value for Pressure SetPoint
                            else
                                return "PositionSetPoint|2";
                        }
                        else
                            return "PositionSetPoint|2";
                }
                // Reached only for device models that are neither radial piston pumps nor valve
                // models.
                return "";
            }
        }

        /// <summary>
        /// Both effective names become an empty string rather than null when the stage is not
        /// effective.
        /// </summary>
        public string EffectiveInputSignalName => IsEffective ? InputSignalName : "";
        /// <summary>
        /// The output name is built as SignalName, then "|1".
        /// </summary>
        public string EffectiveOutputSignalName => IsEffective ? $"{SignalName}|1" : "";

        /// <summary>
        /// The runtime type name is used, so renaming a derived class changes the signal names it
        /// publishes.
        /// </summary>
        public string SignalName => GetType().Name;
        public LocalizedString LocalizedName { get; protected set; }


        #region IDeviceParameterMonitorItem
        /// <summary>
        /// Returns null for devices with a VDMA profile unless they are of the Nvce generation.
        /// Otherwise it picks a parameter by generation and stage type: pltspldem for single-stage
        /// X15, stgspldem for dual-stage X15, and otherwise spldem, falling back to qdem.
        /// </summary>
        [CanBeNull]
        public DeviceParameter ValueDeviceParameter
        {
            get
            {
                if (DeviceModel.VdmaProfileVersion != VdmaProfileVersion.None
                    && DeviceModel?.HardwareGeneration != HydraulicDeviceHardwareGeneration.Nvce)
                    return null;

                if (_valueDeviceParameter == null)
                {
                    // Example: a dual-stage X15 device with no VDMA profile gets stgspldem. Once
                    // found, the result is cached, so a later stage type change does not select a
                    // different parameter.
                    if (DeviceModel.HardwareGeneration == HydraulicDeviceHardwareGeneration.X15 && DeviceModel.StageType == StageType.SingleStage)
                        _valueDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("pltspldem");
                    else if (DeviceModel.HardwareGeneration == HydraulicDeviceHardwareGeneration.X15 && DeviceModel.StageType == StageType.DualStage)
                        _valueDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("stgspldem");
                    else
                        _valueDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("spldem") ?? DeviceModel.DeviceShell.DeviceParameterList.Find("qdem");
                }
                return _valueDeviceParameter;
            }
        }
        /// <summary>
        /// Stays null when no lookup succeeded, so the lookup runs again on every read until a
        /// parameter is found.
        /// </summary>
        private DeviceParameter _valueDeviceParameter;

        /// <summary>
        /// Filled only in the constructor, with at most one entry.
        /// </summary>
        private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();

        bool IDeviceParameterMonitorItem.IgnorePausedFlag => false;

        /// <summary>
        /// Exposes the list itself rather than a copy.
        /// </summary>
        IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList => _deviceParameterMonitorList;
        #endregion

        #region LimitSignalConditioning
        /// <summary>
        /// The first field holds the active stage and is null while unsupported. The instance field
        /// keeps the created object across flag changes, so the configuration handler can remove it
        /// and a later re-enable reuses it.
        /// </summary>
        private LimitSignalConditioning _limitSignalConditioning;
        private LimitSignalConditioning _limitSignalConditioningInstance;
        public LimitSignalConditioning LimitSignalConditioning
        {
            get
            {
                // Reading this getter has a side effect: it clears the active field whenever the
                // flag is false.
                if (!DeviceModel.DeviceConfiguration.IsSpoolPositionSetpointConditioning_LimitTouchCheckSupported) _limitSignalConditioning = null;
                else if (_limitSignalConditioning == null)
                {
                    if (_limitSignalConditioningInstance == null)
                    {
                        // Either bound may be null if neither name is found. The stage is still
                        // created with whatever was found.
                        var max = DeviceModel.DeviceShell.DeviceParameterList.Find("spllimupp") as NumericDeviceParameter ?? DeviceModel.DeviceShell.DeviceParameterList.Find("qlimupp") as NumericDeviceParameter;
                        var min = DeviceModel.DeviceShell.DeviceParameterList.Find("spllimlow") as NumericDeviceParameter ?? DeviceModel.DeviceShell.DeviceParameterList.Find("qlimlow") as NumericDeviceParameter;
                        // The lookups run once; later reads reuse this instance even if the
                        // parameter list changes.
                        _limitSignalConditioningInstance = new LimitSignalConditioning("PositionLimit", max, min);
                    }
                    _limitSignalConditioning = _limitSignalConditioningInstance;
                }
                return _limitSignalConditioning;
            }
        }

        #endregion

        #region OffsetAndScaleSignalConditioning
        private OffsetAndScaleSignalConditioning _offsetAndScaleSignalConditioning;
        private OffsetAndScaleSignalConditioning _offsetAndScaleSignalConditioningInstance;
        /// <summary>
        /// Same active-field and instance-field pattern as the limit stage, with offset and factor
        /// parameters that fall back from spool names to flow names.
        /// </summary>
        public OffsetAndScaleSignalConditioning OffsetAndScaleSignalConditioning
        {
            get
            {
                if (!DeviceModel.DeviceConfiguration.IsSpoolPositionSetpointConditioning_ScalingActiveSupported) _offsetAndScaleSignalConditioning = null;
                else if (_offsetAndScaleSignalConditioning == null)
                {
                    if (_offsetAndScaleSignalConditioningInstance == null)
                    {
                        var offset = DeviceModel.DeviceShell.DeviceParameterList.Find("spldemofs") as NumericDeviceParameter ?? DeviceModel.DeviceShell.DeviceParameterList.Find("qdemofs") as NumericDeviceParameter;
                        var factor = DeviceModel.DeviceShell.DeviceParameterList.Find("spldemfct") as NumericDeviceParameter ?? DeviceModel.DeviceShell.DeviceParameterList.Find("qdemfct") as NumericDeviceParameter;
                        _offsetAndScaleSignalConditioningInstance = new OffsetAndScaleSignalConditioning("PositionOffsetAndScale", offset, factor);
                    }
                    _offsetAndScaleSignalConditioning = _offsetAndScaleSignalConditioningInstance;
                }
                return _offsetAndScaleSignalConditioning;
            }
        }


        #endregion

        #region RampSignalConditioning
        private RampSignalConditioning _rampSignalConditioning;
        /// <summary>
        /// Has no supported flag. It stays null, and the lookup is retried on every read, until a
        /// ramp type parameter is found.
        /// </summary>
        public RampSignalConditioning RampSignalConditioning
        {
            get
            {
                if (_rampSignalConditioning == null)
                {
                    var rampType = DeviceModel.DeviceShell.DeviceParameterList.Find("splrmptyp") as NumericDeviceParameter ?? DeviceModel.DeviceShell.DeviceParameterList.Find("qrmptyp") as NumericDeviceParameter;
                    if (rampType != null)
                    {
                        // Only the ramp type has a flow-named fallback. The twelve acceleration
                        // and deceleration parameters are spool names only, so any of them can be
                        // null.
                        var acceleration = DeviceModel.DeviceShell.DeviceParameterList.Find("splrmpacl") as NumericDeviceParameter;
                        var accelerationPrf = DeviceModel.DeviceShell.DeviceParameterList.Find("splrmpaclprf") as NumericDeviceParameter;
                        var deceleration = DeviceModel.DeviceShell.DeviceParameterList.Find("splrmpdcl") as NumericDeviceParameter;
                        var decelerationPrf = DeviceModel.DeviceShell.DeviceParameterList.Find("splrmpdclprf") as NumericDeviceParameter;
                        var accelerationPositive = DeviceModel.DeviceShell.DeviceParameterList.Find("splrmpaclpos") as NumericDeviceParameter;
                        var accelerationPositivePrf = DeviceModel.DeviceShell.DeviceParameterList.Find("splrmpaclposprf") as NumericDeviceParameter;
                        var decelerationPositive = DeviceModel.DeviceShell.DeviceParameterList.Find("splrmpdclpos") as NumericDeviceParameter;
                        var decelerationPositivePrf = DeviceModel.DeviceShell.DeviceParameterList.Find("splrmpdclposprf") as NumericDeviceParameter;
                        var accelerationNegative = DeviceModel.DeviceShell.DeviceParameterList.Find("splrmpaclneg") as NumericDeviceParameter;
                        var accelerationNegativePrf = DeviceModel.DeviceShell.DeviceParameterList.Find("splrmpaclnegprf") as NumericDeviceParameter;
                        var decelerationNegative = DeviceModel.DeviceShell.DeviceParameterList.Find("splrmpdclneg") as NumericDeviceParameter;
                        var decelerationNegativePrf = DeviceModel.DeviceShell.DeviceParameterList.Find("splrmpdclnegprf") as NumericDeviceParameter;
                        _rampSignalConditioning = new RampSignalConditioning("PositionRamp", rampType, acceleration, accelerationPrf, deceleration, decelerationPrf, accelerationPositive, accelerationPositivePrf,
                            decelerationPositive, decelerationPositivePrf, accelerationNegative, accelerationNegativePrf, decelerationNegative, decelerationNegativePrf);
                    }
                }
                return _rampSignalConditioning;
            }
        }


        #endregion

        #region GainSignalConditioning
        private GainSignalConditioning _gainSignalConditioning;
        private GainSignalConditioning _gainSignalConditioningInstance;
        /// <summary>
        /// Null when the directional gain flag is off, for any VDMA profile device, and for radial
        /// piston pumps. In all other cases it reuses or creates the single cached instance.
        /// </summary>
        public GainSignalConditioning GainSignalConditioning
        {
            get
            {
                // As with the limit stage, the getter clears its active field here, which the
                // configuration handler relies on for removal.
                if (!DeviceModel.DeviceConfiguration.IsSpoolPositionActuatorConditioning_DirectionalGainScalingSupported) _gainSignalConditioning = null;
                else if ((DeviceModel.VdmaProfileVersion != VdmaProfileVersion.None)
                         || (DeviceModel as IRadialPistonPumpDeviceModel) != null) _gainSignalConditioning = null;
                else if (_gainSignalConditioning == null)
                {
                    if (_gainSignalConditioningInstance == null)
                    {
                        var typePara  = DeviceModel.DeviceShell.DeviceParameterList.Find("spldirtyp") as NumericDeviceParameter ?? DeviceModel.DeviceShell.DeviceParameterList.Find("qdirtyp") as NumericDeviceParameter;
                        var factorPara = DeviceModel.DeviceShell.DeviceParameterList.Find("spldirfct") as NumericDeviceParameter ?? DeviceModel.DeviceShell.DeviceParameterList.Find("qdirfct") as NumericDeviceParameter;
                        _gainSignalConditioningInstance  = new GainSignalConditioning("PositionGain", typePara, factorPara);
                    }
                    _gainSignalConditioning = _gainSignalConditioningInstance;
                }
                return _gainSignalConditioning;
            }
        }


        #endregion

        #region CharacteristicSignalConditioning
        private CharacteristicSignalConditioning _characteristicSignalConditioning;
        private CharacteristicSignalConditioning _characteristicSignalConditioningInstance;
        /// <summary>
        /// Same rules as gain, keyed on the compensate characteristic flag. The data block
        /// parameter has only a spool name and must be an IntegerDataBlockDeviceParameter;
        /// otherwise it is null.
        /// </summary>
        public CharacteristicSignalConditioning CharacteristicSignalConditioning
        {
            get
            {
                if (!DeviceModel.DeviceConfiguration.IsSpoolPositionActuatorConditioning_CompensateCharacteristicSupported) _characteristicSignalConditioning = null;
                else if ((DeviceModel.VdmaProfileVersion != VdmaProfileVersion.None)
                         || (DeviceModel as IRadialPistonPumpDeviceModel) != null) _characteristicSignalConditioning = null;
                else if (_characteristicSignalConditioning == null)
                {
                    if (_characteristicSignalConditioningInstance == null)
                    {
                        var type    = DeviceModel.DeviceShell.DeviceParameterList.Find("splchrtyp") as NumericDeviceParameter ?? DeviceModel.DeviceShell.DeviceParameterList.Find("qchrtyp") as NumericDeviceParameter;
                        var dataBlock = DeviceModel.DeviceShell.DeviceParameterList.Find("splchrtbl") as IntegerDataBlockDeviceParameter;
                        _characteristicSignalConditioningInstance  = new CharacteristicSignalConditioning("PositionCharacteristic", type, dataBlock);
                    }
                    _characteristicSignalConditioning = _characteristicSignalConditioningInstance;
                }
                return _characteristicSignalConditioning;
            }
        }


        #endregion

        #region DeadBandSignalConditioning
        private DeadBandSignalConditioning _deadBandSignalConditioning;
        /// <summary>
        /// Has no supported flag. It is null for VDMA profile devices and radial piston pumps.
        /// Otherwise it is created once on first read and never recreated.
        /// </summary>
        public DeadBandSignalConditioning DeadBandSignalConditioning
        {
            get
            {
                if (DeviceModel.VdmaProfileVersion != VdmaProfileVersion.None
                    || (DeviceModel as IRadialPistonPumpDeviceModel) != null)
                    return null;

                if (_deadBandSignalConditioning == null)
                {
                    var type = DeviceModel.DeviceShell.DeviceParameterList.Find("spldbdtyp") as NumericDeviceParameter ?? DeviceModel.DeviceShell.DeviceParameterList.Find("qdbdtyp") as NumericDeviceParameter;
                    var pa = DeviceModel.DeviceShell.DeviceParameterList.Find("spldbdsida") as NumericDeviceParameter;
                    var pb = DeviceModel.DeviceShell.DeviceParameterList.Find("spldbdsidb") as NumericDeviceParameter;
                    var tbs = DeviceModel.DeviceShell.DeviceParameterList.Find("spldbdtrs") as NumericDeviceParameter;

                    _deadBandSignalConditioning = new DeadBandSignalConditioning("PositionDeadBand", type, pa, pb, tbs);
                }
                return _deadBandSignalConditioning;
            }
        }


        #endregion


        #region ZeroCorrectionSignalConditioning
        private ZeroCorrectionSignalConditioning _zeroCorrectionSignalConditioning;
        private ZeroCorrectionSignalConditioning _zeroCorrectionSignalConditioningInstance;
        /// <summary>
        /// A false flag clears the active field. A VDMA profile returns null but leaves any earlier
        /// active field set, so if the profile later changes to None, the old instance is returned
        /// again.
        /// </summary>
        public ZeroCorrectionSignalConditioning ZeroCorrectionSignalConditioning
        {
            get
            {
                if (!DeviceModel.DeviceConfiguration.IsSpoolPositionActuatorConditioning_ZeroCorrectionSupported)
                {
                    _zeroCorrectionSignalConditioning = null;
                    return null;
                } 

                if (DeviceModel.VdmaProfileVersion != VdmaProfileVersion.None)
                    return null;

                if (_zeroCorrectionSignalConditioning == null)
                {
                    // This lookup runs whenever the active field is null, but its result is used
                    // only when the instance is first created.
                    var splzrocor = DeviceModel.DeviceShell.DeviceParameterList.Find("splzrocor") as NumericDeviceParameter ?? DeviceModel.DeviceShell.DeviceParameterList.Find("qzrocor") as NumericDeviceParameter;
                    if (_zeroCorrectionSignalConditioningInstance == null)
                    {
                        _zeroCorrectionSignalConditioningInstance = new ZeroCorrectionSignalConditioning("PositionZeroCorrection", splzrocor);
                    }
                    _zeroCorrectionSignalConditioning = _zeroCorrectionSignalConditioningInstance;
                }
                return _zeroCorrectionSignalConditioning;
            }
        }


        #endregion
    }
}
