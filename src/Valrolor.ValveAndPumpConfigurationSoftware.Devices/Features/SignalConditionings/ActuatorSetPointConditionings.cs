/*
 * Groups the set-point conditioning steps for the actuator of a hydraulic pump or valve model and
 * keeps that group matched to the model's current settings. The constructor subscribes to the
 * state machine, the device model and its device configuration. It then builds each applicable
 * conditioning through its property getter and inserts it into the inherited Items list, which the
 * base class keeps sorted by conditioning type. The getters cache their objects in fields. For
 * gain, characteristic and zero correction, a separate instance field also keeps the object, so a
 * conditioning the configuration switches off and on again returns as the same object. IsExisting
 * and IsEffective decide from hardware generation, stage type and control mode whether the chain
 * applies, and the effective signal names are empty when it does not.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings
{
    /// <summary>This class defines the actuator set-point conditioning handling</summary>
    public class ActuatorSetPointConditionings : SignalConditioningsBase, ISignalConditionings, IDeviceParameterMonitorItem
    {
        #region fields

        /// <summary>
        /// Backs IDeviceParameterMonitorItem.DeviceParameterMonitorList and holds at most the
        /// current ValueDeviceParameter. The constructor adds it, and the device model handler
        /// swaps it.
        /// </summary>
        private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();
        /// <summary>
        /// Cache behind ValueDeviceParameter. The device model handler resets it to null so the
        /// next read looks the parameter up again for the new settings.
        /// </summary>
        private DeviceParameter _valueDeviceParameter = null;

        /// <summary>
        /// Gain conditioning currently offered, or null. The getter sets it to null whenever the
        /// configuration or the model rules gain out.
        /// </summary>
        private GainSignalConditioning _gainSignalConditioning = null;
        /// <summary>
        /// Keeps the gain object after it is first built, even while GainSignalConditioning returns
        /// null. Removal from Items can still find it, and a later re-enable reuses the same object
        /// with its parameter subscriptions.
        /// </summary>
        private GainSignalConditioning _gainSignalConditioningInstance = null;

        private CharacteristicSignalConditioning _characteristicSignalConditioning = null;
        /// <summary>
        /// Same published/kept pairing as the gain fields, for the characteristic conditioning.
        /// </summary>
        private CharacteristicSignalConditioning _characteristicSignalConditioningInstance = null;

        /// <summary>
        /// Created once and never reset. The dead band getter returns null without clearing it.
        /// </summary>
        private DeadBandSignalConditioning _deadBandSignalConditioning = null;

        private ZeroCorrectionSignalConditioning _zeroCorrectionSignalConditioning = null;
        /// <summary>
        /// Same published/kept pairing as the gain fields, for the zero correction conditioning.
        /// </summary>
        private ZeroCorrectionSignalConditioning _zeroCorrectionSignalConditioningInstance = null;

        private HybridCorrectionSignalConditioning _hybridCorrectionSignalConditioning = null;

        private LeakageCompensationSignalConditioning _leakageCompensationSignalConditioning = null;

        #endregion fields

        #region construction

        /// <summary>Default constructor</summary>
        /// <param name="deviceModel"></param>
        /// <param name="stateMachine"></param>
        /// <param name="changeAction"></param>
        public ActuatorSetPointConditionings(IHydraulicDeviceModel deviceModel, StateMachine.StateMachine stateMachine, Action changeAction)
        {
            // Must be assigned first, because every getter read later in the constructor
            // dereferences DeviceModel.
            DeviceModel = deviceModel;

            // event: state machine state has changed -> update existing flag
            if (stateMachine != null)
            {
                // Only CurrentState is handled. The derived properties are computed on each read,
                // so raising notifications is enough for bindings to pick up new values.
                stateMachine.PropertyChanged += (s, a) =>
                    {
                        if (a.PropertyName == "CurrentState")
                        {
                            OnPropertyChanged(nameof(IsExisting));
                            OnPropertyChanged(nameof(IsEffective));
                            OnPropertyChanged(nameof(EffectiveInputSignalName));
                            OnPropertyChanged(nameof(EffectiveOutputSignalName));
                        }
                    };
            }

            // event: device model property has changed -> update existing flag
            deviceModel.PropertyChanged += (s, a) =>
                {
                    // These five model properties feed the existence and effectiveness checks, the
                    // signal names or the value parameter lookup, so a change to any of them
                    // refreshes all of them.
                    if ((a.PropertyName == "SelectedControlMode") || (a.PropertyName == "HardwareGeneration") ||
                        (a.PropertyName == "StageType") || (a.PropertyName == "VdmaProfileVersion") ||
                        (a.PropertyName == "Controller"))
                    {
                        OnPropertyChanged(nameof(IsExisting));
                        OnPropertyChanged(nameof(IsEffective));
                        OnPropertyChanged(nameof(EffectiveInputSignalName));
                        OnPropertyChanged(nameof(EffectiveOutputSignalName));

                        // remove old device parameter
                        if (_valueDeviceParameter != null)
                        {
                            // The old parameter must leave the monitored list before the cache is
                            // cleared; after clearing, the reference to remove would be lost.
                            _deviceParameterMonitorList.Remove(_valueDeviceParameter);
                        }

                        // subscribe on the new device parameter
                        _valueDeviceParameter = null;
                        // This read re-resolves and caches the parameter, and the read on the next
                        // line returns that cached object. The object monitored is therefore the
                        // one a later change will remove. With no profile the getter returns null
                        // and nothing is added.
                        if (ValueDeviceParameter != null)
                        {
                            _deviceParameterMonitorList.Add(ValueDeviceParameter);
                        }
                        // Raised for every handled model change, even when the lookup returned the
                        // same parameter or null.
                        OnPropertyChanged<ActuatorSetPointConditionings>(x => x.ValueDeviceParameter);
                    }
                };

            // event: update item based on device configuration
            DeviceModel.DeviceConfiguration.PropertyChanged += ((s, a) =>
                {
                    // check gain signal conditioning is supported
                    if (a.PropertyName == "IsSpoolPositionActuatorConditioning_DirectionalGainScalingSupported")
                    {
                        OnPropertyChanged(nameof(GainSignalConditioning));

                        // When gain is unsupported the getter has just nulled the published field,
                        // so the kept instance field is what must be removed. When gain is
                        // supported the getter returns that same instance, and the Contains check
                        // prevents a second insertion.
                        if (GainSignalConditioning == null && Items.Contains(_gainSignalConditioningInstance))
                        {
                            Remove(_gainSignalConditioningInstance);
                        }
                        else if (GainSignalConditioning != null && (Items.Contains(GainSignalConditioning) == false))
                        {
                            // Add inserts at the type-ordered position rather than at the end, so
                            // the re-added gain returns to its usual place among the other
                            // conditionings.
                            Add(GainSignalConditioning);
                        }
                    }

                    // check characteristic signal conditioning is supported
                    if (a.PropertyName == "IsSpoolPositionActuatorConditioning_CompensateCharacteristicSupported")
                    {
                        OnPropertyChanged(nameof(CharacteristicSignalConditioning));

                        // Same remove/add synchronisation as for gain, using the characteristic
                        // instance field.
                        if (CharacteristicSignalConditioning == null && Items.Contains(_characteristicSignalConditioningInstance))
                        {
                            Remove(_characteristicSignalConditioningInstance);
                        }
                        else if (CharacteristicSignalConditioning != null && (Items.Contains(CharacteristicSignalConditioning) == false))
                        {
                            Add(CharacteristicSignalConditioning);
                        }
                    }

                    // check zero correction signal conditioning is supported
                    if (a.PropertyName == "IsSpoolPositionActuatorConditioning_ZeroCorrectionSupported")
                    {
                        OnPropertyChanged(nameof(ZeroCorrectionSignalConditioning));

                        // Same remove/add synchronisation as for gain, using the zero correction
                        // instance field.
                        if (ZeroCorrectionSignalConditioning == null && Items.Contains(_zeroCorrectionSignalConditioningInstance))
                        {
                            Remove(_zeroCorrectionSignalConditioningInstance);
                        }
                        else if (ZeroCorrectionSignalConditioning != null && (Items.Contains(ZeroCorrectionSignalConditioning) == false))
                        {
                            Add(ZeroCorrectionSignalConditioning);
                        }
                    }
                });

            // set localized labels
            LocalizedName = new LocalizedString(() => Resources.ActuatorSetPointConditioningsName);

            // subscribe to device parameter changes
            if (ValueDeviceParameter != null)
            {
                // Seeds the monitored list for the initial settings. This read also fills the
                // cache, so the device model handler can later remove exactly this object.
                _deviceParameterMonitorList.Add(ValueDeviceParameter);
            }

            // add instances
            if (GainSignalConditioning != null)
            {
                // Add keeps Items sorted by SignalConditioningType, so the order of these calls
                // does not decide list order. For example, if Items holds types ranked 1 and 3,
                // adding type 2 scans from the end, finds 2 > 1 at index 0 and inserts at index 1.
                Add(GainSignalConditioning);
            }
            if (CharacteristicSignalConditioning != null)
            {
                Add(CharacteristicSignalConditioning);
            }
            if (DeadBandSignalConditioning != null)
            {
                Add(DeadBandSignalConditioning);
            }
            if (ZeroCorrectionSignalConditioning != null)
            {
                Add(ZeroCorrectionSignalConditioning);
            }
            // Hybrid and leakage getters return null for any IValveDeviceModel, and gain,
            // characteristic and dead band return null for radial piston pumps. Each model type
            // therefore gets only part of this set.
            if (HybridCorrectionSignalConditioning != null)
            {
                Add(HybridCorrectionSignalConditioning);
            }
            if (LeakageCompensationSignalConditioning != null)
            {
                Add(LeakageCompensationSignalConditioning);
            }
        }

        #endregion construction

        #region properties

        /// <summary>Gets the DeviceModel this item refers to</summary>
        public IHydraulicDeviceModel DeviceModel { get; }

        /// <summary>
        /// Gets whether a set-point conditioning for the actuator has meaning in the current settings in general but may not be effective yet.
        /// This is the case for radial piston pumps and for dual stage valves of the supported hardware generations.
        /// </summary>
        public bool IsExisting
        {
            get
            {
                // The model type checks run in this order, and the first match decides. A
                // generation not listed in a switch drops out of it to the final false.
                if (DeviceModel is IRadialPistonPumpDeviceModel radialPistonPump)
                {
                    switch (radialPistonPump.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                            return false;
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            return true;
                    }
                }
                else if (DeviceModel is IDigitalControlValveDeviceModel digitalControlValve)
                {
                    // For both valve model types only dual-stage devices have this chain, so a
                    // single-stage valve of a supported generation gives false.
                    switch (digitalControlValve.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                            return false;
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            return (digitalControlValve.StageType == StageType.DualStage);
                    }
                }
                else if (DeviceModel is IAxisControlValveDeviceModel axisControlValve)
                {
                    switch (axisControlValve.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                            return false;
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            return (axisControlValve.StageType == StageType.DualStage);
                    }
                }

                // Reached for any other model type and for any generation the switches do not
                // list.
                return false;
            }
        }

        /// <summary>
        /// Gets whether a set-point conditioning for the actuator is effective in the current settings
        /// This is the case if it exists and the selected control mode is one of the listed control modes of the pump or valve.
        /// </summary>
        public bool IsEffective
        {
            get
            {
                // Checked first, so the control-mode lists below apply only to combinations
                // IsExisting accepts. For example, a single-stage digital control valve in
                // SpoolPositionClosedLoop returns false here.
                if (IsExisting == false)
                {
                    return false;
                }

                if (DeviceModel is IRadialPistonPumpDeviceModel radialPistonPump)
                {
                    switch (radialPistonPump.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                            return false;
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            // Tests the selected mode against an array built on each read. An Nvce
                            // pump in PqClosedLoop gives true; any mode other than the three
                            // listed gives false.
                            return new[] { RadialPistonPumpControlMode.StrokeRingPositionClosedLoop, RadialPistonPumpControlMode.PqClosedLoop, RadialPistonPumpControlMode.SlaveMode }.Contains(radialPistonPump.SelectedControlMode);
                    }
                }
                else if (DeviceModel is IDigitalControlValveDeviceModel digitalControlValve)
                {
                    switch (digitalControlValve.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                            return false;
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            // Seven valve modes qualify. A digital control valve in any other mode
                            // gives false even though IsExisting is true.
                            return new[] { DigitalControlValveControlMode.SpoolPositionOpenLoop, DigitalControlValveControlMode.SpoolPositionClosedLoop, DigitalControlValveControlMode.PressureControlOpenLoop, DigitalControlValveControlMode.PressureControlClosedLoop, DigitalControlValveControlMode.PqClosedLoop, DigitalControlValveControlMode.FlowControl, DigitalControlValveControlMode.PFlowControl }.Contains(digitalControlValve.SelectedControlMode);
                    }
                }
                else if (DeviceModel is IAxisControlValveDeviceModel axisControlValve)
                {
                    switch (axisControlValve.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                            return false;
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            // The axis valve accepts the same modes as the digital valve, plus
                            // AxisPosition, AxisVelocity and ForceControl.
                            return new[] { AxisControlValveControlMode.SpoolPositionOpenLoop, AxisControlValveControlMode.SpoolPositionClosedLoop, AxisControlValveControlMode.PressureControlOpenLoop, AxisControlValveControlMode.PressureControlClosedLoop, AxisControlValveControlMode.PqClosedLoop, AxisControlValveControlMode.AxisPosition, AxisControlValveControlMode.AxisVelocity, AxisControlValveControlMode.ForceControl, AxisControlValveControlMode.FlowControl, AxisControlValveControlMode.PFlowControl }.Contains(axisControlValve.SelectedControlMode);
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Gets the input signal name of the actuator feedback set-point conditionings
        /// </summary>
        public string InputSignalName
        {
            get
            {
                // For pumps the input comes from the position set-point chain. When that chain is
                // effective, the input is its own signal name with |2 appended; otherwise this
                // property reuses that chain's input, so an ineffective chain passes its source
                // through.
                if (DeviceModel is IRadialPistonPumpDeviceModel radialPistonPump)
                {
                    if (radialPistonPump.PositionSetPointConditionings == null)
                    {
                        return "";
                    }
                    if (radialPistonPump.PositionSetPointConditionings.IsEffective)
                    {
                        return $"{radialPistonPump.PositionSetPointConditionings.SignalName}|2";
                    }
                    return radialPistonPump.PositionSetPointConditionings.InputSignalName;
                }
                else if (DeviceModel is IValveDeviceModel valve)
                {
                    // For valves the input is the controller's switch-over signal name with |2
                    // appended. It is empty when the controller, the switch-over or its name is
                    // null.
                    if (valve.Controller?.SwitchOver?.SignalName != null)
                    {
                        return $"{valve.Controller?.SwitchOver?.SignalName}|2";
                    }
                }
                // Every other model type, and a valve without a switch-over name, has no input
                // name.
                return "";
            }
        }

        /// <summary>
        /// Gets the input signal name of the actuator feedback set-point conditionings -> empty if not effective
        /// </summary>
        public string EffectiveInputSignalName
        {
            get
            {
                // Returns empty when not effective, so consumers see no signal link. A
                // single-stage valve, for example, yields empty here even when InputSignalName is
                // set.
                if (IsEffective == false)
                {
                    return "";
                }
                return InputSignalName;
            }
        }

        /// <summary>
        /// Gets the output signal name of the actuator feedback set-point conditionings
        /// </summary>
        public string EffectiveOutputSignalName
        {
            get
            {
                // Mirrors EffectiveInputSignalName, so the input and output names are either both
                // empty or both reflect the current settings.
                if (IsEffective == false)
                {
                    return "";
                }

                // The output name is the type name with the "|1" suffix appended.
                return $"{SignalName}|1";
            }
        }

        /// <summary>
        /// Gets the name of the signal 
        /// </summary>
        public string SignalName
        {
            get
            {
                // Uses the runtime type name, so for this class EffectiveOutputSignalName reads
                // ActuatorSetPointConditionings|1, and a derived class would yield its own name.
                return GetType().Name;
            }
        }

        /// <summary>
        /// Set once in the constructor with a LocalizedString that wraps a delegate reading the
        /// resource text.
        /// </summary>
        public LocalizedString LocalizedName { get; protected set; }

        public DeviceParameter ValueDeviceParameter
        {
            get
            {
                // With no profile this returns null without touching the cache. A parameter found
                // earlier stays in the field, so the device model handler can still remove it from
                // the monitored list.
                if (DeviceModel.VdmaProfileVersion == VdmaProfileVersion.None)
                {
                    return null;
                }
                if (_valueDeviceParameter == null)
                {
                    // The lookup key depends on the stage type. Any other stage type leaves the
                    // cache null, so each read tries again.
                    if (DeviceModel?.StageType == StageType.SingleStage)
                    {
                        _valueDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("pltspldem");
                    }
                    else if (DeviceModel?.StageType == StageType.DualStage)
                    {
                        _valueDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("stgspldem");
                        if (_valueDeviceParameter != null)
                        {
                            // Only the dual-stage path raises a change notification when its
                            // lookup succeeds.
                            OnPropertyChanged<ActuatorSetPointConditionings>(x => x.ValueDeviceParameter);
                        }
                    }
                }
                return _valueDeviceParameter;
            }
        }

        public GainSignalConditioning GainSignalConditioning
        {
            get
            {
                // Three outcomes: unsupported or not applicable clears the published field and
                // returns null; otherwise the instance is built on first need and published. The
                // instance field survives the null cases.
                if (DeviceModel.DeviceConfiguration.IsSpoolPositionActuatorConditioning_DirectionalGainScalingSupported == false)
                {
                    _gainSignalConditioning = null;
                }
                else if ((DeviceModel.VdmaProfileVersion == VdmaProfileVersion.None) ||
                    (DeviceModel.StageType == StageType.SingleStage) ||
                    (DeviceModel is IRadialPistonPumpDeviceModel))
                {
                    _gainSignalConditioning = null;
                }
                else if (_gainSignalConditioning == null)
                {
                    if (_gainSignalConditioningInstance == null)
                    {
                        // Each parameter takes the first key's match and falls back to the second
                        // key when the first is missing or not a NumericDeviceParameter. Both can
                        // be null, and the conditioning is then built with null parameters.
                        var typeDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("spldirtyp") as NumericDeviceParameter ??
                                                  DeviceModel.DeviceShell.DeviceParameterList.Find("qdirtyp") as NumericDeviceParameter;
                        var factorDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("spldirfct") as NumericDeviceParameter ??
                                                    DeviceModel.DeviceShell.DeviceParameterList.Find("qdirfct") as NumericDeviceParameter;

                        // Runs at most once per object, because later support toggles only
                        // republish this instance.
                        _gainSignalConditioningInstance = new GainSignalConditioning("PositionGain", typeDeviceParameter, factorDeviceParameter);
                    }
                    _gainSignalConditioning = _gainSignalConditioningInstance;
                }
                return _gainSignalConditioning;
            }
        }

        public CharacteristicSignalConditioning CharacteristicSignalConditioning
        {
            get
            {
                // Same three-way logic as the gain getter, driven by the characteristic support
                // flag.
                if (DeviceModel.DeviceConfiguration.IsSpoolPositionActuatorConditioning_CompensateCharacteristicSupported == false)
                {
                    _characteristicSignalConditioning = null;
                }
                else if ((DeviceModel.VdmaProfileVersion == VdmaProfileVersion.None) ||
                         (DeviceModel.StageType == StageType.SingleStage) ||
                         (DeviceModel is IRadialPistonPumpDeviceModel))
                {
                    _characteristicSignalConditioning = null;
                }
                else if (_characteristicSignalConditioning == null)
                {
                    if (_characteristicSignalConditioningInstance == null)
                    {
                        var typeDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("splchrtyp") as NumericDeviceParameter ??
                                                  DeviceModel.DeviceShell.DeviceParameterList.Find("qchrtyp") as NumericDeviceParameter;
                        // The table has a single key and no fallback; a missing key or another
                        // parameter type gives null.
                        var tableDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("splchrtbl") as IntegerDataBlockDeviceParameter;

                        _characteristicSignalConditioningInstance = new CharacteristicSignalConditioning("PositionCharacteristic", typeDeviceParameter, tableDeviceParameter);
                    }
                    _characteristicSignalConditioning = _characteristicSignalConditioningInstance;
                }

                return _characteristicSignalConditioning;
            }
        }

        public DeadBandSignalConditioning DeadBandSignalConditioning
        {
            get
            {
                // There is no configuration support flag for dead band. A null return leaves the
                // cached object in place, so it is reused once the settings allow it again.
                if ((DeviceModel.VdmaProfileVersion == VdmaProfileVersion.None) ||
                    (DeviceModel.StageType == StageType.SingleStage) ||
                    (DeviceModel is IRadialPistonPumpDeviceModel))
                {
                    return null;
                }

                if (_deadBandSignalConditioning == null)
                {
                    // Type falls back to the second key as in the gain getter. The side and
                    // threshold parameters have single keys and may each be null.
                    var typeDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("spldbdtyp") as NumericDeviceParameter ??
                                              DeviceModel.DeviceShell.DeviceParameterList.Find("qdbdtyp") as NumericDeviceParameter;
                    var aSideDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("spldbdsida") as NumericDeviceParameter;
                    var bSideDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("spldbdsidb") as NumericDeviceParameter;
                    var thresholdDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("spldbdtrs") as NumericDeviceParameter;

                    _deadBandSignalConditioning = new DeadBandSignalConditioning("PositionDeadBand", typeDeviceParameter, aSideDeviceParameter, bSideDeviceParameter, thresholdDeviceParameter);
                }

                return _deadBandSignalConditioning;
            }
        }

        public ZeroCorrectionSignalConditioning ZeroCorrectionSignalConditioning
        {
            get
            {
                // Unsupported clears the published field, but the instance field keeps the object
                // for re-adding. Unlike gain, radial piston pumps are not excluded here.
                if (DeviceModel.DeviceConfiguration.IsSpoolPositionActuatorConditioning_ZeroCorrectionSupported == false)
                {
                    _zeroCorrectionSignalConditioning = null;
                    return null;
                }

                // Not applicable returns null but keeps the published field, so switching back
                // returns the same object without a new lookup.
                if ((DeviceModel.VdmaProfileVersion == VdmaProfileVersion.None) ||
                    (DeviceModel.StageType == StageType.SingleStage))
                {
                    return null;
                }

                if (_zeroCorrectionSignalConditioning == null)
                {
                    // This lookup runs whenever the published field is null, but its result is
                    // used only when no instance exists yet.
                    var correctionDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("splzrocor") as NumericDeviceParameter ??
                                                    DeviceModel.DeviceShell.DeviceParameterList.Find("qzrocor") as NumericDeviceParameter;

                    if (_zeroCorrectionSignalConditioningInstance == null)
                    {
                        _zeroCorrectionSignalConditioningInstance = new ZeroCorrectionSignalConditioning("PositionZeroCorrection", correctionDeviceParameter);
                    }
                    _zeroCorrectionSignalConditioning = _zeroCorrectionSignalConditioningInstance;
                }

                return _zeroCorrectionSignalConditioning;
            }
        }

        public HybridCorrectionSignalConditioning HybridCorrectionSignalConditioning
        {
            get
            {
                // Only models that have a profile and are not an IValveDeviceModel get this
                // conditioning. It is built once on first read and is never reset.
                if ((DeviceModel.VdmaProfileVersion == VdmaProfileVersion.None) ||
                    (DeviceModel is IValveDeviceModel))
                {
                    return null;
                }

                if (_hybridCorrectionSignalConditioning == null)
                {
                    // Single key with no fallback, so a missing key or another parameter type
                    // passes null to the conditioning.
                    var correctionDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("parhybflw") as NumericDeviceParameter;
                    _hybridCorrectionSignalConditioning = new HybridCorrectionSignalConditioning("PositionHybridCorrection", correctionDeviceParameter);
                }

                return _hybridCorrectionSignalConditioning;
            }
        }

        public LeakageCompensationSignalConditioning LeakageCompensationSignalConditioning
        {
            get
            {
                if ((DeviceModel.VdmaProfileVersion == VdmaProfileVersion.None) ||
                    (DeviceModel is IValveDeviceModel))
                {
                    return null;
                }

                if (_leakageCompensationSignalConditioning == null)
                {
                    // The factor must be a DoubleDeviceParameter; a missing key or another
                    // parameter type gives null.
                    var factorDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("prslekfct") as DoubleDeviceParameter;
                    _leakageCompensationSignalConditioning = new LeakageCompensationSignalConditioning("PositionLeakageCompensation", factorDeviceParameter);
                }

                return _leakageCompensationSignalConditioning;
            }
        }

        #endregion properties

        #region interface implementation

        /// <summary>
        /// The explicit implementation returns false, so this item does not opt out of the paused
        /// handling the note below describes.
        /// </summary>
        bool IDeviceParameterMonitorItem.IgnorePausedFlag
        {
            get
            {
                // Returning 'true' ensures that property value updates also when the device is paused
                // -> e.g. changes during firmware update
                return false;
            }
        }
        /// <summary>
        /// Exposes the live list rather than a copy, so the monitor sees the additions and removals
        /// the device model handler makes.
        /// </summary>
        IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList
        {
            get
            {
                return _deviceParameterMonitorList;
            }
        }

        #endregion interface implementation
    }
}
