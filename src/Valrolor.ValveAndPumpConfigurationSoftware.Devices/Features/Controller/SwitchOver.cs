/*
 * Models a switch-over feature for a hydraulic device model and produces the signal names for its
 * top, center, bottom and wrap inputs and for its output. IsExisting checks only device kind and
 * hardware generation. IsEffective narrows that by control mode, and most effective input names
 * gate on it and append a fixed suffix per input. The raw input-name getters pick an upstream
 * feature by device kind and control mode: when that feature is effective they use its output name
 * with |2, otherwise its own input name. ValueDeviceParameter looks up a numeric device parameter
 * by generation, kind and stage type. The constructor re-raises change notifications when the
 * state machine's state or the model's mode, generation or stage type changes.
 */
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;
using System.Linq;


namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller;


public class SwitchOver : NotifyPropertyChangedItem
{
    /// <summary>
    /// stateMachine may be null, in which case only device model changes are watched. No
    /// configuration events are subscribed.
    /// </summary>
    public SwitchOver(IHydraulicDeviceModel deviceModel, StateMachine.StateMachine? stateMachine)
    {
        DeviceModel = deviceModel;

        if (stateMachine is not null)
        {
            stateMachine.PropertyChanged += (s, a) =>
            {
                // The state-machine handler announces the same effective names as the model
                // handler, except ValueDeviceParameter, which only the model handler raises.
                if (a.PropertyName == nameof(StateMachine.StateMachine.CurrentState))
                {
                    OnPropertyChanged(nameof(IsExisting));
                    OnPropertyChanged(nameof(IsEffective));
                    OnPropertyChanged(nameof(EffectiveTopInputSignalName));
                    OnPropertyChanged(nameof(EffectiveCenterInputSignalName));
                    OnPropertyChanged(nameof(EffectiveBottomInputSignalName));
                    OnPropertyChanged(nameof(EffectiveWrapInputSignalName));
                    OnPropertyChanged(nameof(EffectiveOutputSignalName));
                }
            };
        }

        deviceModel.PropertyChanged += (s, a) =>
        {
            // nameof yields only the member name, so these string comparisons also catch
            // same-named changes raised by valve models.
            if (a.PropertyName == nameof(IRadialPistonPumpDeviceModel.SelectedControlMode)
                || a.PropertyName == nameof(IRadialPistonPumpDeviceModel.HardwareGeneration)
                || a.PropertyName == nameof(IRadialPistonPumpDeviceModel.StageType))
            {
                OnPropertyChanged(nameof(IsExisting));
                OnPropertyChanged(nameof(IsEffective));
                OnPropertyChanged(nameof(EffectiveTopInputSignalName));
                OnPropertyChanged(nameof(EffectiveCenterInputSignalName));
                OnPropertyChanged(nameof(EffectiveBottomInputSignalName));
                OnPropertyChanged(nameof(EffectiveWrapInputSignalName));
                OnPropertyChanged(nameof(EffectiveOutputSignalName));
                OnPropertyChanged(nameof(ValueDeviceParameter));
            }
        };
    }

    /// <summary>
    /// True for pumps, digital control valves and axis control valves in any of the four listed
    /// generations, regardless of stage type or control mode. Every other model gives false.
    /// </summary>
    public bool IsExisting
    {
        get
        {
            // Radial Piston Pump earlier than Continuum SW3.7 HF1 do not support this function.
            if (DeviceModel is IRadialPistonPumpDeviceModel radialPistonPump
                && radialPistonPump.HardwareGeneration
                    is HydraulicDeviceHardwareGeneration.Div
                    or HydraulicDeviceHardwareGeneration.Nvce
                    or HydraulicDeviceHardwareGeneration.X15
                    or HydraulicDeviceHardwareGeneration.Dcv4)
            {
                return true;
            }

            // DCV earlier than Continuum SW3.7 HF1 do not support this function.
            if (DeviceModel is IDigitalControlValveDeviceModel digitalControlValve
                && digitalControlValve.HardwareGeneration
                    is HydraulicDeviceHardwareGeneration.Div
                    or HydraulicDeviceHardwareGeneration.Nvce
                    or HydraulicDeviceHardwareGeneration.X15
                    or HydraulicDeviceHardwareGeneration.Dcv4)
            {
                return true;
            }

            // AxisControlValve earlier than Continuum SW3.7 HF1 do not support this function.
            if (DeviceModel is IAxisControlValveDeviceModel axisControlValve
                && axisControlValve.HardwareGeneration
                    is HydraulicDeviceHardwareGeneration.Div
                    or HydraulicDeviceHardwareGeneration.Nvce
                    or HydraulicDeviceHardwareGeneration.X15
                    or HydraulicDeviceHardwareGeneration.Dcv4)
            {
                return true;
            }

            return false;
        }
    }

