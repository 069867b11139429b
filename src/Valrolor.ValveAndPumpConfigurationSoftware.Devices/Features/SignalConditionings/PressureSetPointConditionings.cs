/*
 * Builds the pressure set-point part of a device's signal-conditioning chain, looking up its
 * parameters by name in the device shell's parameter list. The constructor stores the device model
 * and subscribes to the state machine's CurrentState changes when a state machine is given. It
 * always subscribes to the model's control-mode, generation and stage-type changes. It then reads
 * the lazily built value parameter and the limit, offset-and-scale, ramp and sign-dependency
 * conditionings, passing each non-null conditioning to the inherited Add. IsExisting depends only
 * on the model interface and the hardware generation. IsEffective also checks the selected control
 * mode against per-generation lists, and both effective signal names follow from IsEffective.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Valrolor.Common;

    using SP = Properties.Resources;
    using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;

    /// <summary>
    /// Pressure signal conditionings model.
    /// </summary>
    public class PressureSetPointConditionings : SignalConditioningsBase, ISignalConditionings, IDeviceParameterMonitorItem
    {

        //#############################################################################################
        //############################################################### private member(s)

        private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();


        /// <summary>
        ///     Initializes a new instance of the
        ///     <see>
        ///         <cref>PressureSetPointConditionings</cref>
        ///     </see>
        ///     class.
        /// </summary>
        /// <param name="deviceModel">Device model.</param>
        /// <param name="stateMachine">The state machine.</param>
        /// <param name="changeAction">Action to call if any of a signal conditioning is changed.</param>
        public PressureSetPointConditionings(IHydraulicDeviceModel deviceModel, StateMachine stateMachine, Action changeAction)
        {
            // This assignment must come first: the lazy getters for the value parameter and for
            // every conditioning dereference DeviceModel.DeviceShell, and the constructor reaches
            // them further down.
            DeviceModel = deviceModel;

            // evaluate state for nodes
            if (stateMachine != null)
            {
                // A null state machine is allowed and only means there is no state-driven refresh.
                // When one is given, any CurrentState change re-raises the four computed
                // properties so that bindings read them again.
                stateMachine.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == nameof(StateMachine.CurrentState))
                    {
                        // No cached value is reset here; the getters recompute everything when
                        // listeners read them after these notifications.
                        OnPropertyChanged(nameof(IsExisting));
                        OnPropertyChanged(nameof(IsEffective));
                        OnPropertyChanged(nameof(EffectiveInputSignalName));
                        OnPropertyChanged(nameof(EffectiveOutputSignalName));
                    }
                   
                };
            }

            // Handle device model changes
            deviceModel.PropertyChanged +=
                (s, a) =>
                {
                    // nameof gives only the member name, so a SelectedControlMode notification
                    // from any model type matches, not only from axis control valves.
                    if (a.PropertyName == nameof(IAxisControlValveDeviceModel.SelectedControlMode)
                        || a.PropertyName == nameof(IHydraulicDeviceModel.HardwareGeneration)
                        || a.PropertyName == nameof(IHydraulicDeviceModel.StageType))
                    {
                        // The same four notifications as for a state change are raised, because
                        // control mode and generation feed both IsExisting and IsEffective, and
                        // through them the two signal names.
                        OnPropertyChanged(nameof(IsExisting));
                        OnPropertyChanged(nameof(IsEffective));
                        OnPropertyChanged(nameof(EffectiveInputSignalName));
                        OnPropertyChanged(nameof(EffectiveOutputSignalName));
                    }
                };

            // Setup localized name
            LocalizedName = new LocalizedString(() => SP.PressureSetPointConditioningsName);

            // This first read of ValueDeviceParameter triggers the lazy lookup; if nothing is
            // found, the monitor list stays empty.
            if (ValueDeviceParameter != null)
            {
                // Only the value parameter is monitored; none of the conditioning parameters is
                // added to this list.
                this._deviceParameterMonitorList.Add(this.ValueDeviceParameter);
            }

            // Add limit signal conditioning
            if (LimitSignalConditioning != null)
            {
                // The limit getter always creates an object, so this condition holds even when
                // both limit parameters are missing.
                Add(LimitSignalConditioning);
            }

            // Add offset & scale signal conditioning
            if (OffsetAndScaleSignalConditioning != null)
            {
                // The offset-and-scale getter also always creates an object, so this conditioning
                // is added on every device.
                Add(OffsetAndScaleSignalConditioning);
            }

            // Add ramp signal conditioning
            if (RampSignalConditioning != null)
            {
                // This is null when the device has no ramp type parameter, and in that case no
                // ramp is added.
                Add(RampSignalConditioning);
            }


            // This is null for radial piston pumps, so only other models get the sign-dependency
            // conditioning, which is added after limit, offset and scale, and ramp.
            if (SignDependencySignalConditioning != null)
            {
                    Add(SignDependencySignalConditioning);
            }


        }

        /// <summary>
        /// Gets a value indicating whether this node is existing at all.
        /// </summary>
        public bool IsExisting
        {
            get
            {
                // Existence ignores the control mode: any pump, digital control valve or axis
                // valve on one of the four listed generations exists. Any other generation leaves
                // the switch without a return and falls through to the next type test.
                if (DeviceModel is IRadialPistonPumpDeviceModel pumpDeviceModel)
                {
                    switch (pumpDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            return true;
                    }
                }
                if (DeviceModel is IDigitalControlValveDeviceModel valveDeviceModel)
                {
                    switch (valveDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            return true;
                    }
                }
                if (DeviceModel is IAxisControlValveDeviceModel axisValveDeviceModel)
                {
                    switch (axisValveDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            return true;
                    }
                }

                // Control reaches this line for any other model type, or for a listed type on an
                // unlisted generation.
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this node is actually effective and used in controller logic.
        /// </summary>
        public bool IsEffective
        {
            get
            {
                // A node that does not exist is never effective, whatever its control mode.
                if (!IsExisting)
                {
                    return false;
                }

                // For each model type, Div accepts a shorter mode list than Nvce, X15 and Dcv4,
                // which also accept the open-loop pressure mode. Example: a pump on Div in
                // PressureControlOpenLoop gives false, while the same pump on X15 gives true.
                if (DeviceModel is IRadialPistonPumpDeviceModel pumpDeviceModel)
                {
                    switch (pumpDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                            // On Div, only PressureControlClosedLoop and PqClosedLoop make the
                            // pressure set point effective for a pump.
                            return new RadialPistonPumpControlMode[]
                                {
                                    RadialPistonPumpControlMode.PressureControlClosedLoop,
                                    RadialPistonPumpControlMode.PqClosedLoop,
                                }.Contains(pumpDeviceModel.SelectedControlMode);
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            return new RadialPistonPumpControlMode[]
                                {
                                    RadialPistonPumpControlMode.PressureControlOpenLoop,
                                    RadialPistonPumpControlMode.PressureControlClosedLoop,
                                    RadialPistonPumpControlMode.PqClosedLoop,
                                }.Contains(pumpDeviceModel.SelectedControlMode);

                    }
                }
                // Valves add PFlowControl to the pump lists. A Dcv4 digital control valve in
                // PFlowControl is therefore effective here and also in the flow set-point
                // conditionings.
                if (DeviceModel is IDigitalControlValveDeviceModel valveDeviceModel)
                {
                    switch (valveDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                            return new DigitalControlValveControlMode[]
                                {
                                    DigitalControlValveControlMode.PressureControlClosedLoop,
                                    DigitalControlValveControlMode.PqClosedLoop,
                                    DigitalControlValveControlMode.PFlowControl,
                                }.Contains(valveDeviceModel.SelectedControlMode);
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            return new DigitalControlValveControlMode[]
                                {
                                    DigitalControlValveControlMode.PressureControlOpenLoop,
                                    DigitalControlValveControlMode.PressureControlClosedLoop,
                                    DigitalControlValveControlMode.PqClosedLoop,
                                    DigitalControlValveControlMode.PFlowControl,
                                }.Contains(valveDeviceModel.SelectedControlMode);
                    }
                }
                // Axis valves also accept ForceControl on every listed generation, and like
                // digital valves they accept PressureControlOpenLoop only outside Div.
                if (DeviceModel is IAxisControlValveDeviceModel axisValveDeviceModel)
                {
                    switch (axisValveDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                            return new AxisControlValveControlMode[]
                                {
                                    AxisControlValveControlMode.PressureControlClosedLoop,
                                    AxisControlValveControlMode.PqClosedLoop,
                                    AxisControlValveControlMode.ForceControl,
                                    AxisControlValveControlMode.PFlowControl,
                                }.Contains(axisValveDeviceModel.SelectedControlMode);
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            return new AxisControlValveControlMode[]
                                {
                                    AxisControlValveControlMode.PressureControlOpenLoop,
                                    AxisControlValveControlMode.PressureControlClosedLoop,
                                    AxisControlValveControlMode.PqClosedLoop,
                                    AxisControlValveControlMode.ForceControl,
                                    AxisControlValveControlMode.PFlowControl,
                                }.Contains(axisValveDeviceModel.SelectedControlMode);
                    }
                }

                // IsExisting is true only through these same three type and generation tests, so
                // an existing node normally returns from one of the switches above, and this line
                // serves other cases.
                return false;
            }
        }


        /// <summary>
        /// Return the name of the input signal
        /// </summary>
        public string InputSignalName
        {
            get
            {
                // Pumps and every IValveDeviceModel share the same input signal name; any other
                // model gets an empty string.
                if (DeviceModel is IRadialPistonPumpDeviceModel)
                {
                    // ValrolorPUMP
                    return "PressureSetPoint|2";
                }
                if (DeviceModel is IValveDeviceModel)
                {
                    // ValrolorVALVE
                    return "PressureSetPoint|2";
                }

                return "";
            }
        }

        /// <summary>
        /// Returns the effective name of the input signal
        /// </summary>
        public string EffectiveInputSignalName
        {
            get
            {
                // The result is empty while the node is not effective, so a consumer sees no input
                // signal for an inactive node.
                if (!IsEffective)
                {
                    return "";
                }

                return InputSignalName;
            }
        }

        /// <summary>
        /// Returns the effective name of the output signal
        /// </summary>
        public string EffectiveOutputSignalName
        {
            get
            {
                if (!IsEffective)
                {
                    return "";
                }

                // The name is built from the runtime class name, so when the node is effective
                // this reads "PressureSetPointConditionings|1"; a derived class would change it.
                return $"{SignalName}|1";
            }
        }

        //#############################################################################################
        //############################################################### public properties

        /// <summary>
        /// <see cref="ISignalConditionings.SignalName"/>
        /// </summary>
        public string SignalName
        {
            get
            {
                return this.GetType().Name;
            }
        }

        /// <summary>
        /// The device model covered by this <see cref="ISignalConditionings"/>.
        /// </summary>
        public IHydraulicDeviceModel DeviceModel { get; }

        /// <summary>
        /// <see cref="SignalConditioningsBase.LocalizedName"/>
        /// </summary>
        public LocalizedString LocalizedName { get; private set; }

        /// <summary>
        /// Device parameter of value that should be used in the controller with this signal conditioning.
        /// </summary>
        public DeviceParameter ValueDeviceParameter
        {
            get
            {
                // The lookup is lazy, unlike the constructor-time lookup in the flow set-point
                // conditionings. A failed lookup leaves the cache null, so it is retried on every
                // read.
                if (this._valueDeviceParameter == null)
                {
                    var parameterName = "prsdem";
                    this._valueDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find(parameterName);
                }

                return this._valueDeviceParameter;
            }
        }

        /// <summary>
        /// Limit signal conditioning model.
        /// </summary>
        public LimitSignalConditioning LimitSignalConditioning
        {
            get
            {
                // The object is created on the first read and reused afterwards, so it is never
                // null once read.
                if (this._limitSignalConditioning == null)
                {
                    var limitUpperLimitDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("prslimupp");
                    var limitLowerLimitDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("prslimlow");
                    // Missing parameters, or ones of another type, become null through the as
                    // casts, and the conditioning is still created with them.
                    this._limitSignalConditioning = new LimitSignalConditioning("PressureLimit", limitUpperLimitDeviceParameter as NumericDeviceParameter, limitLowerLimitDeviceParameter as NumericDeviceParameter);

                }

                return this._limitSignalConditioning;
            }
        }

        /// <summary>
        /// Offset & Scale signal conditioning model.
        /// </summary>
        public OffsetAndScaleSignalConditioning OffsetAndScaleSignalConditioning
        {
            get
            {
                // The object is cached on the first read, which happens in the constructor.
                if (this._offsetAndScaleSignalConditioning == null)
                {
                    var offsetDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("prsdemofs");
                    var scaleDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("prsdemfct");
                    // As with the limit, a failed lookup yields a null parameter inside the
                    // conditioning rather than no conditioning at all.
                    this._offsetAndScaleSignalConditioning = new OffsetAndScaleSignalConditioning("PressureOffsetAndScale", offsetDeviceParameter as NumericDeviceParameter, scaleDeviceParameter as NumericDeviceParameter);
                }

                return this._offsetAndScaleSignalConditioning;
            }
        }

        /// <summary>
        /// Ramp signal conditioning model.
        /// </summary>
        public RampSignalConditioning RampSignalConditioning
        {
            get
            {
                // If the type parameter is absent, the cache stays null and the getter returns
                // null, repeating the lookup on later reads.
                if (this._rampSignalConditioning == null)
                {
                    var typeDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("prsrmptyp");
                    // Without the type parameter, none of the other twelve lookups is made.
                    if (typeDeviceParameter != null)
                    {
                        var accelerationValueDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("prsrmpacl");
                        var accelerationPrefixDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("prsrmpaclprf");
                        var decelerationValueDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("prsrmpdcl");
                        var decelerationPrefixDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("prsrmpdclprf");
                        var positiveAccelerationValueDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("prsrmpaclpos");
                        var positiveAccelerationPrefixDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("prsrmpaclposprf");
                        var positiveDecelerationValueDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("prsrmpdclpos");
                        var positiveDecelerationPrefixDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("prsrmpdclposprf");
                        var negativeAccelerationValueDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("prsrmpaclneg");
                        var negativeAccelerationPrefixDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("prsrmpaclnegprf");
                        var negativeDecelerationValueDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("prsrmpdclneg");
                        var negativeDecelerationPrefixDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("prsrmpdclnegprf");
                        // The argument order must match the RampSignalConditioning constructor
                        // exactly. That class watches the type and value parameters and sets its
                        // own IsEffective, for example type 3 with any nonzero positive or
                        // negative acceleration or deceleration value.
                        this._rampSignalConditioning = new RampSignalConditioning("PressureRamp", typeDeviceParameter as NumericDeviceParameter, accelerationValueDeviceParameter as NumericDeviceParameter, accelerationPrefixDeviceParameter as NumericDeviceParameter, decelerationValueDeviceParameter as NumericDeviceParameter, decelerationPrefixDeviceParameter as NumericDeviceParameter, positiveAccelerationValueDeviceParameter as NumericDeviceParameter, positiveAccelerationPrefixDeviceParameter as NumericDeviceParameter, positiveDecelerationValueDeviceParameter as NumericDeviceParameter, positiveDecelerationPrefixDeviceParameter as NumericDeviceParameter, negativeAccelerationValueDeviceParameter as NumericDeviceParameter, negativeAccelerationPrefixDeviceParameter as NumericDeviceParameter, negativeDecelerationValueDeviceParameter as NumericDeviceParameter, negativeDecelerationPrefixDeviceParameter as NumericDeviceParameter);
                    }
                }

                return this._rampSignalConditioning;
            }
        }

        /// <summary>
        /// Signal dependency sign conditioning model.
        /// </summary>
        public SignDependencySignalConditioning SignDependencySignalConditioning
        {
            get
            {
                // This test runs before the cache is consulted, so a pump always gets null and the
                // constructor skips the sign-dependency Add.
                if (DeviceModel is IRadialPistonPumpDeviceModel)
                {
                    return null;
                }

                // For other models the object is created once, even when the sign mode lookup
                // finds nothing and the parameter passed is null.
                if (this._signDependencySignalConditioning == null)
                {
                    var signModeDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("prsdemsgnmod");
                    this._signDependencySignalConditioning = new SignDependencySignalConditioning("PressureSignDependency", signModeDeviceParameter as NumericDeviceParameter);
                }

                return this._signDependencySignalConditioning;
            }
        }


        //#############################################################################################
        //############################################################### private properties
        /// <summary>
        /// Value device parameter, that is owned by this signal conditioning.
        /// </summary>
        private DeviceParameter _valueDeviceParameter;

        /// <summary>
        /// Limit signal conditioning.
        /// </summary>
        private LimitSignalConditioning _limitSignalConditioning;

        /// <summary>
        /// Offset & Scale signal conditioning.
        /// </summary>
        private OffsetAndScaleSignalConditioning _offsetAndScaleSignalConditioning;

        /// <summary>
        /// Ramp signal conditioning.
        /// </summary>
        private RampSignalConditioning _rampSignalConditioning;

        /// <summary>
        /// Sign dependency signal conditioning.
        /// </summary>
        private SignDependencySignalConditioning _signDependencySignalConditioning;

        /// <summary>
        /// The value is fixed to false, as in the flow set-point conditionings.
        /// </summary>
        bool IDeviceParameterMonitorItem.IgnorePausedFlag => false;

        /// <summary>
        /// The property returns the backing list itself, so whatever a caller adds or removes
        /// changes what this item reports for monitoring.
        /// </summary>
        IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList => this._deviceParameterMonitorList;
    }
}
