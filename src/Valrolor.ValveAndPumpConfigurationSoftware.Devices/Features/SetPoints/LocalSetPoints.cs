/*
 * Builds and maintains the list of local set points that a valve or radial piston pump offers. The
 * constructor looks up device parameters by key, creates one LocalSetPoint for each parameter
 * found, with the model type deciding which keys are tried, and relays each set point's
 * IsInputErrorActive change as this collection's IsErrorActive change. updateList then fills the
 * collection from those set points, filtered by the capability bits of devcap when it holds a
 * nonzero value. updateIsEffectiveFlags marks which set points act under the current state machine
 * state and ctlmod control mode, and it reruns whenever either of them changes.
 */
using System;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SetPoints
{
    /// <summary>
    /// Items holds only the set points that passed the capability filter, while the private
    /// properties keep every set point that was created; IsErrorActive uses the first, and
    /// updateIsEffectiveFlags uses the second.
    /// </summary>
    public class LocalSetPoints : NotifyChangeCollection<LocalSetPoint>
    {
        private readonly StateMachine.StateMachine _stateMachine;
        private readonly IntegerDeviceParameter _deviceCapabilityParameter;
        private readonly IntegerDeviceParameter _controlModeDeviceParameter;

        /// <summary>
        /// updateAction is kept until devcap first reports a Value change and is then run once;
        /// changeAction is stored only at the very end, after the list and the flags have been
        /// built.
        /// </summary>
        public LocalSetPoints(System.Action updateAction, IDeviceModel deviceModel, StateMachine.StateMachine stateMachine, Inputs.Inputs inputs, System.Action changeAction)
            : base(null)
        {
            UpdateAction = updateAction;

            _stateMachine = stateMachine;
            if (stateMachine != null)
            {
                stateMachine.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == "CurrentState")
                    {
                        updateIsEffectiveFlags();
                    }
                };
            }

            // Either lookup may miss; with no devcap every created set point is listed, and with
            // no ctlmod no IsEffective flag is ever set by this class, so all of them stay false.
            _deviceCapabilityParameter = deviceModel.DeviceShell.DeviceParameterList.Find("devcap") as IntegerDeviceParameter;

            if (_deviceCapabilityParameter != null)
            {
                _deviceCapabilityParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == "Value")
                    {
                        // Runs the callback a single time: it is cleared after the first call, so
                        // later devcap changes do nothing here, and this class builds its list
                        // only once, in the constructor.
                        if (UpdateAction != null)
                        {
                            UpdateAction();
                            UpdateAction = null;
                        }
                    }
                };
            }

            _controlModeDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("ctlmod") as IntegerDeviceParameter;

            if (_controlModeDeviceParameter != null)
            {
                _controlModeDeviceParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == "Value")
                    {
                        updateIsEffectiveFlags();
                    }
                };
            }

            // Only valve and radial piston pump models get set points; any other model leaves all
            // six properties null and the list empty.
            if (deviceModel is IValveDeviceModel)
            {
                // Valve Device Model
                var flowDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("flwpar") as IntegerDeviceParameter;

                if (flowDeviceParameter != null)
                {
                    // Each set point's error change is relayed, so anything bound to IsErrorActive
                    // needs to watch only this collection.
                    FlowSetPoint = new LocalSetPoint("LocalFlowSetPoint", "FlowSetPoint", deviceModel, flowDeviceParameter, inputs, Properties.Resources.ResourceManager, "FlowSetPointName", "FlowSetPointDescription");
                    FlowSetPoint.PropertyChanged += (s, a) =>
                    {
                        if (a.PropertyName == "IsInputErrorActive")
                        {
                            OnPropertyChanged<LocalSetPoints>(x => x.IsErrorActive);
                        }
                    };
                }
                
                var spoolPositionDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("splpar") as IntegerDeviceParameter;

                if (spoolPositionDeviceParameter != null)
                {
                    SpoolPositionSetPoint = new LocalSetPoint("LocalPositionSetPoint", "PositionSetPoint", deviceModel, spoolPositionDeviceParameter, inputs, Properties.Resources.ResourceManager, "SpoolPositionSetPointName", "SpoolPositionSetPointDescription");
                    SpoolPositionSetPoint.PropertyChanged += (s, a) =>
                    {
                        if (a.PropertyName == "IsInputErrorActive")
                        {
                            OnPropertyChanged<LocalSetPoints>(x => x.IsErrorActive);
                        }
                    };
                }

                var spoolFlowDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("qpar") as IntegerDeviceParameter;

                if (spoolFlowDeviceParameter != null)
                {
                    SpoolPositionSetPoint = new LocalSetPoint("LocalPositionSetPoint", "PositionSetPoint", deviceModel, spoolFlowDeviceParameter, inputs, Properties.Resources.ResourceManager, "SpoolPositionSetPointName", "SpoolPositionSetPointDescription");
                    SpoolPositionSetPoint.PropertyChanged += (s, a) =>
                    {
                        if (a.PropertyName == "IsInputErrorActive")
                        {
                            OnPropertyChanged<LocalSetPoints>(x => x.IsErrorActive);
                        }
                    };
                }

                var pressureDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("prspar") as IntegerDeviceParameter;

                if (pressureDeviceParameter != null)
                {
                    PressureSetPoint = new LocalSetPoint("LocalPressureSetPoint", "PressureSetPoint", deviceModel, pressureDeviceParameter, inputs, Properties.Resources.ResourceManager, "PressureSetPointName", "PressureSetPointDescription");
                    PressureSetPoint.PropertyChanged += (s, a) =>
                    {
                        if (a.PropertyName == "IsInputErrorActive")
                        {
                            OnPropertyChanged<LocalSetPoints>(x => x.IsErrorActive);
                        }
                    };
                }
                var axisVelocityDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("velpar") as IntegerDeviceParameter;

                if (axisVelocityDeviceParameter != null)
                {
                    AxisVelocitySetPoint = new LocalSetPoint("LocalAxisVelocitySetPoint", "AxisVelocitySetPoint", deviceModel, axisVelocityDeviceParameter, inputs, Properties.Resources.ResourceManager, "AxisVelocitySetPointName", "AxisVelocitySetPointDescription");
                    AxisVelocitySetPoint.PropertyChanged += (s, a) =>
                    {
                        if (a.PropertyName == "IsInputErrorActive")
                        {
                            OnPropertyChanged<LocalSetPoints>(x => x.IsErrorActive);
                        }
                    };
                }
                var axisPositionDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("pospar") as IntegerDeviceParameter;

                if (axisPositionDeviceParameter != null)
                {
                    AxisPositionSetPoint = new LocalSetPoint("LocalAxisPositionSetPoint", "AxisPositionSetPoint", deviceModel, axisPositionDeviceParameter, inputs, Properties.Resources.ResourceManager, "AxisPositionSetPointName", "AxisPositionSetPointDescription");
                    AxisPositionSetPoint.PropertyChanged += (s, a) =>
                    {
                        if (a.PropertyName == "IsInputErrorActive")
                        {
                            OnPropertyChanged<LocalSetPoints>(x => x.IsErrorActive);
                        }
                    };
                }
            }
            else if (deviceModel is IRadialPistonPumpDeviceModel)
            {
                // Pump Device Model
                var spoolPositionDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("splpar") as IntegerDeviceParameter;

                if (spoolPositionDeviceParameter != null)
                {
                    // On a pump the position set point goes into StrokeRingPositionSetPoint; it
                    // keeps the same ids as the valve's spool set point but uses different
                    // resource keys for its name and description.
                    StrokeRingPositionSetPoint = new LocalSetPoint("LocalPositionSetPoint", "PositionSetPoint", deviceModel, spoolPositionDeviceParameter, inputs, Properties.Resources.ResourceManager, "StrokeRingPositionSetPointName", "StrokeRingPositionSetPointDescription");
                    StrokeRingPositionSetPoint.PropertyChanged += (s, a) =>
                    {
                        if (a.PropertyName == "IsInputErrorActive")
                        {
                            OnPropertyChanged<LocalSetPoints>(x => x.IsErrorActive);
                        }
                    };
                }

                var flowDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("qpar") as IntegerDeviceParameter;

                if (flowDeviceParameter != null)
                {
                    StrokeRingPositionSetPoint = new LocalSetPoint("LocalPositionSetPoint", "PositionSetPoint", deviceModel, flowDeviceParameter, inputs, Properties.Resources.ResourceManager, "StrokeRingPositionSetPointName", "StrokeRingPositionSetPointDescription");
                    StrokeRingPositionSetPoint.PropertyChanged += (s, a) =>
                    {
                        if (a.PropertyName == "IsInputErrorActive")
                        {
                            OnPropertyChanged<LocalSetPoints>(x => x.IsErrorActive);
                        }
                    };
                }

                var pressureDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("prspar") as IntegerDeviceParameter;

                if (pressureDeviceParameter != null)
                {
                    PressureSetPoint = new LocalSetPoint("LocalPressureSetPoint", "PressureSetPoint", deviceModel, pressureDeviceParameter, inputs, Properties.Resources.ResourceManager, "PressureSetPointName", "PressureSetPointDescription");
                    PressureSetPoint.PropertyChanged += (s, a) =>
                    {
                        if (a.PropertyName == "IsInputErrorActive")
                        {
                            OnPropertyChanged<LocalSetPoints>(x => x.IsErrorActive);
                        }
                    };
                }
            }

            // At this point it is assumed that the device capability information has been read,
            // otherwise the update call assigned above is lost
            updateList();
            // Computes the initial IsEffective values, because the state machine and ctlmod
            // handlers only react to later changes.
            updateIsEffectiveFlags();

            ChangeAction = changeAction;
        }

        /// <summary>
        /// Checks only the listed set points, so an input error on a set point that the capability
        /// filter left out does not count; an empty list gives false.
        /// </summary>
        public bool IsErrorActive
        {
            get
            {
                // Check if any of the contained LocalSetPoints has a local input raising an error
                foreach (var localSetPoint in Items)
                {
                    if (localSetPoint.IsInputErrorActive)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        private LocalSetPoint FlowSetPoint { get; set; }

        private LocalSetPoint SpoolPositionSetPoint { get; set; }

        private LocalSetPoint StrokeRingPositionSetPoint { get; set; }

        private LocalSetPoint PressureSetPoint { get; set; }

        private LocalSetPoint AxisVelocitySetPoint { get; set; }

        private LocalSetPoint AxisPositionSetPoint { get; set; }

        /// <summary>
        /// True only while a state machine exists and is in Active or FaultReaction; a null state
        /// machine makes every set point ineffective.
        /// </summary>
        private bool AreSetPointsEffective
        {
            get
            {
                // Setpoint is only effect during production machine state
                if (_stateMachine != null)
                {
                    if (_stateMachine.CurrentState == StateMachineState.Active || _stateMachine.CurrentState == StateMachineState.FaultReaction)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        private System.Action UpdateAction { get; set; }

        /// <summary>
        /// Rebuilds Items from scratch, always in the order flow, spool position, stroke ring
        /// position, pressure, axis velocity, axis position, and skips any set point that was not
        /// created.
        /// </summary>
        private void updateList()
        {
            DisabledChangeNotification();

            Clear();

            if (_deviceCapabilityParameter == null || _deviceCapabilityParameter.Value == 0)
            {
                // Capability parameter is not existing or has not been read
                // So all setpoints are added. Because of XML Availability issues, this is needed for ITM ICD version < 7.0
                // Used for transition of valve in and out of bootloader
                if (FlowSetPoint != null)
                {
                    Add(FlowSetPoint);
                }

                if (SpoolPositionSetPoint != null)
                {
                    Add(SpoolPositionSetPoint);
                }

                if (StrokeRingPositionSetPoint != null)
                {
                    Add(StrokeRingPositionSetPoint);
                }

                if (PressureSetPoint != null)
                {
                    Add(PressureSetPoint);
                }

                if (AxisVelocitySetPoint != null)
                {
                    Add(AxisVelocitySetPoint);
                }

                if (AxisPositionSetPoint != null)
                {
                    Add(AxisPositionSetPoint);
                }

            }
            else
            {
                // Capability parameter has been read and setpoints can be added based on it

                // Flag whether the corresponding setpoints are available
                bool isFlowSetPointAvailable = false;
                bool isStrokeRingPositionSetPointAvailable = false;
                bool isPressureSetPointAvailable = false;
                bool isAxisVelocitySetPointAvailable = false;
                bool isAxisPositionSetPointAvailable = false;

                if (BitOperations.IsBitSet(_deviceCapabilityParameter.Value, (int)ControlCapabilitiesMask.FLOW_CONTROL))
                {
                    isFlowSetPointAvailable = true;
                }

                // Position availability also follows from FLOW_CONTROL, as pressure availability
                // does below. Example: a devcap value with only the FLOW_CONTROL bit set makes the
                // flow, position and pressure set points available, but not axis velocity or axis
                // position.
                if (BitOperations.IsBitSet(_deviceCapabilityParameter.Value, (int)ControlCapabilitiesMask.POSITION_CONTROL) || BitOperations.IsBitSet(_deviceCapabilityParameter.Value, (int)ControlCapabilitiesMask.IDLE_CONTROL) || BitOperations.IsBitSet(_deviceCapabilityParameter.Value, 29) || BitOperations.IsBitSet(_deviceCapabilityParameter.Value, (int)ControlCapabilitiesMask.FLOW_CONTROL))
                {
                    isStrokeRingPositionSetPointAvailable = true;
                }

                if (BitOperations.IsBitSet(_deviceCapabilityParameter.Value, (int)ControlCapabilitiesMask.PRESSURE_CONTROL) || BitOperations.IsBitSet(_deviceCapabilityParameter.Value, (int)ControlCapabilitiesMask.POWER_CONTROL) || BitOperations.IsBitSet(_deviceCapabilityParameter.Value, 29) || BitOperations.IsBitSet(_deviceCapabilityParameter.Value, (int)ControlCapabilitiesMask.FLOW_CONTROL))
                {
                    isPressureSetPointAvailable = true;
                }

                if (BitOperations.IsBitSet(_deviceCapabilityParameter.Value, (int)ControlCapabilitiesMask.VELOCITY_CONTROL))
                {
                    isAxisVelocitySetPointAvailable = true;
                }

                if (BitOperations.IsBitSet(_deviceCapabilityParameter.Value, (int)ControlCapabilitiesMask.AXIS_POSITION_CONTROL))
                {
                    isAxisPositionSetPointAvailable = true;
                }

                if (FlowSetPoint != null && isFlowSetPointAvailable)
                {
                    Add(FlowSetPoint);
                }

                // Spool and stroke ring position share one availability flag; the valve branch
                // creates only the spool set point and the pump branch only the stroke ring one.
                if (SpoolPositionSetPoint != null && isStrokeRingPositionSetPointAvailable)
                {
                    Add(SpoolPositionSetPoint);
                }

                if (StrokeRingPositionSetPoint != null && isStrokeRingPositionSetPointAvailable)
                {
                    Add(StrokeRingPositionSetPoint);
                }

                if (PressureSetPoint != null && isPressureSetPointAvailable)
                {
                    Add(PressureSetPoint);
                }

                if (AxisVelocitySetPoint != null && isAxisVelocitySetPointAvailable)
                {
                    Add(AxisVelocitySetPoint);
                }

                if (AxisPositionSetPoint != null && isAxisPositionSetPointAvailable)
                {
                    Add(AxisPositionSetPoint);
                }
            }

            EnabledChangeNotification();
            // The listed set points may have changed, so IsErrorActive is announced again once
            // change notification is enabled again.
            OnPropertyChanged<LocalSetPoints>(x => x.IsErrorActive);
        }

        /// <summary>
        /// Every created set point gets IsEffective from the state check combined with the control
        /// modes it serves, whether it is listed or not. Example: in the Active state with ctlmod
        /// at MotionFlow, flow and pressure become effective and the rest false; in any state other
        /// than Active or FaultReaction, all of them become false.
        /// </summary>
        private void updateIsEffectiveFlags()
        {
            if (_controlModeDeviceParameter != null)
            {
                if (FlowSetPoint != null)
                {
                    FlowSetPoint.IsEffective = AreSetPointsEffective && _controlModeDeviceParameter.Value == (int)ControlMode.MotionFlow;
                }

                if (SpoolPositionSetPoint != null)
                {
                    // StandbyFlow makes the position and pressure set points effective at the same
                    // time.
                    SpoolPositionSetPoint.IsEffective = AreSetPointsEffective && (_controlModeDeviceParameter.Value == (int)ControlMode.MotionPosition || _controlModeDeviceParameter.Value == (int)ControlMode.CurrentPositionMode || _controlModeDeviceParameter.Value == (int)ControlMode.StandbyFlow);
                }
                if (StrokeRingPositionSetPoint != null)
                {
                    StrokeRingPositionSetPoint.IsEffective = AreSetPointsEffective && (_controlModeDeviceParameter.Value == (int)ControlMode.MotionPosition || _controlModeDeviceParameter.Value == (int)ControlMode.CurrentPositionMode || _controlModeDeviceParameter.Value == (int)ControlMode.StandbyFlow);
                }

                if (PressureSetPoint != null)
                {
                    PressureSetPoint.IsEffective = AreSetPointsEffective && (_controlModeDeviceParameter.Value == (int)ControlMode.Pressure || _controlModeDeviceParameter.Value == (int)ControlMode.Force || _controlModeDeviceParameter.Value == (int)ControlMode.StandbyFlow || _controlModeDeviceParameter.Value == (int)ControlMode.MotionFlow);
                }

                if (AxisVelocitySetPoint != null)
                {
                    AxisVelocitySetPoint.IsEffective = AreSetPointsEffective && _controlModeDeviceParameter.Value == (int)ControlMode.Velocity;
                }

                if (AxisPositionSetPoint != null)
                {
                    AxisPositionSetPoint.IsEffective = AreSetPointsEffective && _controlModeDeviceParameter.Value == (int)ControlMode.AxisPosition;
                }
            }
        }
    }
}