    public bool IsEffective
    {
        get
        {
            // All effective input names except the wrap name return an empty string once this gate
            // fails.
            if (!IsExisting)
            {
                return false;
            }

            // Radial Piston Pump earlier than Continuum SW3.7 HF2 only support this function in following control modes.
            if (DeviceModel is IRadialPistonPumpDeviceModel radialPistonPump)
            {
                // Div pumps also accept PressureControlOpenLoop. Nvce, X15 and Dcv4 pumps are
                // limited to StrokeRingPositionClosedLoop, PressureControlClosedLoop and
                // PqClosedLoop.
                if (radialPistonPump.HardwareGeneration == HydraulicDeviceHardwareGeneration.Div)
                {
                    return new[]{ RadialPistonPumpControlMode.StrokeRingPositionClosedLoop
                                , RadialPistonPumpControlMode.PressureControlOpenLoop
                                , RadialPistonPumpControlMode.PressureControlClosedLoop
                                , RadialPistonPumpControlMode.PqClosedLoop}.Contains(radialPistonPump.SelectedControlMode);
                }

                if (radialPistonPump.HardwareGeneration is HydraulicDeviceHardwareGeneration.Nvce
                                                        or HydraulicDeviceHardwareGeneration.X15
                                                        or HydraulicDeviceHardwareGeneration.Dcv4)
                {
                    return new[]{ RadialPistonPumpControlMode.StrokeRingPositionClosedLoop
                                , RadialPistonPumpControlMode.PressureControlClosedLoop
                                , RadialPistonPumpControlMode.PqClosedLoop}.Contains(radialPistonPump.SelectedControlMode);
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
                // Both valve kinds are effective only in PqClosedLoop or PFlowControl, for all
                // four generations. Example: a Dcv4 digital control valve in FlowControl exists
                // but is not effective, so the effective top, center and bottom names come back
                // empty.
                return new[]{ DigitalControlValveControlMode.PqClosedLoop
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
                return new[]{ AxisControlValveControlMode.PqClosedLoop
                            , AxisControlValveControlMode.PFlowControl}.Contains(axisControlValve.SelectedControlMode);
            }

            return false;
        }
    }

    public string TopInputSignalName
    {
        get
        {
            // (RadialPistonPumpController_MainStageCalculation|2 or RadialPistonPumpController_MainStageCalculation)
            if (DeviceModel is IRadialPistonPumpDeviceModel radialPistonPump
                && (radialPistonPump.SelectedControlMode == RadialPistonPumpControlMode.StrokeRingPositionClosedLoop
                    || (radialPistonPump.SelectedControlMode == RadialPistonPumpControlMode.PressureControlOpenLoop
                        && radialPistonPump.HardwareGeneration == HydraulicDeviceHardwareGeneration.Div)
                    || radialPistonPump.SelectedControlMode == RadialPistonPumpControlMode.PqClosedLoop
                    || radialPistonPump.SelectedControlMode == RadialPistonPumpControlMode.SlaveMode))
            {
                return radialPistonPump.RadialPistonPumpController.MainStageCalculation.IsEffective
                    ? $"{radialPistonPump.RadialPistonPumpController.MainStageCalculation.SignalName}|2"
                    : radialPistonPump.RadialPistonPumpController.MainStageCalculation.InputSignalName;
            }

            // (PCFC_OUT|2 or PosSpoolset|2 or PosSpoolset_01)
            if (DeviceModel is IValveDeviceModel valve)
            {
                // For valves the pressure-compensated flow controller wins whenever it exists,
                // even when it is not effective; in that case its InputSignalName passes straight
                // through. Only when that controller does not exist do the position set point
                // conditionings supply the name.
                if (valve.ValveController.PressureCompensatedFlowController.IsExisting)
                {
                    return valve.ValveController.PressureCompensatedFlowController.IsEffective
                        ? $"{valve.ValveController.PressureCompensatedFlowController.SignalName}|2"
                        : valve.ValveController.PressureCompensatedFlowController.InputSignalName;
                }

                return valve.PositionSetPointConditionings.IsEffective
                    ? $"{valve.PositionSetPointConditionings.SignalName}|2"
                    : valve.PositionSetPointConditionings.InputSignalName;
            }

            return "";
        }
    }

    public string EffectiveTopInputSignalName
    {
        get
        {
            if (!IsEffective)
            {
                return "";
            }

            var topInputSignalName = TopInputSignalName;
            // Example: a top input of "A|2" becomes "A|2|7". An empty top input still yields "|7",
            // because the suffix is appended unconditionally.
            return topInputSignalName + "|7";
        }
    }

    public string CenterInputSignalName
    {
        get
        {
            // (radialPistonPump.PLTLimitingOut|2) or (Null)
            if (DeviceModel is IRadialPistonPumpDeviceModel radialPistonPump
                && (radialPistonPump.SelectedControlMode == RadialPistonPumpControlMode.StrokeRingPositionClosedLoop
                    || (radialPistonPump.SelectedControlMode == RadialPistonPumpControlMode.PressureControlOpenLoop
                        && radialPistonPump.HardwareGeneration == HydraulicDeviceHardwareGeneration.Div)
                    || radialPistonPump.SelectedControlMode == RadialPistonPumpControlMode.PressureControlClosedLoop
                    || radialPistonPump.SelectedControlMode == RadialPistonPumpControlMode.PqClosedLoop))
            {
                // PowerLimitation may be null, and ?.IsEffective ?? false turns a missing feature
                // into the empty branch. Only an effective power limitation contributes a name.
                // Unlike the other inputs, there is no fallback to its input name.
                return radialPistonPump.RadialPistonPumpController.PowerLimitation?.IsEffective ?? false
                    ? $"{radialPistonPump.RadialPistonPumpController.PowerLimitation.SignalName}|2"
                    : "";
            }

            // Both branches yield an empty string, so valves and all other models have no center
            // input.
            return DeviceModel is IValveDeviceModel valve
                ? ""
                : "";
        }
    }

    public string EffectiveCenterInputSignalName
    {
        get
        {
            if (!IsEffective)
            {
                return "";
            }

            var secondInputSignalName = CenterInputSignalName;
            // The |14 suffix is appended even when the center input is empty, giving just "|14".
            return secondInputSignalName + "|14";
        }
    }

    public string BottomInputSignalName
    {
        get
        {
            // (PCC_BOTTOMOUT|2 or PCC_BOTTOMOUT)
            if (DeviceModel is IRadialPistonPumpDeviceModel radialPistonPump
                && (radialPistonPump.SelectedControlMode == RadialPistonPumpControlMode.PressureControlClosedLoop
                    || radialPistonPump.SelectedControlMode == RadialPistonPumpControlMode.PqClosedLoop))
            {
                return radialPistonPump.Controller.PressureParameterSets.IsEffective
                    ? $"{radialPistonPump.Controller.PressureParameterSets.SignalName}|2"
                    : radialPistonPump.Controller.PressureParameterSets.InputSignalName;
            }

            // (PCC_BOTTOMOUT|2 or PCC_BOTTOMOUT)
            return DeviceModel is IValveDeviceModel valve
                ? valve.Controller.PressureParameterSets.IsEffective
                    ? $"{valve.Controller.PressureParameterSets.SignalName}|2"
                    : valve.Controller.PressureParameterSets.InputSignalName
                : "";
        }
    }

    public string EffectiveBottomInputSignalName
    {
        get
        {
            if (!IsEffective)
            {
                return "";
            }

            var bottomInputSignalName = BottomInputSignalName;
            // As with the top and center inputs, the |6 suffix is added even to an empty bottom
            // name.
            return bottomInputSignalName + "|6";
        }
    }

    /// <summary>
    /// Pumps always take MainStageCalculation, with no mode check. Digital and axis control valves
    /// are routed by mode, tested in order: position modes go to the position set point
    /// conditionings, pressure modes to the pressure parameter sets, and FlowControl to the flow
    /// controller. Modes matched by none of these tests, such as PqClosedLoop or PFlowControl, end
    /// at the empty string.
    /// </summary>
    public string WrapInputSignalName
    {
        get
        {
            // (RadialPistonPumpController_MainStageCalculation|2 or RadialPistonPumpController_MainStageCalculation)
            if (DeviceModel is IRadialPistonPumpDeviceModel radialPistonPump)
            {
                return radialPistonPump.RadialPistonPumpController.MainStageCalculation.IsEffective
                    ? $"{radialPistonPump.RadialPistonPumpController.MainStageCalculation.SignalName}|2"
                    : radialPistonPump.RadialPistonPumpController.MainStageCalculation.InputSignalName;
            }

            if (DeviceModel is IDigitalControlValveDeviceModel digitalControlValve)
            {
                // (PosSpoolset|2 or PosSpoolset_01)
                if (digitalControlValve.SelectedControlMode is DigitalControlValveControlMode.SpoolPositionOpenLoop
                                                            or DigitalControlValveControlMode.SpoolPositionClosedLoop
                    || (digitalControlValve.HardwareGeneration is HydraulicDeviceHardwareGeneration.Div
                        && digitalControlValve.SelectedControlMode is DigitalControlValveControlMode.PressureControlOpenLoop))
                {
                    return digitalControlValve.PositionSetPointConditionings.IsEffective
                        ? $"{digitalControlValve.PositionSetPointConditionings.SignalName}|2"
                        : digitalControlValve.PositionSetPointConditionings.InputSignalName;
                }

                // (PCC_BOTTOMOUT|2 or PCC_BOTTOMOUT)
                if (digitalControlValve.SelectedControlMode is DigitalControlValveControlMode.PressureControlOpenLoop
                                                            or DigitalControlValveControlMode.PressureControlClosedLoop)
                {
                    return digitalControlValve.Controller.PressureParameterSets.IsEffective
                        ? $"{digitalControlValve.Controller.PressureParameterSets.SignalName}|2"
                        : digitalControlValve.Controller.PressureParameterSets.InputSignalName;
                }

                // (PCFC_OUT|2 or PCFC_OUT)
                if (digitalControlValve.SelectedControlMode is DigitalControlValveControlMode.FlowControl)
                {
                    return digitalControlValve.ValveController.PressureCompensatedFlowController.IsEffective
                        ? $"{digitalControlValve.ValveController.PressureCompensatedFlowController.SignalName}|2"
                        : digitalControlValve.ValveController.PressureCompensatedFlowController.InputSignalName;
                }
            }

            if (DeviceModel is IAxisControlValveDeviceModel axisControlValve)
            {
                // (PosSpoolset|2 or PosSpoolset_01)
                if (axisControlValve.SelectedControlMode is AxisControlValveControlMode.SpoolPositionOpenLoop
                                                            or AxisControlValveControlMode.SpoolPositionClosedLoop
                                                            or AxisControlValveControlMode.AxisPosition
                                                            or AxisControlValveControlMode.AxisVelocity
                    || (axisControlValve.HardwareGeneration is HydraulicDeviceHardwareGeneration.Div
                        && axisControlValve.SelectedControlMode is AxisControlValveControlMode.PressureControlOpenLoop))
                {
                    return axisControlValve.PositionSetPointConditionings.IsEffective
                        ? $"{axisControlValve.PositionSetPointConditionings.SignalName}|2"
                        : axisControlValve.PositionSetPointConditionings.InputSignalName;
                }

                // (PCC_BOTTOMOUT|2 or PCC_BOTTOMOUT)
                if (axisControlValve.SelectedControlMode is AxisControlValveControlMode.PressureControlOpenLoop
                                                            or AxisControlValveControlMode.PressureControlClosedLoop
                                                            or AxisControlValveControlMode.ForceControl)
                {
                    return axisControlValve.Controller.PressureParameterSets.IsEffective
                        ? $"{axisControlValve.Controller.PressureParameterSets.SignalName}|2"
                        : axisControlValve.Controller.PressureParameterSets.InputSignalName;
                }

                // (PCFC_OUT|2 or PCFC_OUT)
                if (axisControlValve.SelectedControlMode is AxisControlValveControlMode.FlowControl)
                {
                    return axisControlValve.ValveController.PressureCompensatedFlowController.IsEffective
                        ? $"{axisControlValve.ValveController.PressureCompensatedFlowController.SignalName}|2"
                        : axisControlValve.ValveController.PressureCompensatedFlowController.InputSignalName;
                }
            }

            return "";
        }
    }

    public string EffectiveWrapInputSignalName
    {
        get
        {
            // When IsEffective holds, the result is a fixed switch-over output name chosen by
            // device kind and mode, or empty when none matches, and WrapInputSignalName is not
            // read. When IsEffective is false, the getter returns WrapInputSignalName with |40
            // appended. Example: a Dcv4 digital control valve in SpoolPositionClosedLoop is not
            // effective, so the result is the position set point conditionings' name followed by
            // |40.
            if (IsEffective)
            {
                // IsEffective admits PressureControlOpenLoop only for Div pumps, so that entry of
                // the list can match only on Div.
                if (DeviceModel is IRadialPistonPumpDeviceModel radialPistonPump
                    && (radialPistonPump.SelectedControlMode == RadialPistonPumpControlMode.PqClosedLoop
                        || radialPistonPump.SelectedControlMode == RadialPistonPumpControlMode.PressureControlOpenLoop
                        || radialPistonPump.SelectedControlMode == RadialPistonPumpControlMode.PressureControlClosedLoop
                        || radialPistonPump.SelectedControlMode == RadialPistonPumpControlMode.StrokeRingPositionClosedLoop))
                {
                    return $"AlternativeRadialPistonPumpSwitchOverOut|2";
                }

                // (AlternativeValveSwitchOverOut|2)
                if (DeviceModel is IDigitalControlValveDeviceModel digitalControlValve
                    && (digitalControlValve.SelectedControlMode == DigitalControlValveControlMode.PqClosedLoop
                        || digitalControlValve.SelectedControlMode == DigitalControlValveControlMode.PFlowControl))
                {
                    return $"AlternativeValveSwitchOverOut|2";
                }

                // (AlternativeValveSwitchOverOut|2)
                if (DeviceModel is IAxisControlValveDeviceModel axisControlValve
                    && (axisControlValve.SelectedControlMode == AxisControlValveControlMode.PqClosedLoop
                        || axisControlValve.SelectedControlMode == AxisControlValveControlMode.PFlowControl))
                {
                    return $"AlternativeValveSwitchOverOut|2";
                }

                return "";
            }

            var wrapInputSignalName = WrapInputSignalName;
            return wrapInputSignalName + "|40";
        }
    }

    public string EffectiveOutputSignalName
    {
        get
        {
            // Unlike the input names, this output name is not gated by IsEffective. It is always
            // the runtime type name followed by |1, for example "SwitchOver|1".
            return $"{SignalName}|1";
        }
    }

    public string SignalName
    {
        get
        {
            // GetType() returns the runtime type, so a derived class changes this name, the output
            // name and WrapSignalName.
            return GetType().Name;
        }
    }

    public string WrapSignalName
    {
        get
        {
            // For this class the result is "SwitchOver_wrap".
            return GetType().Name + "_wrap";
        }
    }

    public IHydraulicDeviceModel DeviceModel { get; }

    /// <summary>
    /// Generation is tested first. A case that returns decides the result outright, even when the
    /// lookup gives null. A case that breaks falls to two shared keys, tried in order. Each "as"
    /// cast turns a found parameter of a non-numeric type into null.
    /// </summary>
    public NumericDeviceParameter? ValueDeviceParameter
    {
        get
        {
            switch (DeviceModel.HardwareGeneration)
            {
                case HydraulicDeviceHardwareGeneration.Div:
                    // Div dual-stage digital control valves get no parameter at all. Every other
                    // Div model uses the shared fallback keys.
                    if (DeviceModel is IDigitalControlValveDeviceModel digitalControlValve
                        && digitalControlValve.StageType == StageType.DualStage)
                    {
                        return null;
                    }
                    break;

                case HydraulicDeviceHardwareGeneration.Nvce:
                    // An Nvce valve or pump returns its own lookup directly, without trying the
                    // fallback keys. Other Nvce models break to the fallback.
                    if (DeviceModel is IValveDeviceModel)
                    {
                        return DeviceModel.DeviceShell.DeviceParameterList.Find("swictlout") as NumericDeviceParameter;
                    }
                    else if (DeviceModel is IRadialPistonPumpDeviceModel)
                    {
                        return DeviceModel.DeviceShell.DeviceParameterList.Find("pltsplset") as NumericDeviceParameter;
                    }
                    break;

                case HydraulicDeviceHardwareGeneration.X15:
                case HydraulicDeviceHardwareGeneration.Dcv4:
                    // X15 and Dcv4 share one rule: dual-stage models of any kind use one key, and
                    // the rest fall through to the fallback.
                    if (DeviceModel.StageType == StageType.DualStage)
                    {
                        return DeviceModel.DeviceShell.DeviceParameterList.Find("stgspldem") as NumericDeviceParameter;
                    }
                    break;
            }

            // The first key that resolves to a NumericDeviceParameter wins. When neither resolves,
            // the result is null.
            return DeviceModel.DeviceShell.DeviceParameterList.Find("pltspldem") as NumericDeviceParameter                   // Eliga
                ?? DeviceModel.DeviceShell.DeviceParameterList.Find("spldemplt") as NumericDeviceParameter
                ?? null;                                                // AxialPiston
        }
    }
}
