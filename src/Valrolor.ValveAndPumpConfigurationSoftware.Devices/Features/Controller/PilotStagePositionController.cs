/*
 * Decides whether the pilot-stage position controller is present and active for one hydraulic
 * device model, and places its signal names in the controller chain. IsExisting depends only on
 * the device kind and hardware generation. IsEffective narrows it by the selected control mode
 * and, for valves, by the stage type. InputSignalName walks back through the model's Controller to
 * PilotStageCalculation or PositionControlDeviationMonitoring. It takes that block's pin 2 when
 * the block is effective, and otherwise reuses the block's own input. Three constructor handlers
 * raise the same five derived properties again when the state machine, the device model or its
 * configuration changes.
 */
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Sensors;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;
using System;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller
{
    /// <summary>
    /// Defines the <see cref="PilotStagePositionController" />.
    /// </summary>
    public class PilotStagePositionController : NotifyPropertyChangedItem
    {
        /// <summary>
        /// Builds the pilot-stage position controller for one device model. deviceModel and its
        /// DeviceConfiguration must be non-null, while stateMachine is optional.
        /// </summary>
        public PilotStagePositionController(IHydraulicDeviceModel deviceModel, StateMachine.StateMachine stateMachine)
        {
            // This is set first because the configuration handler below reaches the configuration
            // through this property rather than through the argument.
            DeviceModel = deviceModel;

            // A null state machine only removes the CurrentState notifications. None of the
            // getters reads the state machine, so their values are unaffected.
            if (stateMachine != null)
            {
                // Nothing in this class removes this handler, so the state machine's event keeps
                // this controller reachable for as long as the state machine lives.
                stateMachine.PropertyChanged += (s, a) =>
                {
                    // Only CurrentState is handled. Any other state-machine property change is
                    // ignored.
                    if (a.PropertyName == nameof(StateMachine.StateMachine.CurrentState))
                    {
                        // These five properties form one list that is shared by all three
                        // handlers, so a new derived property must be added to each of them.
                        OnPropertyChanged(nameof(IsExisting));
                        OnPropertyChanged(nameof(IsEffective));
                        OnPropertyChanged(nameof(EffectiveInputSignalName));
                        OnPropertyChanged(nameof(EffectiveOutputSignalName));
                        OnPropertyChanged(nameof(EffectiveSignalName));
                    }
                };
            }

            // This subscription has no null check, so a null deviceModel throws here. Only the
            // property-name string is compared, so the SelectedControlMode taken from the axis
            // valve interface also matches the pump's and the digital valve's properties of that
            // name.
            deviceModel.PropertyChanged += (s, a) =>
            {
                // HardwareGeneration decides IsExisting. StageType and SelectedControlMode choose
                // the mode list in IsEffective and, for valves, the upstream block that
                // InputSignalName reads.
                if (a.PropertyName == nameof(IAxisControlValveDeviceModel.SelectedControlMode) ||
                    a.PropertyName == nameof(IHydraulicDeviceModel.HardwareGeneration) ||
                    a.PropertyName == nameof(IHydraulicDeviceModel.StageType))
                {
                    OnPropertyChanged(nameof(IsExisting));
                    OnPropertyChanged(nameof(IsEffective));
                    OnPropertyChanged(nameof(EffectiveInputSignalName));
                    OnPropertyChanged(nameof(EffectiveOutputSignalName));
                    OnPropertyChanged(nameof(EffectiveSignalName));
                }
            };

            // Only the internal LVDT flag is observed here, unlike PilotStageCalculation, which
            // also watches the external one. Because IsEffective reaches no LVDT flag, this
            // handler only re-raises values that are otherwise unchanged.
            DeviceModel.DeviceConfiguration.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == nameof(DeviceConfigurations.IDeviceConfiguration.IsInternalLVDTExisting))
                {
                    // These are the same five notifications as in the other two handlers, raised
                    // in the same order.
                    OnPropertyChanged(nameof(IsExisting));
                    OnPropertyChanged(nameof(IsEffective));
                    OnPropertyChanged(nameof(EffectiveInputSignalName));
                    OnPropertyChanged(nameof(EffectiveOutputSignalName));
                    OnPropertyChanged(nameof(EffectiveSignalName));
                }
            };
        }

        /// <summary>
        /// Gets a value indicating whether Exists.
        /// </summary>
        public bool IsExisting
        {
            get
            {
                // For all three device kinds this block exists on every listed generation, with no
                // check of LVDT or stage type. Unlisted generations give false.
                var radialPistonPumpDeviceModel = DeviceModel as IRadialPistonPumpDeviceModel;
                // A pump of an unlisted generation falls through to the valve casts instead of
                // returning false here.
                if (radialPistonPumpDeviceModel != null)
                {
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
                        case HydraulicDeviceHardwareGeneration.Div:
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            return true;
                    }
                }

                var axisControlValveDeviceModel = DeviceModel as IAxisControlValveDeviceModel;
                if (axisControlValveDeviceModel != null)
                {
                    switch (axisControlValveDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            return true;
                    }
                }

                // Example: a digital valve on Nvce returns true at its switch, whatever its stage
                // type. Only a model of none of the three kinds, or of an unlisted generation,
                // gets here.
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether Effective.
        /// </summary>
        public bool IsEffective
        {
            get
            {
                // Every false from IsExisting therefore empties the input and output names and
                // makes EffectiveSignalName return "IGNORE".
                if (IsExisting == false)
                {
                    return false;
                }

                var radialPistonPumpDeviceModel = DeviceModel as IRadialPistonPumpDeviceModel;
                if (radialPistonPumpDeviceModel != null)
                {
                    switch (radialPistonPumpDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            // For a pump the list does not depend on stage type. It holds the two
                            // stroke-ring modes, the two pressure modes, PqClosedLoop and
                            // SlaveMode. Example: a pump on X15 in SlaveMode is effective, and one
                            // in any other mode is not.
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
                            // Only a DualStage valve also accepts SpoolPositionOpenLoop. Every
                            // other stage type uses the shorter list below. Example: a PilotStage
                            // digital valve in SpoolPositionOpenLoop exists but is not effective.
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

                            // Unlike PilotStageCalculation, the digital valve single-stage list
                            // here keeps FlowControl and drops only SpoolPositionOpenLoop.
                            return new DigitalControlValveControlMode[]
                            {
                                    DigitalControlValveControlMode.SpoolPositionClosedLoop,
                                    DigitalControlValveControlMode.PressureControlOpenLoop,
                                    DigitalControlValveControlMode.PressureControlClosedLoop,
                                    DigitalControlValveControlMode.PqClosedLoop,
                                    DigitalControlValveControlMode.FlowControl,
                                    DigitalControlValveControlMode.PFlowControl,
                            }.Contains(digitalControlValveDeviceModel.SelectedControlMode);
                    }
                }

                var axisControlValveDeviceModel = DeviceModel as IAxisControlValveDeviceModel;
                if (axisControlValveDeviceModel != null)
                {
                    switch (axisControlValveDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            // As for the digital valve, DualStage adds SpoolPositionOpenLoop. Both
                            // axis lists also hold AxisPosition, AxisVelocity and ForceControl.
                            // The order within the list does not affect Contains.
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
                                    AxisControlValveControlMode.PFlowControl,
                                    AxisControlValveControlMode.FlowControl,
                                }.Contains(axisControlValveDeviceModel.SelectedControlMode);
                            }

                            // This list of nine modes serves every axis valve that is not
                            // DualStage. With SpoolPositionOpenLoop selected, such a valve yields
                            // false.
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

                return false;
            }
        }

        /// <summary>
        /// Takes its input from the upstream block that is active. If a stage is inactive, its own
        /// input name is reused, so the chain bypasses it.
        /// </summary>
        public string InputSignalName
        {
            get
            {
                // The pump is tested before IValveDeviceModel, so a model that implements both
                // interfaces takes the pump path.
                var radialPistonPumpDeviceModel = DeviceModel as IRadialPistonPumpDeviceModel;
                if (radialPistonPumpDeviceModel != null)
                {
                    // Reading this property also evaluates PilotStageCalculation through
                    // Controller. Controller and PilotStageCalculation must therefore be set
                    // before this is read.
                    if (radialPistonPumpDeviceModel.Controller.PilotStageCalculation.IsEffective)
                    {
                        // Uses pin 2 of the effective upstream block. Example: an effective
                        // PilotStageCalculation gives "PilotStageCalculation|2", because its
                        // SignalName is its runtime type name.
                        return $"{radialPistonPumpDeviceModel.Controller.PilotStageCalculation.SignalName}|2";
                    }
                    else
                    {
                        // Skips the inactive calculation by reusing its own input, which in turn
                        // resolves from the second actuator set-point conditioning. One read can
                        // therefore step past several inactive stages.
                        return radialPistonPumpDeviceModel.Controller.PilotStageCalculation.InputSignalName;
                    }
                }

                // Any non-pump model implementing IValveDeviceModel arrives here. Its generation
                // and stage type are read through this interface, not through the digital or axis
                // interfaces used by IsExisting.
                var valveDeviceModel = DeviceModel as IValveDeviceModel;
                if (valveDeviceModel != null)
                {
                    // On Div the input always comes from the pilot-stage calculation. On other
                    // generations a PilotStage device takes it from the position control deviation
                    // monitoring instead.
                    switch(valveDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                            if (valveDeviceModel.Controller.PilotStageCalculation.IsEffective)
                            {
                                return $"{valveDeviceModel.Controller.PilotStageCalculation.SignalName}|2";
                            }
                            else
                            {
                                return valveDeviceModel.Controller.PilotStageCalculation.InputSignalName;
                            }

                        // Every generation other than Div chooses the upstream block by stage
                        // type, including generations that IsExisting does not list.
                        default:
                            switch (valveDeviceModel.StageType)
                            {
                                // Example: a PilotStage valve on Nvce whose deviation monitoring
                                // is effective gets that block's SignalName followed by "|2". If
                                // that block is inactive, the valve gets the block's own input
                                // name instead.
                                case StageType.PilotStage:
                                    if (valveDeviceModel.Controller.PositionControlDeviationMonitoring.IsEffective)
                                    {
                                        return $"{valveDeviceModel.Controller.PositionControlDeviationMonitoring.SignalName}|2";
                                    }
                                    else
                                    {
                                        return valveDeviceModel.Controller.PositionControlDeviationMonitoring.InputSignalName;
                                    }

                                // Every stage type other than PilotStage, DualStage included,
                                // chains from the pilot-stage calculation, as on Div.
                                default:
                                    if (valveDeviceModel.Controller.PilotStageCalculation.IsEffective)
                                    {
                                        return $"{valveDeviceModel.Controller.PilotStageCalculation.SignalName}|2";
                                    }
                                    else
                                    {
                                        return valveDeviceModel.Controller.PilotStageCalculation.InputSignalName;
                                    }
                            }
                    }
                }

                // Models that are neither pumps nor valves have no upstream connection and get an
                // empty string.
                return "";
            }
        }
        /// <summary>
        /// An inactive controller exposes no input, even though InputSignalName would still resolve
        /// one. For an active controller, each read walks the upstream chain again, because nothing
        /// is cached.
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
        /// This is output pin 1 of this controller, for example "PilotStagePositionController|1",
        /// or an empty string while inactive. InputSignalName, by contrast, addresses pin 2 of
        /// upstream blocks.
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
                    return $"{SignalName}|1";
                }
            }
        }

        public string SignalName
        {
            get
            {
                // The runtime type name is used, so a subclass gets its own name, and the output
                // and effective names built from it change with it.
                return this.GetType().Name;
            }
        }

        /// <summary>
        /// Unlike the empty strings used elsewhere, an inactive controller reports the literal
        /// "IGNORE" as its name.
        /// </summary>
        public string EffectiveSignalName
        {
            get
            {
                if (IsEffective == false)
                {
                    // Callers must compare with "IGNORE", not with an empty string, to detect an
                    // inactive controller through this property.
                    return "IGNORE";
                }
                else
                {
                    // While active, this equals SignalName, so it matches the prefix of
                    // EffectiveOutputSignalName.
                    return SignalName;
                }
            }
        }

        /// <summary>
        /// Gets the DeviceModel.
        /// </summary>
        public IHydraulicDeviceModel DeviceModel { get; }
    }
}
