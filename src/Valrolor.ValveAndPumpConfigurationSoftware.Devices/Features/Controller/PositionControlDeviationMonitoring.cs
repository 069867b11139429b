/*
 * Works out whether spool position deviation monitoring is present and in force. It decides from
 * the device model's type, hardware generation, stage type, selected control mode and LVDT
 * configuration, and from that derives the signal names a diagram uses to wire and label the
 * block. The constructor subscribes to the state machine, the model and the device configuration,
 * and re-raises the derived properties whenever a relevant input changes, since none of them is
 * cached. It also looks up the type, delay, threshold and fault reaction parameters for editing.
 * It watches one fault status word whose bit drives IsErrorActive, and that word is the only entry
 * handed to parameter monitoring.
 */
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller
{
    /// <summary>
    /// Decides whether spool position deviation monitoring exists and applies for the device type,
    /// hardware generation, stage type and control mode, gives the signal names used to draw it,
    /// and reports the fault bit from "fausts[2]".
    /// </summary>
    public class PositionControlDeviationMonitoring : NotifyPropertyChangedItem, IDeviceParameterMonitorItem
    {
        /// <summary>
        /// Filled once in the constructor with the fault word; the interface property below returns
        /// this field itself, not a copy.
        /// </summary>
        private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();

        /// <summary>
        /// Backing field for IsErrorActive; it stays false until updateFaultStates has read a fault
        /// word that has bit 3 set.
        /// </summary>
        private bool _isErrorActive;
        /// <summary>
        /// Kept so updateFaultStates can read the word's value. It is null on devices without the
        /// word, and IsErrorActive then stays false for the object's lifetime.
        /// </summary>
        private readonly IntegerDeviceParameter _fausts2Parameter;

        /// <summary>
        /// stateMachine may be null, in which case state changes raise nothing. deviceModel and its
        /// DeviceConfiguration are used without a null check.
        /// </summary>
        public PositionControlDeviationMonitoring(IHydraulicDeviceModel deviceModel, StateMachine.StateMachine stateMachine)
        {
            // Stored first because the DeviceConfiguration subscription below reaches the model
            // through this property.
            DeviceModel = deviceModel;

            if (stateMachine != null)
            {
                // Each of these sources re-raises every derived property, since each derived
                // property depends on the state machine, the model and the LVDT configuration
                // together.
                stateMachine.PropertyChanged += (s, a) =>
                {
                    // Only CurrentState changes are handled; notifications for any other state
                    // machine property are ignored.
                    if (a.PropertyName == nameof(StateMachine.StateMachine.CurrentState))
                    {
                        OnPropertyChanged(nameof(IsExisting));
                        OnPropertyChanged(nameof(IsExistingOnPosition1));
                        OnPropertyChanged(nameof(IsExistingOnPosition2));
                        OnPropertyChanged(nameof(IsEffective));
                        OnPropertyChanged(nameof(EffectiveInputSignalName));
                        OnPropertyChanged(nameof(EffectiveOutputSignalName));
                        OnPropertyChanged(nameof(EffectiveBottomSignalName));
                        OnPropertyChanged(nameof(EffectiveSignalName));
                        OnPropertyChanged(nameof(PrefixSignalName));
                    }
                };
            }

            // nameof yields only the member name, so the interface named in each check does not
            // limit which model type matches. SelectedControlMode feeds IsEffective and the names,
            // while HardwareGeneration and StageType also feed IsExisting and the position split.
            deviceModel.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == nameof(IAxisControlValveDeviceModel.SelectedControlMode) ||
                    a.PropertyName == nameof(IValveDeviceModel.HardwareGeneration) ||
                    a.PropertyName == nameof(IValveDeviceModel.StageType))
                {
                    OnPropertyChanged(nameof(IsExisting));
                    OnPropertyChanged(nameof(IsExistingOnPosition1));
                    OnPropertyChanged(nameof(IsExistingOnPosition2));
                    OnPropertyChanged(nameof(IsEffective));
                    OnPropertyChanged(nameof(EffectiveInputSignalName));
                    OnPropertyChanged(nameof(EffectiveOutputSignalName));
                    OnPropertyChanged(nameof(EffectiveBottomSignalName));
                    OnPropertyChanged(nameof(EffectiveSignalName));
                    OnPropertyChanged(nameof(PrefixSignalName));
                }
            };

            // Toggling either LVDT existence flag can change IsExisting through the InternalInputs
            // checks, and with it every property that depends on IsExisting.
            DeviceModel.DeviceConfiguration.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == nameof(DeviceConfigurations.IDeviceConfiguration.IsInternalLVDTExisting) ||
                    a.PropertyName == nameof(DeviceConfigurations.IDeviceConfiguration.IsExternalLVDTExisting))
                {
                    OnPropertyChanged(nameof(IsExisting));
                    OnPropertyChanged(nameof(IsExistingOnPosition1));
                    OnPropertyChanged(nameof(IsExistingOnPosition2));
                    OnPropertyChanged(nameof(IsEffective));
                    OnPropertyChanged(nameof(EffectiveInputSignalName));
                    OnPropertyChanged(nameof(EffectiveOutputSignalName));
                    OnPropertyChanged(nameof(EffectiveBottomSignalName));
                    OnPropertyChanged(nameof(EffectiveSignalName));
                    OnPropertyChanged(nameof(PrefixSignalName));
                }
            };

            // Only this fault status word is monitored. IsErrorActive takes its current value and
            // then follows its changes.
            _fausts2Parameter = deviceModel.DeviceShell.DeviceParameterList.Find("fausts[2]") as IntegerDeviceParameter;
            if (_fausts2Parameter != null)
            {
                _fausts2Parameter.PropertyChanged += (s, a) =>
                {
                    // Only Value changes re-read the bit; other notifications from the parameter
                    // are ignored.
                    if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                    {
                        updateFaultStates();
                    }
                };
                // Run once here so IsErrorActive reflects the value already held when the object
                // is built, not only later changes.
                updateFaultStates();
            }

            // These five lookups are exposed for editing only. None is subscribed to or added to
            // the monitor list, and each may be null.
            TypeDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("splmontyp") as NumericDeviceParameter;
            DelayTimeDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("splmontim") as NumericDeviceParameter;
            UpperThresholdDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("splmonupp") as NumericDeviceParameter;
            LowerThresholdDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("splmonlow") as NumericDeviceParameter;
            FaultReactionDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("faurea[67]") as NumericDeviceParameter;
            // Null on devices without a main-stage interface parameter; the checks below then
            // treat the interface as absent.
            MainStageInterfaceDeviceParameter_DCV2 = deviceModel.DeviceShell.DeviceParameterList.Find("stgitfnum") as IntegerDeviceParameter;
            if (MainStageInterfaceDeviceParameter_DCV2 != null)
            {
                // A change of the interface number can switch EffectiveBottomSignalName between
                // the LVDT connection and the generic connection point.
                MainStageInterfaceDeviceParameter_DCV2.PropertyChanged += (s, a) =>
                {
                    // ObjectValue is watched here, whereas the fault word above watches Value.
                    if (a.PropertyName == nameof(IntegerDeviceParameter.ObjectValue))
                        OnPropertyChanged(nameof(EffectiveBottomSignalName));
                };
            }

            // Read by IsExisting for dual-stage valves on the three newer generations and by
            // EffectiveBottomSignalName; it may be null.
            MainStageSpoolPositionValueInputSwitchDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("stgsplvalpar") as IntegerDeviceParameter;
            if (MainStageSpoolPositionValueInputSwitchDeviceParameter != null)
            {
                MainStageSpoolPositionValueInputSwitchDeviceParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == nameof(IntegerDeviceParameter.ObjectValue))
                        OnPropertyChanged(nameof(EffectiveBottomSignalName));
                };
            }

            // Adds the fault word even when Find returned null, so the monitor list can then hold
            // a null entry.
            _deviceParameterMonitorList.Add(_fausts2Parameter);
        }

        /// <summary>
        /// Pumps have monitoring on all four listed generations. For valves on Div, a nonzero
        /// main-stage interface is enough; otherwise the internal LVDT decides. Any other type or
        /// generation yields false.
        /// </summary>
        public bool IsExisting
        {
            get
            {
                // The type checks run in this order, so a model implementing more than one of
                // these interfaces takes the first matching branch.
                if (DeviceModel is IRadialPistonPumpDeviceModel pumpDeviceModel)
                {
                    switch (pumpDeviceModel.HardwareGeneration)
                    {
                        // For pumps the generation alone decides. For example, an X15 pump returns
                        // true whatever its LVDT configuration holds.
                        case HydraulicDeviceHardwareGeneration.Div:
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                        case HydraulicDeviceHardwareGeneration.X15:
                            return true;
                    }
                }
                else if (DeviceModel is IDigitalControlValveDeviceModel digitalControlValve)
                {
                    // Digital valves depend on generation, stage type, the two switch parameters
                    // and the InternalInputs LVDT flags. A missing InternalInputs or LVDT input
                    // counts as not existing.
                    switch (digitalControlValve.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                            // A null parameter or a value of 0 falls through to the internal LVDT
                            // check.
                            if (MainStageInterfaceDeviceParameter_DCV2 != null && MainStageInterfaceDeviceParameter_DCV2?.Value != 0)
                                return true;
                            else
                                return digitalControlValve.InternalInputs?.InternalLvdtInput?.IsExisting == true;
                        // The three newer generations share one rule that branches on stage type.
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                        case HydraulicDeviceHardwareGeneration.X15:
                            if (digitalControlValve.StageType == StageType.DualStage)
                            {
                                // Dual-stage valves: with no input switch parameter, or with one
                                // of the two internal-LVDT/external-pin switch settings, the
                                // answer depends on the external LVDT input. A switch value of 0
                                // gives false, and any other value gives true.
                                if (MainStageSpoolPositionValueInputSwitchDeviceParameter == null || MainStageSpoolPositionValueInputSwitchDeviceParameter?.Value == (int)DCV_MainStageSpoolPositionValueInputSwitch.InternalLVDT_Pin4N4P_External_Pin1N1P
                                                                                                   || MainStageSpoolPositionValueInputSwitchDeviceParameter?.Value == (int)DCV_MainStageSpoolPositionValueInputSwitch.InternalLVDT_Pin4N4P_External_Pin2N2P)
                                    return digitalControlValve.InternalInputs?.ExternalLvdtInput?.IsExisting == true;
                                else
                                {
                                    // Trace: a switch value of 0 returns false here. Any other
                                    // value that is neither of the two internal-LVDT settings
                                    // returns true without looking at any LVDT.
                                    if (MainStageSpoolPositionValueInputSwitchDeviceParameter?.Value == 0)
                                        return false;

                                    return true;
                                }
                            }
                            else
                                return digitalControlValve.InternalInputs?.InternalLvdtInput?.IsExisting == true;
                    }
                }
                else if (DeviceModel is IAxisControlValveDeviceModel axisControlValveModel)
                {
                    // Axis control valves follow the same rules as the digital valve branch above,
                    // case for case.
                    switch (axisControlValveModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                            // Trace: an interface value of 2 returns true without consulting the
                            // LVDT; a value of 0 or a null parameter defers to the internal LVDT
                            // flag.
                            if (MainStageInterfaceDeviceParameter_DCV2 != null && MainStageInterfaceDeviceParameter_DCV2?.Value != 0)
                                return true;
                            else
                                return axisControlValveModel.InternalInputs?.InternalLvdtInput?.IsExisting == true;
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                        case HydraulicDeviceHardwareGeneration.X15:
                            // For dual stage, the input switch is checked before any LVDT flag is
                            // read.
                            if (axisControlValveModel.StageType == StageType.DualStage)
                            {
                                if (MainStageSpoolPositionValueInputSwitchDeviceParameter == null || MainStageSpoolPositionValueInputSwitchDeviceParameter?.Value == (int)DCV_MainStageSpoolPositionValueInputSwitch.InternalLVDT_Pin4N4P_External_Pin1N1P
                                                                                                   || MainStageSpoolPositionValueInputSwitchDeviceParameter?.Value == (int)DCV_MainStageSpoolPositionValueInputSwitch.InternalLVDT_Pin4N4P_External_Pin2N2P)
                                    return axisControlValveModel.InternalInputs?.ExternalLvdtInput?.IsExisting == true;
                                else
                                {
                                    if (MainStageSpoolPositionValueInputSwitchDeviceParameter?.Value == 0)
                                        return false;

                                    return true;
                                }
                            }
                            else
                                return axisControlValveModel.InternalInputs?.InternalLvdtInput?.IsExisting == true;
                    }
                }
                // Reached for pump and valve generations with no case, and for models of any other
                // type.
                return false;
            }
        }

        /// <summary>
        /// Positions 1 and 2 exclude each other. Single-stage Nvce/Dcv4 valves use position 2;
        /// everything else that exists uses position 1. B02plus is not part of this check.
        /// </summary>
        public bool IsExistingOnPosition1
        {
            get
            {
                // Both position properties are gated on IsExisting, so neither can be true when
                // monitoring does not exist.
                if (!IsExisting)
                    return false;

                // Models that are not an IValveDeviceModel skip this check and land on position 1.
                if (DeviceModel is IValveDeviceModel valveDeviceModel)
                {
                    // Example: an existing single-stage Dcv4 valve gives false here and true on
                    // position 2, while a dual-stage Dcv4 valve gives true here.
                    if ((valveDeviceModel.HardwareGeneration == HydraulicDeviceHardwareGeneration.Nvce || valveDeviceModel.HardwareGeneration == HydraulicDeviceHardwareGeneration.Dcv4) && valveDeviceModel.StageType == StageType.SingleStage)
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Same condition as IsExistingOnPosition1 with the result inverted, so an existing device
        /// is on exactly one of the two positions.
        /// </summary>
        public bool IsExistingOnPosition2
        {
            get
            {
                if (!IsExisting)
                    return false;

                if (DeviceModel is IValveDeviceModel valveDeviceModel)
                {
                    if ((valveDeviceModel.HardwareGeneration == HydraulicDeviceHardwareGeneration.Nvce || valveDeviceModel.HardwareGeneration == HydraulicDeviceHardwareGeneration.Dcv4) && valveDeviceModel.StageType == StageType.SingleStage)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Applies only when the monitoring exists and the selected control mode is in the list for
        /// that device. On Div, pumps also include PressureControlOpenLoop. Single-stage digital
        /// valves leave out FlowControl.
        /// </summary>
        public bool IsEffective
        {
            get
            {
                // Checked first, so no control-mode list is consulted for a device without
                // monitoring.
                if (!IsExisting)
                    return false;

                if (DeviceModel is IRadialPistonPumpDeviceModel pumpDeviceModel)
                {
                    switch (pumpDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                            // Each read builds a fresh array and tests the currently selected mode
                            // against it with Contains.
                            return new[]
                            {
                                RadialPistonPumpControlMode.StrokeRingPositionClosedLoop,
                                RadialPistonPumpControlMode.PressureControlOpenLoop,
                                RadialPistonPumpControlMode.PqClosedLoop,
                                RadialPistonPumpControlMode.SlaveMode
                            }.Contains(pumpDeviceModel.SelectedControlMode);
                        // Example: an Nvce pump in PressureControlOpenLoop gives false here, while
                        // a Div pump in the same mode gives true above.
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                        case HydraulicDeviceHardwareGeneration.X15:
                            return new[]
                            {
                                RadialPistonPumpControlMode.StrokeRingPositionClosedLoop,
                                RadialPistonPumpControlMode.PqClosedLoop,
                                RadialPistonPumpControlMode.SlaveMode
                            }.Contains(pumpDeviceModel.SelectedControlMode);
                    }
                }
                else if (DeviceModel is IDigitalControlValveDeviceModel digitalControlValveDeviceModel)
                {
                    switch (digitalControlValveDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                        case HydraulicDeviceHardwareGeneration.X15:
                            // Stage type alone chooses between the two lists; the generation does
                            // not change them.
                            if (digitalControlValveDeviceModel.StageType == StageType.DualStage)
                            {
                                return new[]
                                {
                                    DigitalControlValveControlMode.SpoolPositionClosedLoop,
                                    DigitalControlValveControlMode.PressureControlOpenLoop,
                                    DigitalControlValveControlMode.PressureControlClosedLoop,
                                    DigitalControlValveControlMode.PqClosedLoop,
                                    DigitalControlValveControlMode.FlowControl,
                                    DigitalControlValveControlMode.PFlowControl
                                }.Contains(digitalControlValveDeviceModel.SelectedControlMode);
                            }
                            else
                            {
                                // Example: a single-stage Dcv4 valve in FlowControl returns false,
                                // while in PFlowControl it returns true.
                                return new[]
                                {
                                    DigitalControlValveControlMode.SpoolPositionClosedLoop,
                                    DigitalControlValveControlMode.PressureControlOpenLoop,
                                    DigitalControlValveControlMode.PressureControlClosedLoop,
                                    DigitalControlValveControlMode.PqClosedLoop,
                                    DigitalControlValveControlMode.PFlowControl
                                }.Contains(digitalControlValveDeviceModel.SelectedControlMode);
                            }
                    }
                }
                else if (DeviceModel is IAxisControlValveDeviceModel axisControlValveDeviceModel)
                {
                    switch (axisControlValveDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                        case HydraulicDeviceHardwareGeneration.X15:
                            // One list for every listed generation and stage type, adding the axis
                            // position, velocity and force control modes to the common ones.
                            return new[]
                            {
                                AxisControlValveControlMode.SpoolPositionClosedLoop,
                                AxisControlValveControlMode.PressureControlOpenLoop,
                                AxisControlValveControlMode.PressureControlClosedLoop,
                                AxisControlValveControlMode.PqClosedLoop,
                                AxisControlValveControlMode.AxisPosition,
                                AxisControlValveControlMode.AxisVelocity,
                                AxisControlValveControlMode.ForceControl,
                                AxisControlValveControlMode.FlowControl,
                                AxisControlValveControlMode.PFlowControl
                            }.Contains(axisControlValveDeviceModel.SelectedControlMode);
                    }
                }

                // Reached for any generation without a case and for models of any other type.
                return false;
            }
        }

        /// <summary>
        /// The "|2" suffix names port 2 of the conditioning block, used when that conditioning is
        /// effective. Otherwise the raw input signal name is returned unchanged. For pumps the
        /// pressure-setpoint path is chosen only in PressureControlOpenLoop.
        /// </summary>
        public string InputSignalName
        {
            get
            {
                // This getter does not check IsEffective itself; EffectiveInputSignalName adds
                // that gate.
                if (DeviceModel is IRadialPistonPumpDeviceModel pumpDeviceModel)
                {
                    // Every pump mode other than PressureControlOpenLoop takes the actuator
                    // setpoint path.
                    if (pumpDeviceModel.SelectedControlMode == RadialPistonPumpControlMode.PressureControlOpenLoop)
                    {
                        // An effective conditioning is wired by its own output port. An
                        // ineffective one is bypassed, and its input signal name passes straight
                        // through.
                        if (pumpDeviceModel.PressureSetPointConditionings.IsEffective)
                            return $"{pumpDeviceModel.PressureSetPointConditionings.SignalName}|2";
                        else
                            return pumpDeviceModel.PressureSetPointConditionings.InputSignalName;
                    }
                    else
                    {
                        if (pumpDeviceModel.ActuatorSetPointConditionings.IsEffective)
                            return $"{pumpDeviceModel.ActuatorSetPointConditionings.SignalName}|2";
                        else
                            return pumpDeviceModel.ActuatorSetPointConditionings.InputSignalName;
                    }
                }
                else if (DeviceModel is IValveDeviceModel valveDeviceModel)
                {
                    // Single-stage valves on every generation except Div take their setpoint from
                    // the second actuator conditioning.
                    if (valveDeviceModel.HardwareGeneration != HydraulicDeviceHardwareGeneration.Div && valveDeviceModel.StageType == StageType.SingleStage)
                    {
                        if (valveDeviceModel.SecondActuatorSetPointConditionings.IsEffective)
                            return $"{valveDeviceModel.SecondActuatorSetPointConditionings.SignalName}|2";
                        else
                            return valveDeviceModel.SecondActuatorSetPointConditionings.InputSignalName;
                    }
                    else
                    {
                        // Div valves of either stage type and dual-stage valves of the other
                        // generations use the first actuator conditioning.
                        if (valveDeviceModel.ActuatorSetPointConditionings.IsEffective)
                            return $"{valveDeviceModel.ActuatorSetPointConditionings.SignalName}|2";
                        else
                            return valveDeviceModel.ActuatorSetPointConditionings.InputSignalName;
                    }
                }

                // Models that are neither pumps nor valves yield an empty name.
                return "";
            }
        }

        public string EffectiveBottomSignalName
        {
            get
            {
                // Like the other Effective names, this one is empty whenever monitoring does not
                // apply.
                if (!IsEffective)
                    return "";

                // With the interface at 0 or an internal-LVDT switch setting, the signal comes
                // from the LVDT connection; otherwise it comes from the generic connection point.
                // A null parameter matches no comparison.
                if (MainStageInterfaceDeviceParameter_DCV2?.Value == 0 || MainStageSpoolPositionValueInputSwitchDeviceParameter?.Value == (int)DCV_MainStageSpoolPositionValueInputSwitch.InternalLVDT_Pin4N4P_External_Pin1N1P || MainStageSpoolPositionValueInputSwitchDeviceParameter?.Value == (int)DCV_MainStageSpoolPositionValueInputSwitch.InternalLVDT_Pin4N4P_External_Pin2N2P)
                    return "LvdtConnection_splval|2";

                // Example: interface 1 with a null switch parameter gives the ConnectionPoint
                // name. Interface 0 gives the LVDT name whatever the switch holds.
                return "ConnectionPoint_splval|2";
            }
        }

        public string EffectiveInputSignalName
        {
            get
            {
                if (!IsEffective)
                    return "";

                // Only here is InputSignalName tied to IsEffective.
                return InputSignalName;
            }
        }

        public string EffectiveOutputSignalName
        {
            get
            {
                // Empty when monitoring does not apply, so no output wiring is drawn for an
                // inactive block.
                if (!IsEffective)
                    return "";

                // Port 1 of this block.
                return $"{SignalName}|1";
            }
        }

        public string SignalName
        {
            // The runtime type name, so a subclass changes the signal name.
            get { return GetType().Name; }
        }

        public string EffectiveSignalName
        {
            get
            {
                // "IGNORE" and the "IGNORE_" prefix mark the block as not in use when monitoring
                // does not apply.
                if (!IsEffective)
                    return "IGNORE";
                else
                    return SignalName;
            }
        }

        public string PrefixSignalName
        {
            get
            {
                // Paired with EffectiveSignalName; both switch on IsEffective alone.
                if (!IsEffective)
                    return "IGNORE_";
                else
                    return "";
            }
        }

        public bool IsErrorActive
        {
            get { return _isErrorActive; }
            private set
            {
                // Compares before setting, so a fault word update that leaves bit 3 unchanged
                // raises no notification.
                if (value != _isErrorActive)
                {
                    _isErrorActive = value;
                    OnPropertyChanged<PositionControlDeviationMonitoring>(x => x.IsErrorActive);
                }
            }
        }

        /// <summary>
        /// Null on devices without "splmontyp"; IsConfigurable is derived from this one property.
        /// </summary>
        public NumericDeviceParameter TypeDeviceParameter { get; private set; }

        public NumericDeviceParameter DelayTimeDeviceParameter { get; private set; }

        public NumericDeviceParameter UpperThresholdDeviceParameter { get; private set; }

        public NumericDeviceParameter LowerThresholdDeviceParameter { get; private set; }

        public NumericDeviceParameter FaultReactionDeviceParameter { get; private set; }

        /// <summary>
        /// For IsExisting, null and 0 behave alike and fall back to the LVDT.
        /// EffectiveBottomSignalName picks the LVDT connection only for an actual 0.
        /// </summary>
        public IntegerDeviceParameter MainStageInterfaceDeviceParameter_DCV2 { get; private set; }

        public IntegerDeviceParameter MainStageSpoolPositionValueInputSwitchDeviceParameter { get; private set; }

        /// <summary>
        /// Configurable only when the device has the "splmontyp" parameter; the other threshold
        /// parameters are not checked.
        /// </summary>
        public bool IsConfigurable => TypeDeviceParameter != null;

        public IHydraulicDeviceModel DeviceModel { get; }

        /// <summary>
        /// Called from the constructor and on each Value change of the fault word; it is the only
        /// writer of IsErrorActive.
        /// </summary>
        private void updateFaultStates()
        {
            // Keeps the method a no-op when the fault word was not found.
            if (_fausts2Parameter != null)
            {
                // Bit 3 of the fault status word marks the position deviation fault.
                IsErrorActive = BitOperations.IsBitSet(_fausts2Parameter.Value, 3);
            }
        }

        #region IDeviceParameterMonitorItem Members

        /// <summary>
        /// Always false: the fault word is polled even when monitoring is paused.
        /// </summary>
        bool IDeviceParameterMonitorItem.IgnorePausedFlag => false;

        /// <summary>
        /// Holds the fault word as found, which may be null on devices without it.
        /// </summary>
        IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList => _deviceParameterMonitorList;

        #endregion
    }
}
