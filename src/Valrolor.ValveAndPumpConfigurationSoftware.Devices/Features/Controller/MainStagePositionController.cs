/*
 * Decides whether a main-stage position feature exists and is active for a hydraulic device model,
 * and builds the signal names that connect it into a signal chain. IsExisting looks at device
 * kind, hardware generation and, for valves, stage type. IsEffective adds a check of the selected
 * control mode, and the effective signal names return an empty string unless IsEffective holds.
 * The constructor subscribes to the state machine, the device model and the model's configuration,
 * and re-raises change notifications for the derived properties so listeners re-read them. Every
 * getter computes its result on demand, and the only stored state is the device model.
 */
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;
using System.Linq;


namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller;


public class MainStagePositionController : NotifyPropertyChangedItem
{
    /// <summary>
    /// stateMachine may be null, in which case only the device model and configuration events are
    /// watched. All three handlers raise the same four property names. SignalName and
    /// InputSignalName are never announced here, so listeners only learn of them through the
    /// effective names.
    /// </summary>
    public MainStagePositionController(IHydraulicDeviceModel deviceModel, StateMachine.StateMachine? stateMachine)
    {
        DeviceModel = deviceModel;

        if (stateMachine is not null)
        {
            // Any change of CurrentState re-raises the notifications without looking at the new
            // state, because every getter recomputes its result from the model when read.
            stateMachine.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == nameof(StateMachine.StateMachine.CurrentState))
                {
                    OnPropertyChanged(nameof(IsExisting));
                    OnPropertyChanged(nameof(IsEffective));
                    OnPropertyChanged(nameof(EffectiveInputSignalName));
                    OnPropertyChanged(nameof(EffectiveOutputSignalName));
                }
            };
        }

        deviceModel.PropertyChanged += (s, a) =>
        {
            // nameof yields only the member name, so these string comparisons also match
            // same-named SelectedControlMode, HardwareGeneration and StageType changes raised by
            // valve models, not just pumps.
            if (a.PropertyName == nameof(IRadialPistonPumpDeviceModel.SelectedControlMode)
                || a.PropertyName == nameof(IRadialPistonPumpDeviceModel.HardwareGeneration)
                || a.PropertyName == nameof(IRadialPistonPumpDeviceModel.StageType))
            {
                OnPropertyChanged(nameof(IsExisting));
                OnPropertyChanged(nameof(IsEffective));
                OnPropertyChanged(nameof(EffectiveInputSignalName));
                OnPropertyChanged(nameof(EffectiveOutputSignalName));
            }
        };

        // DeviceConfiguration is read once, at construction. The handler stays attached to that
        // configuration instance even if the model later exposes a different one.
        DeviceModel.DeviceConfiguration.PropertyChanged += (s, a) =>
        {
            if (a.PropertyName == nameof(DeviceConfigurations.IDeviceConfiguration.IsExternalLVDTExisting))
            {
                OnPropertyChanged(nameof(IsExisting));
                OnPropertyChanged(nameof(IsEffective));
                OnPropertyChanged(nameof(EffectiveInputSignalName));
                OnPropertyChanged(nameof(EffectiveOutputSignalName));
            }
        };
    }

    /// <summary>
    /// Pumps in any of the four listed generations always have the feature. Digital and axis
    /// control valves in those generations have it only when StageType is DualStage. Any other kind
    /// or generation yields false. Example: an X15 axis control valve whose StageType is anything
    /// but DualStage returns false at the axis branch.
    /// </summary>
    public bool IsExisting
    {
        get
        {
            if (DeviceModel is IRadialPistonPumpDeviceModel radialPistonPump
                && radialPistonPump.HardwareGeneration
                    is HydraulicDeviceHardwareGeneration.Div
                    or HydraulicDeviceHardwareGeneration.Nvce
                    or HydraulicDeviceHardwareGeneration.X15
                    or HydraulicDeviceHardwareGeneration.Dcv4)
            {
                return true;
            }

            // Only for SecondStage
            if (DeviceModel is IDigitalControlValveDeviceModel digitalControlValve
                && digitalControlValve.HardwareGeneration
                    is HydraulicDeviceHardwareGeneration.Div
                    or HydraulicDeviceHardwareGeneration.Nvce
                    or HydraulicDeviceHardwareGeneration.X15
                    or HydraulicDeviceHardwareGeneration.Dcv4)
            {
                return digitalControlValve.StageType == StageType.DualStage;
            }

            // Only for SecondStage
            if (DeviceModel is IAxisControlValveDeviceModel axisControlValve
                && axisControlValve.HardwareGeneration
                    is HydraulicDeviceHardwareGeneration.Div
                    or HydraulicDeviceHardwareGeneration.Nvce
                    or HydraulicDeviceHardwareGeneration.X15
                    or HydraulicDeviceHardwareGeneration.Dcv4)
            {
                return axisControlValve.StageType == StageType.DualStage;
            }

            return false;
        }
    }

    public bool IsEffective
    {
        get
        {
            // IsEffective can only be true when IsExisting is. Both effective signal names depend
            // on this gate.
            if (!IsExisting)
            {
                return false;
            }

            // Radial Piston Pump earlier than Continuum SW3.7 HF2 only support this function in following control modes.
            if (DeviceModel is IRadialPistonPumpDeviceModel radialPistonPump)
            {
                // Div pumps accept one more mode than Nvce, X15 and Dcv4 pumps:
                // PressureControlOpenLoop. Example: an Nvce pump in PressureControlOpenLoop exists
                // but is not effective, so both effective signal names come back empty.
                if (radialPistonPump.HardwareGeneration == HydraulicDeviceHardwareGeneration.Div)
                {
                    return new[]{ RadialPistonPumpControlMode.StrokeRingPositionClosedLoop
                                , RadialPistonPumpControlMode.PressureControlOpenLoop
                                , RadialPistonPumpControlMode.PqClosedLoop
                                , RadialPistonPumpControlMode.SlaveMode}.Contains(radialPistonPump.SelectedControlMode);
                }

                if (radialPistonPump.HardwareGeneration is HydraulicDeviceHardwareGeneration.Nvce
                                                        or HydraulicDeviceHardwareGeneration.X15
                                                        or HydraulicDeviceHardwareGeneration.Dcv4)
                {
                    return new[]{ RadialPistonPumpControlMode.StrokeRingPositionClosedLoop
                                , RadialPistonPumpControlMode.PqClosedLoop
                                , RadialPistonPumpControlMode.SlaveMode}.Contains(radialPistonPump.SelectedControlMode);
                }
            }

            // DCV earlier than Continuum SW3.7 HF1 only support this function in following control modes.
            if (DeviceModel is IDigitalControlValveDeviceModel digitalControlValve
                && digitalControlValve.HardwareGeneration
                    is HydraulicDeviceHardwareGeneration.Div
                    or HydraulicDeviceHardwareGeneration.Nvce
                    or HydraulicDeviceHardwareGeneration.X15
                    or HydraulicDeviceHardwareGeneration.Dcv4)
            {
                // Contains is the LINQ extension over a freshly built array. The same six modes
                // apply to all four generations.
                return new[]{ DigitalControlValveControlMode.SpoolPositionClosedLoop
                            , DigitalControlValveControlMode.PressureControlOpenLoop
                            , DigitalControlValveControlMode.PressureControlClosedLoop
                            , DigitalControlValveControlMode.PqClosedLoop
                            , DigitalControlValveControlMode.FlowControl
                            , DigitalControlValveControlMode.PFlowControl}.Contains(digitalControlValve.SelectedControlMode);
            }

            // AxisControlValve earlier than Continuum SW3.7 HF1 only support this function in following control modes.
            if (DeviceModel is IAxisControlValveDeviceModel axisControlValve
                && axisControlValve.HardwareGeneration
                    is HydraulicDeviceHardwareGeneration.Div
                    or HydraulicDeviceHardwareGeneration.Nvce
                    or HydraulicDeviceHardwareGeneration.X15
                    or HydraulicDeviceHardwareGeneration.Dcv4)
            {
                // Axis control valves accept the digital-valve modes except
                // FlowControl-independent ones unchanged, and add AxisPosition, AxisVelocity and
                // ForceControl.
                return new[]{ AxisControlValveControlMode.SpoolPositionClosedLoop
                            , AxisControlValveControlMode.PressureControlOpenLoop
                            , AxisControlValveControlMode.PressureControlClosedLoop
                            , AxisControlValveControlMode.PqClosedLoop
                            , AxisControlValveControlMode.AxisPosition
                            , AxisControlValveControlMode.AxisVelocity
                            , AxisControlValveControlMode.ForceControl
                            , AxisControlValveControlMode.FlowControl
                            , AxisControlValveControlMode.PFlowControl}.Contains(axisControlValve.SelectedControlMode);
            }

            return false;
        }
    }

    /// <summary>
    /// The upstream source is the position control deviation monitoring feature. When that feature
    /// is effective, its own output name with |2 is used; otherwise its InputSignalName is used,
    /// which walks further up the chain. The pump test comes first, and device kinds that are
    /// neither pump nor IValveDeviceModel get an empty string. This getter is not gated by
    /// IsEffective.
    /// </summary>
    public string InputSignalName
    {
        get
        {
            // (MainStagePositionControlDeviationMonitoring|2 or MainStagePositionControlDeviationMonitoring)
            if (DeviceModel is IRadialPistonPumpDeviceModel radialPistonPump)
            {
                return radialPistonPump.Controller.PositionControlDeviationMonitoring.IsEffective
                    ? $"{radialPistonPump.Controller.PositionControlDeviationMonitoring.SignalName}|2"
                    : radialPistonPump.Controller.PositionControlDeviationMonitoring.InputSignalName;
            }

            // (MainStagePositionControlDeviationMonitoring|2 or MainStagePositionControlDeviationMonitoring)
            if (DeviceModel is IValveDeviceModel valve)
            {
                return valve.Controller.PositionControlDeviationMonitoring.IsEffective
                    ? $"{valve.Controller.PositionControlDeviationMonitoring.SignalName}|2"
                    : valve.Controller.PositionControlDeviationMonitoring.InputSignalName;
            }

            return "";
        }
    }

    public string EffectiveInputSignalName
    {
        get
        {
            if (!IsEffective)
            {
                return "";
            }

            return InputSignalName;
        }
    }

    public string EffectiveOutputSignalName
    {
        get
        {
            if (!IsEffective)
            {
                return "";
            }

            // SignalName is the runtime type name. For this class the result is
            // "MainStagePositionController|1".
            return $"{SignalName}|1";
        }
    }

    public string SignalName
    {
        get
        {
            // GetType() returns the runtime type, so a derived class would report its own name
            // here and in the output signal name.
            return GetType().Name;
        }
    }

    public IHydraulicDeviceModel DeviceModel { get; }
}
