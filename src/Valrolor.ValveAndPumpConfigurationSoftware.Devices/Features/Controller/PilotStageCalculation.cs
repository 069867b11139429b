/*
 * Works out whether a pilot-stage monitoring block exists and is in effect for the current
 * hydraulic device, and which signal references feed into it, leave it and sit beneath it. Each
 * answer is recomputed on every read from the device model's kind, hardware generation, stage
 * type, selected control mode and LVDT configuration, so nothing is cached. The constructor
 * subscribes to change events on the device model, its configuration and an optional state
 * machine, and re-raises notifications for the derived properties so bound views stay in step. It
 * also looks up the block's five numeric parameters once, by key.
 */
using Google.Protobuf.WellKnownTypes;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;
using System;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller
{
    /// <summary>
    /// Defines the <see cref="PilotStageCalculation" />.
    /// </summary>
    public class PilotStageCalculation : NotifyPropertyChangedItem
    {
        /// <summary>
        /// Requires a non-null device model whose DeviceConfiguration and
        /// DeviceShell.DeviceParameterList are set, because all three are dereferenced here. A null
        /// state machine is allowed and only skips that one subscription.
        /// </summary>
        public PilotStageCalculation(IHydraulicDeviceModel deviceModel, StateMachine.StateMachine stateMachine)
        {
            // Assigned before the configuration subscription below, which reads the DeviceModel
            // property rather than the argument.
            DeviceModel = deviceModel;

            if (stateMachine != null)
            {
                // Only a CurrentState change triggers notifications. The same five properties are
                // raised in each of the three handlers because the three name properties all
                // derive from IsEffective, which in turn derives from IsExisting.
                stateMachine.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == nameof(StateMachine.StateMachine.CurrentState))
                    {
                        OnPropertyChanged(nameof(IsExisting));
                        OnPropertyChanged(nameof(IsEffective));
                        OnPropertyChanged(nameof(EffectiveInputSignalName));
                        OnPropertyChanged(nameof(EffectiveOutputSignalName));
                        OnPropertyChanged(nameof(EffectiveBottomSignalName));
                    }
                };
            }

            // Control mode feeds IsEffective, while hardware generation and stage type feed both
            // IsExisting and IsEffective, so any of the three can change every derived value.
            deviceModel.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == nameof(IAxisControlValveDeviceModel.SelectedControlMode) ||
                    a.PropertyName == nameof(IHydraulicDeviceModel.HardwareGeneration) ||
                    a.PropertyName == nameof(IHydraulicDeviceModel.StageType))
                {
                    OnPropertyChanged(nameof(IsExisting));
                    OnPropertyChanged(nameof(IsEffective));
                    OnPropertyChanged(nameof(EffectiveInputSignalName));
                    OnPropertyChanged(nameof(EffectiveOutputSignalName));
                    OnPropertyChanged(nameof(EffectiveBottomSignalName));
                }
            };

            // The LVDT presence flags feed IsExisting, so a change here can switch the whole block
            // on or off.
            DeviceModel.DeviceConfiguration.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == nameof(DeviceConfigurations.IDeviceConfiguration.IsInternalLVDTExisting) ||
                    a.PropertyName == nameof(DeviceConfigurations.IDeviceConfiguration.IsExternalLVDTExisting))
                {
                    OnPropertyChanged(nameof(IsExisting));
                    OnPropertyChanged(nameof(IsEffective));
                    OnPropertyChanged(nameof(EffectiveInputSignalName));
                    OnPropertyChanged(nameof(EffectiveOutputSignalName));
                    OnPropertyChanged(nameof(EffectiveBottomSignalName));
                }
            };

            // Each lookup uses an "as" cast. A missing key, or a parameter of another type, leaves
            // the property null instead of throwing, so readers of these properties have to allow
            // for null.
            TypeDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("pltsplmontyp") as NumericDeviceParameter;
            DelayTimeDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("pltsplmontim") as NumericDeviceParameter;
            UpperThresholdDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("pltsplmonupp") as NumericDeviceParameter;
            LowerThresholdDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("pltsplmonlow") as NumericDeviceParameter;
            // All five references are captured only here. Their setters are private and nothing
            // else assigns them, so later changes to the parameter list are not picked up.
            FaultReactionDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("faurea[68]") as NumericDeviceParameter;
        }

        /// <summary>
        /// Gets a value indicating whether Exists.
        /// </summary>
        public bool IsExisting
        {
            // The checks run in the order pump, digital valve, axis valve. A model that matches an
            // earlier interface returns there, unless its generation is not among the listed
            // cases; then the next check is tried, and false is the final default.
            get
            {
                var radialPistonPumpDeviceModel = DeviceModel as IRadialPistonPumpDeviceModel;
                if (radialPistonPumpDeviceModel != null)
                {
                    // A pump without an internal LVDT never has the block, whatever its
                    // generation.
                    if (!DeviceModel.DeviceConfiguration.IsInternalLVDTExisting)
                    {
                        return false;
                    }

                    // For example, a pump whose configuration reports an internal LVDT and whose
                    // generation is X15 yields true.
                    switch (radialPistonPumpDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            return true;
                    }
                }

                var digitalControlValveDeviceModel = DeviceModel as IDigitalControlValveDeviceModel;
                if (digitalControlValveDeviceModel != null)
                {
                    switch (digitalControlValveDeviceModel.HardwareGeneration)
                    {
                        // For Div, the stage type alone decides and no LVDT flag is consulted.
                        case HydraulicDeviceHardwareGeneration.Div:
                            return digitalControlValveDeviceModel.StageType == StageType.DualStage;
                        case HydraulicDeviceHardwareGeneration.Nvce:
                            switch (digitalControlValveDeviceModel.StageType)
                            {
                                case StageType.PilotStage:
                                    if (digitalControlValveDeviceModel.StageType == StageType.DualStage)
                                    {
                                        return digitalControlValveDeviceModel.InternalInputs?.ExternalLvdtInput?.IsExisting == true;
                                    }
                                    return false;
                                // For Nvce stage types other than PilotStage, a dual-stage valve
                                // also needs InternalInputs.InternalLvdtInput to exist. The
                                // null-conditional chain turns a missing InternalInputs or a
                                // missing input into false rather than an exception.
                                default:
                                    if (digitalControlValveDeviceModel.StageType == StageType.DualStage)
                                    {
                                        return digitalControlValveDeviceModel.InternalInputs?.InternalLvdtInput?.IsExisting == true;
                                    }
                                    return false;
                            }
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            // X15 and Dcv4 require both a dual-stage valve and an external LVDT
                            // flagged in the configuration. For example, a dual-stage X15 valve
                            // with IsExternalLVDTExisting false yields false.
                            return digitalControlValveDeviceModel.StageType == StageType.DualStage && DeviceModel.DeviceConfiguration.IsExternalLVDTExisting;
                    }
                }

                // Applies the same generation and stage-type rules as the digital valve branch
                // above, this time against the axis valve interface.
                var axisControlValveDeviceModel = DeviceModel as IAxisControlValveDeviceModel;
                if (axisControlValveDeviceModel != null)
                {
                    switch (axisControlValveDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                            return axisControlValveDeviceModel.StageType == StageType.DualStage;
                        case HydraulicDeviceHardwareGeneration.Nvce:
                            switch (axisControlValveDeviceModel.StageType)
                            {
                                case StageType.PilotStage:
                                    if (axisControlValveDeviceModel.StageType == StageType.DualStage)
                                    {
                                        return axisControlValveDeviceModel.InternalInputs?.ExternalLvdtInput?.IsExisting == true;
                                    }
                                    return false;
                                default:
                                    if (axisControlValveDeviceModel.StageType == StageType.DualStage)
                                    {
                                        return axisControlValveDeviceModel.InternalInputs?.InternalLvdtInput?.IsExisting == true;
                                    }
                                    return false;
                            }
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            return axisControlValveDeviceModel.StageType == StageType.DualStage && DeviceModel.DeviceConfiguration.IsExternalLVDTExisting;

                    }
                }

                // Reached by any other device kind, or by a listed kind whose generation falls
                // outside the switch cases.
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether Effective.
        /// </summary>
        public bool IsEffective
        {
            // Gated on IsExisting first, so a block that does not exist is never effective. Beyond
            // that gate, the result depends only on whether the selected control mode is in a
            // per-device list.
            get
            {
                if (IsExisting == false)
                {
                    return false;
                }

                // For pumps, all four generations share one list, regardless of stage type.
                var radialPistonPumpDeviceModel = DeviceModel as IRadialPistonPumpDeviceModel;
                if (radialPistonPumpDeviceModel != null)
                {
                    switch (radialPistonPumpDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            // Example: an existing pump block with SelectedControlMode
                            // PqClosedLoop yields true, while any mode not listed here yields
                            // false.
                            return new RadialPistonPumpControlMode[]
                            {
                                RadialPistonPumpControlMode.StrokeRingPositionOpenLoop,
                                RadialPistonPumpControlMode.StrokeRingPositionClosedLoop,
                                RadialPistonPumpControlMode.PressureControlOpenLoop,
                                RadialPistonPumpControlMode.PressureControlClosedLoop,
                                RadialPistonPumpControlMode.PqClosedLoop,
                                RadialPistonPumpControlMode.SlaveMode,
                            }.Contains(radialPistonPumpDeviceModel.SelectedControlMode);
                    }
                }

                var digitalControlValveDeviceModel = DeviceModel as IDigitalControlValveDeviceModel;
                if (digitalControlValveDeviceModel != null)
                {
                    switch (digitalControlValveDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            // Dual-stage digital valves accept every listed mode, including
                            // SpoolPositionOpenLoop and FlowControl.
                            if (digitalControlValveDeviceModel.StageType == StageType.DualStage)
                            {
                                return new DigitalControlValveControlMode[]
                                {
                                    DigitalControlValveControlMode.SpoolPositionOpenLoop,
                                    DigitalControlValveControlMode.SpoolPositionClosedLoop,
                                    DigitalControlValveControlMode.PressureControlOpenLoop,
                                    DigitalControlValveControlMode.PressureControlClosedLoop,
                                    DigitalControlValveControlMode.PqClosedLoop,
                                    DigitalControlValveControlMode.FlowControl,
                                    DigitalControlValveControlMode.PFlowControl,
                                }.Contains(digitalControlValveDeviceModel.SelectedControlMode);
                            }

                            return new DigitalControlValveControlMode[]
                            {
                                    DigitalControlValveControlMode.SpoolPositionClosedLoop,
                                    DigitalControlValveControlMode.PressureControlOpenLoop,
                                    DigitalControlValveControlMode.PressureControlClosedLoop,
                                    DigitalControlValveControlMode.PqClosedLoop,
                                    DigitalControlValveControlMode.PFlowControl,
                            }.Contains(digitalControlValveDeviceModel.SelectedControlMode);
                    }
                }

                // Axis valves use lists that add the axis position, axis velocity and force
                // control modes to the valve modes.
                var axisControlValveDeviceModel = DeviceModel as IAxisControlValveDeviceModel;
                if (axisControlValveDeviceModel != null)
                {
                    switch (axisControlValveDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            if (axisControlValveDeviceModel.StageType == StageType.DualStage)
                            {
                                return new AxisControlValveControlMode[]
                                {
                                    AxisControlValveControlMode.SpoolPositionOpenLoop,
                                    AxisControlValveControlMode.SpoolPositionClosedLoop,
                                    AxisControlValveControlMode.PressureControlOpenLoop,
                                    AxisControlValveControlMode.PressureControlClosedLoop,
                                    AxisControlValveControlMode.PqClosedLoop,
                                    AxisControlValveControlMode.AxisPosition,
                                    AxisControlValveControlMode.AxisVelocity,
                                    AxisControlValveControlMode.ForceControl,
                                    AxisControlValveControlMode.FlowControl,
                                    AxisControlValveControlMode.PFlowControl,
                                }.Contains(axisControlValveDeviceModel.SelectedControlMode);
                            }

                            return new AxisControlValveControlMode[]
                            {
                                    AxisControlValveControlMode.SpoolPositionClosedLoop,
                                    AxisControlValveControlMode.PressureControlOpenLoop,
                                    AxisControlValveControlMode.PressureControlClosedLoop,
                                    AxisControlValveControlMode.PqClosedLoop,
                                    AxisControlValveControlMode.AxisPosition,
                                    AxisControlValveControlMode.AxisVelocity,
                                    AxisControlValveControlMode.ForceControl,
                                    AxisControlValveControlMode.FlowControl,
                                    AxisControlValveControlMode.PFlowControl,
                            }.Contains(axisControlValveDeviceModel.SelectedControlMode);

                    }
                }

                // Reached when the device matches none of the three interfaces, or when its
                // generation is not listed.
                return false;
            }
        }

        /// <summary>
        /// Computed on every read and not gated by IsEffective. The constructor's handlers raise
        /// notifications for EffectiveInputSignalName, which wraps this property, but not for this
        /// property itself.
        /// </summary>
        public string InputSignalName
        {
            get
            {
                var radialPistonPumpDeviceModel = DeviceModel as IRadialPistonPumpDeviceModel;
                if (radialPistonPumpDeviceModel != null)
                {
                    // When the second actuator set-point conditioning block is effective, its pin
                    // 2 output becomes this block's input. For example, a SignalName of "Cond"
                    // yields "Cond|2".
                    if (radialPistonPumpDeviceModel.SecondActuatorSetPointConditionings.IsEffective)
                    {
                        return $"{radialPistonPumpDeviceModel.SecondActuatorSetPointConditionings.SignalName}|2";
                    }
                    else
                    {
                        // Otherwise the conditioning block is bypassed and its own input reference
                        // is passed through, so the reference resolves to whatever feeds that
                        // block.
                        return radialPistonPumpDeviceModel.SecondActuatorSetPointConditionings.InputSignalName;
                    }
                }

                // Pumps are tested first, so a model implementing both interfaces takes the pump
                // path.
                var valveDeviceModel = DeviceModel as IValveDeviceModel;
                if (valveDeviceModel != null)
                {
                    if (valveDeviceModel.SecondActuatorSetPointConditionings.IsEffective)
                    {
                        return $"{valveDeviceModel.SecondActuatorSetPointConditionings.SignalName}|2";
                    }
                    else
                    {
                        return valveDeviceModel.SecondActuatorSetPointConditionings.InputSignalName;
                    }
                }
                // The empty string means no input source is known for any other device kind.
                return "";
            }
        }
        /// <summary>
        /// Returns the empty string whenever the block is not effective, so consumers receive no
        /// reference at all instead of one that points at an inactive block.
        /// </summary>
        public string EffectiveInputSignalName
        {
            get
            {
                if (IsEffective == false)
                {
                    return "";
                }
                else
                {
                    return InputSignalName;
                }
            }
        }

        /// <summary>
        /// Follows the same empty-string gating on IsEffective as the input name.
        /// </summary>
        public string EffectiveOutputSignalName
        {
            get
            {
                if (IsEffective == false)
                {
                    return "";
                }
                else
                {
                    // Output pin 1 of this block. For example, it yields
                    // "PilotStageCalculation|1".
                    return $"{SignalName}|1";
                }
            }
        }
        /// <summary>
        /// Uses the same IsEffective gating as the other two Effective names.
        /// </summary>
        public string EffectiveBottomSignalName
        {           
            get
            {
                if (IsEffective == false)
                {
                    return "";
                }
                else
                {
                    // Holds two references in one string, separated by a semicolon, and each
                    // reference takes pin 2 of its named block.
                    return "LvdtConnection_splvalplt|2;LvdtConnection_pltsplval|2";
                }
            }
        }

        public string SignalName
        {
            get
            {
                // Uses the runtime type name, so a derived class would produce its own name and
                // change the output reference with it.
                return this.GetType().Name;
            }
        }

        /// <summary>
        /// Holds the parameter found under "pltsplmontyp" in the constructor. It is null when that
        /// lookup found nothing numeric, and IsConfigurable depends on it.
        /// </summary>
        public NumericDeviceParameter TypeDeviceParameter
        {
            get;
            private set;
        }

        /// <summary>
        /// Holds the parameter found under "pltsplmontim", or null when that lookup failed.
        /// </summary>
        public NumericDeviceParameter DelayTimeDeviceParameter
        {
            get;
            private set;
        }

        /// <summary>
        /// Holds the parameter found under "pltsplmonupp", or null when that lookup failed.
        /// </summary>
        public NumericDeviceParameter UpperThresholdDeviceParameter
        {
            get;
            private set;
        }

        /// <summary>
        /// Holds the parameter found under "pltsplmonlow", or null when that lookup failed.
        /// </summary>
        public NumericDeviceParameter LowerThresholdDeviceParameter
        {
            get;
            private set;
        }

        /// <summary>
        /// Holds the parameter found under "faurea[68]", or null when that lookup failed.
        /// </summary>
        public NumericDeviceParameter FaultReactionDeviceParameter
        {
            get;
            private set;
        }

        /// <summary>
        /// True only when the type parameter was found as a numeric parameter. The other four
        /// parameters are not checked, so any of them may still be null when this is true.
        /// </summary>
        public bool IsConfigurable
        {
            get
            {
                return TypeDeviceParameter != null;
            }
        }

        /// <summary>
        /// Gets the DeviceModel.
        /// </summary>
        public IHydraulicDeviceModel DeviceModel { get; }
    }
}
