/*
 * Builds the flow set-point part of a device's signal-conditioning chain from parameters that it
 * looks up by name in the device shell's parameter list. The constructor stores the device model
 * and subscribes to the model's PropertyChanged event. It then records the value parameter for
 * monitoring. Finally it reads the lazily built limit, offset-and-scale and ramp conditionings and
 * passes each non-null one to the inherited Add. IsExisting and IsEffective are recomputed on
 * every read from the model's runtime interface, hardware generation and selected control mode,
 * and the two effective signal names follow from IsEffective. For that reason the event handler
 * re-raises change notifications for all four whenever one of the inputs to that decision changes.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Valrolor.Common;

    using SP = Properties.Resources;


    /// <summary>
    /// Flow signal conditionings model.
    /// </summary>
    public class FlowSetPointConditionings : SignalConditioningsBase, ISignalConditionings, IDeviceParameterMonitorItem
    {
        //#############################################################################################
        //############################################################### private member(s)

        private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();


        /// <summary>
        ///     Initializes a new instance of the
        ///     <see>
        ///         <cref>FlowSetPointConditionings</cref>
        ///     </see>
        ///     class.
        /// </summary>
        /// <param name="deviceModel">Device model.</param>
        /// <param name="changeAction">Action to call if any of a signal conditioning is changed.</param>
        public FlowSetPointConditionings(IHydraulicDeviceModel deviceModel, Action changeAction)
        {
            // This assignment must come first, because the lazy conditioning getters read
            // DeviceModel.DeviceShell and are first reached later in this constructor; if it moved
            // below them, they would dereference a null DeviceModel.
            DeviceModel = deviceModel;

            // Handle device model changes
            deviceModel.PropertyChanged +=
                (s, a) =>
            {
                // nameof yields only the bare member name, so this test matches
                // SelectedControlMode, HardwareGeneration or StageType notifications raised by any
                // model type, not only by axis control valves.
                if (   a.PropertyName == nameof(IAxisControlValveDeviceModel.SelectedControlMode)
                    || a.PropertyName == nameof(IHydraulicDeviceModel.HardwareGeneration)
                    || a.PropertyName == nameof(IHydraulicDeviceModel.StageType))
                {
                    // These four properties have no backing field and are computed on each read,
                    // so listeners only learn of a new value through these explicit notifications;
                    // leaving one out would keep a bound view on a stale existence, effectiveness
                    // or signal name.
                    OnPropertyChanged(nameof(IsExisting));
                    OnPropertyChanged(nameof(IsEffective));
                    OnPropertyChanged(nameof(EffectiveInputSignalName));
                    OnPropertyChanged(nameof(EffectiveOutputSignalName));
                }
            };

            // Setup localized name
            LocalizedName = new LocalizedString(() => SP.FlowSetPointConditioningsName);

            // The lookup runs once here and is never refreshed afterwards; the null check below
            // covers a shell that has no such parameter, in which case nothing is monitored.
            ValueDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("flwdem");
            if (ValueDeviceParameter != null)
            {
                // Only the value parameter enters the monitor list that the explicit
                // IDeviceParameterMonitorItem.DeviceParameterMonitorList exposes; the parameters
                // of the conditionings are not added to it.
                this._deviceParameterMonitorList.Add(this.ValueDeviceParameter);
            }

            // Add limit signal conditioning
            if (LimitSignalConditioning != null)
            {
                // Reading the property creates the conditioning on first access. The limit getter
                // creates an object whenever its cache is empty, so this check passes even when
                // both limit parameters are missing, and the conditioning then holds null
                // parameters.
                Add(LimitSignalConditioning);
            }

            // Add offset & scale signal conditioning
            if (OffsetAndScaleSignalConditioning != null)
            {
                // As with the limit, the getter always creates an object, so this conditioning is
                // added on every device.
                Add(OffsetAndScaleSignalConditioning);
            }

            // Add ramp signal conditioning
            if (RampSignalConditioning != null)
            {
                // Unlike the other two getters, the ramp getter returns null when the ramp type
                // parameter is absent, so such devices get no ramp; the three Add calls run in the
                // order limit, offset and scale, ramp.
                Add(RampSignalConditioning);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this node is existing at all.
        /// </summary>
        public bool IsExisting
        {
            get
            {
                // The device interfaces are tested in turn. A generation outside the four listed
                // cases leaves a switch without returning, so control falls through to the next
                // type test and finally to false. A radial piston pump on any of the four
                // generations never has this node.
                if (DeviceModel is IRadialPistonPumpDeviceModel pumpDeviceModel)
                {
                    switch (pumpDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            return false;
                    }
                }
                // Example: a digital control valve on Nvce with SelectedControlMode set to
                // PFlowControl gives true, and the same valve in any other mode gives false.
                if (DeviceModel is IDigitalControlValveDeviceModel valveDeviceModel)
                {
                    switch (valveDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            return valveDeviceModel.SelectedControlMode == DigitalControlValveControlMode.FlowControl
                                || valveDeviceModel.SelectedControlMode == DigitalControlValveControlMode.PFlowControl;
                    }
                }
                // This applies the same rule as for the digital control valve, but with the axis
                // valve's own control mode enumeration.
                if (DeviceModel is IAxisControlValveDeviceModel axisValveDeviceModel)
                {
                    switch (axisValveDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            return axisValveDeviceModel.SelectedControlMode == AxisControlValveControlMode.FlowControl
                                || axisValveDeviceModel.SelectedControlMode == AxisControlValveControlMode.PFlowControl;
                    }
                }

                // Control reaches this line for any other model type, or for a listed type whose
                // generation is not one of the four handled above.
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
                // Effectiveness requires existence, so the per-type lists below are only consulted
                // for nodes that exist.
                if (!IsExisting)
                {
                    return false;
                }

                // These tests repeat those of IsExisting: pumps on the four generations give
                // false, and both valve cases accept only FlowControl and PFlowControl, so for
                // every model the result equals IsExisting.
                if (DeviceModel is IRadialPistonPumpDeviceModel pumpDeviceModel)
                {
                    switch (pumpDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            return false;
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
                            // Contains comes from System.Linq and runs over the newly built array;
                            // it is true only for FlowControl or PFlowControl.
                            return new DigitalControlValveControlMode[]
                            {
                                DigitalControlValveControlMode.FlowControl,
                                DigitalControlValveControlMode.PFlowControl,
                            }.Contains(valveDeviceModel.SelectedControlMode);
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
                            return new AxisControlValveControlMode[]
                            {
                                AxisControlValveControlMode.FlowControl,
                                AxisControlValveControlMode.PFlowControl,
                            }.Contains(axisValveDeviceModel.SelectedControlMode);
                    }
                }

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
                // The name is the same for every device type; EffectiveInputSignalName exposes it
                // only while the node is effective.
                return "FlowSetPoint|2";
            }
        }

        /// <summary>
        /// Returns the effective name of the input signal
        /// </summary>
        public string EffectiveInputSignalName
        {
            get
            {
                if (!IsEffective)
                {
                    // An empty string, not null, marks a node that takes no part in the controller
                    // logic.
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

                // The value is recomputed on each read, so it changes as soon as IsEffective does;
                // listeners are told through the handler in the constructor.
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
                // Uses the runtime type name, so the output signal is named after this class, for
                // example "FlowSetPointConditionings|1".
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
            // Only the constructor writes this value, so it stays fixed for the object's lifetime
            // and is null when the lookup failed.
            get;
            private set;
        }

        /// <summary>
        /// Limit signal conditioning model.
        /// </summary>
        public LimitSignalConditioning LimitSignalConditioning
        {
            get
            {
                // The first read, which happens in the constructor, performs both lookups and
                // caches the result; later reads return the same instance.
                if (this._limitSignalConditioning == null)
                {
                    var limitUpperLimitDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("flwlimupp");
                    var limitLowerLimitDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("flwlimlow");
                    // The as casts turn a missing parameter, or one of another type, into null
                    // instead of throwing, and the object is created regardless, so this getter
                    // never returns null.
                    this._limitSignalConditioning = new LimitSignalConditioning("FlowLimit", limitUpperLimitDeviceParameter as IntegerDeviceParameter, limitLowerLimitDeviceParameter as IntegerDeviceParameter);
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
                // The object is cached like the limit conditioning and is likewise never null
                // after the first read.
                if (this._offsetAndScaleSignalConditioning == null)
                {
                    var offsetDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("flwdemofs");
                    var scaleDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("flwdemfct");
                    // A null passes through here as well when a lookup fails or when the parameter
                    // found is not an IntegerDeviceParameter.
                    this._offsetAndScaleSignalConditioning = new OffsetAndScaleSignalConditioning("FlowOffsetAndScale", offsetDeviceParameter as IntegerDeviceParameter, scaleDeviceParameter as IntegerDeviceParameter);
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
                // The cache stays null while the type parameter is absent, so every later read
                // repeats the lookup and returns null again.
                if (this._rampSignalConditioning == null)
                {
                    var typeDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("flwrmptyp");
                    // The type parameter gates the whole ramp: without it, none of the twelve
                    // value and prefix parameters is looked up.
                    if (typeDeviceParameter != null)
                    {
                        var accelerationValueDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("flwrmpacl");
                        var accelerationPrefixDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("flwrmpaclprf");
                        var decelerationValueDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("flwrmpdcl");
                        var decelerationPrefixDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("flwrmpdclprf");
                        var positiveAccelerationValueDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("flwrmpaclpos");
                        var positiveAccelerationPrefixDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("flwrmpaclposprf");
                        var positiveDecelerationValueDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("flwrmpdclpos");
                        var positiveDecelerationPrefixDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("flwrmpdclposprf");
                        var negativeAccelerationValueDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("flwrmpaclneg");
                        var negativeAccelerationPrefixDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("flwrmpaclnegprf");
                        var negativeDecelerationValueDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("flwrmpdclneg");
                        var negativeDecelerationPrefixDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("flwrmpdclnegprf");
                        // The arguments must follow the constructor's order exactly: type first,
                        // then the value and prefix pairs for acceleration and deceleration, then
                        // the positive pairs, then the negative pairs. RampSignalConditioning sets
                        // its own IsEffective from the type and value parameters, for example type
                        // 1 with a nonzero acceleration value.
                        this._rampSignalConditioning = new RampSignalConditioning("FlowRamp", typeDeviceParameter as IntegerDeviceParameter, accelerationValueDeviceParameter as IntegerDeviceParameter, accelerationPrefixDeviceParameter as IntegerDeviceParameter, decelerationValueDeviceParameter as IntegerDeviceParameter, decelerationPrefixDeviceParameter as IntegerDeviceParameter, positiveAccelerationValueDeviceParameter as IntegerDeviceParameter, positiveAccelerationPrefixDeviceParameter as IntegerDeviceParameter, positiveDecelerationValueDeviceParameter as IntegerDeviceParameter, positiveDecelerationPrefixDeviceParameter as IntegerDeviceParameter, negativeAccelerationValueDeviceParameter as IntegerDeviceParameter, negativeAccelerationPrefixDeviceParameter as IntegerDeviceParameter, negativeDecelerationValueDeviceParameter as IntegerDeviceParameter, negativeDecelerationPrefixDeviceParameter as IntegerDeviceParameter);
                    }
                }

                return this._rampSignalConditioning;
            }
        }


        //#############################################################################################
        //############################################################### private properties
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
        /// The value is fixed to false for this item and cannot be configured.
        /// </summary>
        bool IDeviceParameterMonitorItem.IgnorePausedFlag => false;

        /// <summary>
        /// The property returns the backing list itself, not a copy, so any change a caller makes
        /// through it also changes what this item reports for monitoring.
        /// </summary>
        IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList => this._deviceParameterMonitorList;
    }
}
