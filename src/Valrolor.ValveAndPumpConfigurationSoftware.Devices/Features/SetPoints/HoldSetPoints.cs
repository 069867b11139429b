/*
 * Collects the hold-mode set points of a valve or radial piston pump and flags which of them act
 * while the device is held. The constructor resolves parameters whose keys end in "hld" and wraps
 * each one it finds in a HoldSetPoint. It then builds the collection once from the capability
 * parameter and computes IsEffective for each entry. Later changes of the state machine's
 * CurrentState or of the control mode Value recompute only the flags. A capability Value change
 * calls the update action once and leaves the list as built. The six set points can also be read
 * through public properties, which are null where a parameter was absent.
 */
using System;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SetPoints
{
    using Properties;
    using StateMachine;

    /// <summary>
    /// Lists the set points used in hold mode.
    /// </summary>
    public class HoldSetPoints : Common.NotifyChangeCollection<HoldSetPoint>
    {
        #region constructors, destructors

        /// <summary>
        /// Constructs a new instance of the HoldSetPoints class.
        /// </summary>
        /// <param name="updateAction">Action to update the lists.</param>
        /// <param name="deviceModel">Device model to search for needed device parameters.</param>
        /// <param name="stateMachine">StateMachine of this device.</param>
        /// <param name="changeAction">Action called when a property of an element changed.</param>
        public HoldSetPoints(Action updateAction, IDeviceModel deviceModel, StateMachine stateMachine, Action changeAction)
        {
            // Stored so the capability handler below can call it on the first Value change and
            // then discard it.
            UpdateAction = updateAction;

            // Must be set before updateIsEffectiveFlags runs at the end of the constructor, since
            // AreSetPointsEffective depends on it; with null, no set point counts as effective.
            _stateMachine = stateMachine;

            if (null != stateMachine)
                stateMachine.PropertyChanged += (s, a) =>
                {
                    if ("CurrentState" == a.PropertyName)
                        updateIsEffectiveFlags();
                };

            // Throws if deviceModel is null. The cast gives null when "devcap" is absent or not an
            // IntegerDeviceParameter, in which case updateList keeps every set point that was
            // found.
            _deviceCapabilityParameter = deviceModel.DeviceShell.DeviceParameterList.Find("devcap") as IntegerDeviceParameter;
            if (null != _deviceCapabilityParameter)
                _deviceCapabilityParameter.PropertyChanged += (s, a) =>
                {
                    // Fires the update action at most once: it is cleared right after the call,
                    // and a null action skips the call.
                    if ("Value" == a.PropertyName && UpdateAction != null)
                    {
                        UpdateAction();
                        UpdateAction = null;
                    }
                };

            // Without an integer "ctlmod" parameter, updateIsEffectiveFlags returns without
            // changing any flag.
            _controlModeDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("ctlmod") as IntegerDeviceParameter;
            if (null != _controlModeDeviceParameter)
                _controlModeDeviceParameter.PropertyChanged += (s, a) =>
                {
                    if ("Value" == a.PropertyName)
                        updateIsEffectiveFlags();
                };

            // actuator
            if (deviceModel is IValveDeviceModel)
            {
                // Each hold set point exists only if its parameter is found; absent ones stay null
                // and are skipped everywhere below.
                DeviceParameter flowSetPoint = deviceModel.DeviceShell.DeviceParameterList.Find("flwsethld");
                if (null != flowSetPoint)
                    FlowSetPoint = new HoldSetPoint("HoldFlowSetPoint", "FlowSetPoint", deviceModel, flowSetPoint, Resources.ResourceManager, "FlowSetPointName", "FlowSetPointDescription");

                // Div hardware uses "splsethld" and other generations use "qsethld"; both produce
                // a SpoolPositionSetPoint with identical ids and resource keys.
                if ((deviceModel as IValveDeviceModel).HardwareGeneration == HydraulicDeviceHardwareGeneration.Div)
                {
                    DeviceParameter spoolPositionSetPoint = deviceModel.DeviceShell.DeviceParameterList.Find("splsethld");
                    if (null != spoolPositionSetPoint)
                        SpoolPositionSetPoint = new HoldSetPoint("HoldPositionSetPoint", "PositionSetPoint", deviceModel, spoolPositionSetPoint, Resources.ResourceManager, "SpoolPositionSetPointName", "SpoolPositionSetPointDescription");
                }
                else
                {
                    DeviceParameter spoolPositionSetPoint = deviceModel.DeviceShell.DeviceParameterList.Find("qsethld");
                    if (null != spoolPositionSetPoint)
                        SpoolPositionSetPoint = new HoldSetPoint("HoldPositionSetPoint", "PositionSetPoint", deviceModel, spoolPositionSetPoint, Resources.ResourceManager, "SpoolPositionSetPointName", "SpoolPositionSetPointDescription");
                }

                DeviceParameter pressureSetPoint = deviceModel.DeviceShell.DeviceParameterList.Find("prssethld");
                if (null != pressureSetPoint)
                    PressureSetPoint = new HoldSetPoint("HoldPressureSetPoint", "PressureSetPoint", deviceModel, pressureSetPoint, Resources.ResourceManager, "PressureSetPointName", "PressureSetPointDescription");

                DeviceParameter axisVelocitySetPoint = deviceModel.DeviceShell.DeviceParameterList.Find("velsethld");
                if (null != axisVelocitySetPoint)
                    AxisVelocitySetPoint = new HoldSetPoint("HoldAxisVelocitySetPoint", "AxisVelocitySetPoint", deviceModel, axisVelocitySetPoint, Resources.ResourceManager, "AxisVelocitySetPointName", "AxisVelocitySetPointDescription");

                DeviceParameter axisPositionSetPoint = deviceModel.DeviceShell.DeviceParameterList.Find("possethld");
                if (null != axisPositionSetPoint)
                    AxisPositionSetPoint = new HoldSetPoint("HoldAxisPositionSetPoint", "AxisPositionSetPoint", deviceModel, axisPositionSetPoint, Resources.ResourceManager, "AxisPositionSetPointName", "AxisPositionSetPointDescription");
            }
            // pump
            else if (deviceModel is IRadialPistonPumpDeviceModel)
            {
                // The pump's position set point comes from the same keys but is stored as
                // StrokeRingPositionSetPoint with stroke ring resource keys; pumps have no flow or
                // axis hold set points, and unknown model types get none at all.
                if ((deviceModel as IRadialPistonPumpDeviceModel).HardwareGeneration == HydraulicDeviceHardwareGeneration.Div)
                {
                    DeviceParameter spoolPositionSetPoint = deviceModel.DeviceShell.DeviceParameterList.Find("splsethld");
                    if (null != spoolPositionSetPoint)
                        StrokeRingPositionSetPoint = new HoldSetPoint("HoldPositionSetPoint", "PositionSetPoint", deviceModel, spoolPositionSetPoint, Resources.ResourceManager, "StrokeRingPositionSetPointName", "StrokeRingPositionSetPointDescription");
                }
                else
                {
                    DeviceParameter spoolPositionSetPoint = deviceModel.DeviceShell.DeviceParameterList.Find("qsethld");
                    if (null != spoolPositionSetPoint)
                        StrokeRingPositionSetPoint = new HoldSetPoint("HoldPositionSetPoint", "PositionSetPoint", deviceModel, spoolPositionSetPoint, Resources.ResourceManager, "StrokeRingPositionSetPointName", "StrokeRingPositionSetPointDescription");
                }

                DeviceParameter pressureSetPoint = deviceModel.DeviceShell.DeviceParameterList.Find("prssethld");
                if (null != pressureSetPoint)
                    PressureSetPoint = new HoldSetPoint("HoldPressureSetPoint", "PressureSetPoint", deviceModel, pressureSetPoint, Resources.ResourceManager, "PressureSetPointName", "PressureSetPointDescription");
            }

            // Called only here, after all properties are assigned, so the list reflects the
            // capability value at construction.
            updateList();
            // Also sets flags on set points that the capability filter left out of the list,
            // because it works on the properties, not the collection.
            updateIsEffectiveFlags();

            // Assigned last, so the initial Adds and flag assignments happen before this callback
            // is in place.
            ChangeAction = changeAction;
        }

        #endregion

        #region properties

        /// <summary>
        /// Holds the flow set point for the valve.
        /// </summary>
        public HoldSetPoint FlowSetPoint { get; private set; }

        /// <summary>
        /// Holds the spool set point for the valve.
        /// </summary>
        public HoldSetPoint SpoolPositionSetPoint { get; private set; }

        /// <summary>
        /// Holds the stroke ring set point for the pump.
        /// </summary>
        public HoldSetPoint StrokeRingPositionSetPoint { get; private set; }

        /// <summary>
        /// Holds the pressure set point for the valve /pump.
        /// </summary>
        public HoldSetPoint PressureSetPoint { get; private set; }

        /// <summary>
        /// Holds the axis velocity set point for the valve.
        /// </summary>
        public HoldSetPoint AxisVelocitySetPoint { get; private set; }

        /// <summary>
        /// Holds the axis position set point for the valve.
        /// </summary>
        public HoldSetPoint AxisPositionSetPoint { get; private set; }

        /// <summary>
        /// Returns true if set point changes has effect.
        /// </summary>
        private bool AreSetPointsEffective
        {
            get
            {
                if (null != _stateMachine)
                {
                    // Only Hold and FaultHold count; every other state gives false.
                    if (_stateMachine.CurrentState == StateMachineState.Hold || _stateMachine.CurrentState == StateMachineState.FaultHold)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Action to update the lists.
        /// </summary>
        private Action UpdateAction { get; set; }

        #endregion

        #region methods

        /// <summary>
        /// Updates the list.
        /// </summary>
        private void updateList()
        {
            // The rebuild sits between DisabledChangeNotification and EnabledChangeNotification,
            // and entries are always added in the order flow, spool position, stroke ring
            // position, pressure, axis velocity, axis position.
            DisabledChangeNotification();

            Clear();

            // A capability value of 0, or no capability parameter, keeps every hold set point that
            // exists.
            if (null == _deviceCapabilityParameter || 0 == _deviceCapabilityParameter.Value)
            {
                if (null != FlowSetPoint)
                    Add(FlowSetPoint);

                if (null != SpoolPositionSetPoint)
                    Add(SpoolPositionSetPoint);

                if (null != StrokeRingPositionSetPoint)
                    Add(StrokeRingPositionSetPoint);

                if (null != PressureSetPoint)
                    Add(PressureSetPoint);

                if (null != AxisVelocitySetPoint)
                    Add(AxisVelocitySetPoint);

                if (null != AxisPositionSetPoint)
                    Add(AxisPositionSetPoint);
            }
            else
            {
                // Bit0 Flow Control
                // Bit25 SpoolPosition Control
                // Bit26 SplPos2
                // Bit27 Pressure Control 1 Commander
                // Bit28 Pressure Control 2 Commander
                // Bit29 Qsetpoint Access
                // Bit18 AxisVelocity
                // Bit20 AxisPosition
                // Bit0 always present

                bool inputRequiredForFlow = false;
                bool inputRequiredForPosition = false;
                bool inputRequiredForPressure = false;
                bool inputRequiredForAxisVelocity = false;
                bool inputRequiredForAxisPosition = false;

                // Bit 0 alone turns on flow, position and pressure, through this and the next two
                // conditions.
                if (Valrolor.Common.BitOperations.IsBitSet(_deviceCapabilityParameter.Value, 0))
                {
                    inputRequiredForFlow = true;
                }

                // Example: with only bit 26 set (0x04000000), only the position flag is true, so a
                // valve lists just its spool hold set point; with bits 0 and 18 both set, flow,
                // position, pressure and axis velocity are listed.
                if (Valrolor.Common.BitOperations.IsBitSet(_deviceCapabilityParameter.Value, 25) ||
                    Valrolor.Common.BitOperations.IsBitSet(_deviceCapabilityParameter.Value, 26) ||
                    Valrolor.Common.BitOperations.IsBitSet(_deviceCapabilityParameter.Value, 29) ||
                    Valrolor.Common.BitOperations.IsBitSet(_deviceCapabilityParameter.Value, 0))
                {
                    inputRequiredForPosition = true;
                }

                if (Valrolor.Common.BitOperations.IsBitSet(_deviceCapabilityParameter.Value, 27) ||
                    Valrolor.Common.BitOperations.IsBitSet(_deviceCapabilityParameter.Value, 28) ||
                    Valrolor.Common.BitOperations.IsBitSet(_deviceCapabilityParameter.Value, 29) ||
                    Valrolor.Common.BitOperations.IsBitSet(_deviceCapabilityParameter.Value, 0))
                {
                    inputRequiredForPressure = true;
                }

                // Each axis set point depends on exactly one bit, 18 or 20, and not on bit 0.
                if (Valrolor.Common.BitOperations.IsBitSet(_deviceCapabilityParameter.Value, 18))
                {
                    inputRequiredForAxisVelocity = true;
                }

                if (Valrolor.Common.BitOperations.IsBitSet(_deviceCapabilityParameter.Value, 20))
                {
                    inputRequiredForAxisPosition = true;
                }

                if (null != FlowSetPoint && inputRequiredForFlow)
                    Add(FlowSetPoint);

                if (null != SpoolPositionSetPoint && inputRequiredForPosition)
                    Add(SpoolPositionSetPoint);

                // Spool and stroke ring share one flag; a given device has at most one of them
                // non-null.
                if (null != StrokeRingPositionSetPoint && inputRequiredForPosition)
                    Add(StrokeRingPositionSetPoint);

                if (null != PressureSetPoint && inputRequiredForPressure)
                    Add(PressureSetPoint);

                if (null != AxisVelocitySetPoint && inputRequiredForAxisVelocity)
                    Add(AxisVelocitySetPoint);

                if (null != AxisPositionSetPoint && inputRequiredForAxisPosition)
                    Add(AxisPositionSetPoint);
            }

            EnabledChangeNotification();
        }

        /// <summary>
        /// Updates if a setpoint will have an impact on the output.
        /// </summary>
        private void updateIsEffectiveFlags()
        {
            // No control mode parameter means the flags are never updated by this class.
            if (null != _controlModeDeviceParameter)
            {
                // Effective requires a hold state plus a matching control mode: flow needs 14,
                // spool or stroke ring needs 1, 2 or 5, pressure needs 3, 4, 5 or 14, axis
                // velocity needs 7, and axis position needs 9. Example in Hold: mode 14 makes flow
                // and pressure effective, while mode 2 makes only the position set point
                // effective.
                if (null != FlowSetPoint)
                    FlowSetPoint.IsEffective = AreSetPointsEffective && 14 == _controlModeDeviceParameter.Value;

                if (null != SpoolPositionSetPoint)
                    SpoolPositionSetPoint.IsEffective = AreSetPointsEffective && (1 == _controlModeDeviceParameter.Value || 2 == _controlModeDeviceParameter.Value || 5 == _controlModeDeviceParameter.Value);

                if (null != StrokeRingPositionSetPoint)
                    StrokeRingPositionSetPoint.IsEffective = AreSetPointsEffective && (1 == _controlModeDeviceParameter.Value || 2 == _controlModeDeviceParameter.Value || 5 == _controlModeDeviceParameter.Value);

                if (null != PressureSetPoint)
                    PressureSetPoint.IsEffective = AreSetPointsEffective && (3 == _controlModeDeviceParameter.Value || 4 == _controlModeDeviceParameter.Value || 5 == _controlModeDeviceParameter.Value || 14 == _controlModeDeviceParameter.Value);

                if (null != AxisVelocitySetPoint)
                    AxisVelocitySetPoint.IsEffective = AreSetPointsEffective && 7 == _controlModeDeviceParameter.Value;

                if (null != AxisPositionSetPoint)
                    AxisPositionSetPoint.IsEffective = AreSetPointsEffective && 9 == _controlModeDeviceParameter.Value;
            }
        }

        #endregion

        #region private fields

        /// <summary>
        /// May be null; used only by AreSetPointsEffective.
        /// </summary>
        private readonly StateMachine _stateMachine;
        /// <summary>
        /// May be null; drives the list filter and the one-shot update action.
        /// </summary>
        private readonly IntegerDeviceParameter _deviceCapabilityParameter;
        /// <summary>
        /// May be null, which turns updateIsEffectiveFlags into a no-op.
        /// </summary>
        private readonly IntegerDeviceParameter _controlModeDeviceParameter;

        #endregion
    }
}
