/*
 * Builds the list of fieldbus set points that a valve or radial piston pump exposes, and tracks
 * which of them currently act on the device. The constructor looks up device parameters by key and
 * creates one FieldBusSetPoint for each parameter it finds. It then fills the collection once with
 * updateList, using the capability value, and sets each IsEffective flag with
 * updateIsEffectiveFlags. Later changes of the state machine's CurrentState or of the control mode
 * Value recompute only those flags. A change of the capability Value instead calls the supplied
 * update action once, and this class never rebuilds the list itself.
 */
using System;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SetPoints
{
    using Inputs;
    using Properties;
    using StateMachine;

    /// <summary>
    /// Lists the set points of the fieldbus interface.
    /// </summary>
    public class FieldBusSetPoints : Common.NotifyChangeCollection<FieldBusSetPoint>
    {
        #region constructors, destructors

        /// <summary>
        /// Constructs a new instance of the FieldBusSetPoints class.
        /// </summary>
        /// <param name="updateAction">Action to update the lists.</param>
        /// <param name="deviceModel">Device model to search for needed device parameters.</param>
        /// <param name="stateMachine">StateMachine of this device.</param>
        /// <param name="fieldBusInputs">FieldBusInputs of this device.</param>
        /// <param name="changeAction">Action called when a property of an element changed.</param>
        public FieldBusSetPoints(Action updateAction, IDeviceModel deviceModel, StateMachine stateMachine, FieldBusInputs fieldBusInputs, Action changeAction)
        {
            // Kept in a property so the capability handler can invoke it on the first Value change
            // and then clear it; later capability changes do nothing.
            UpdateAction = updateAction;

            // Assigned before the first updateIsEffectiveFlags call because AreSetPointsEffective
            // reads this field; a null state machine makes AreSetPointsEffective false, and no
            // state subscription is made.
            _stateMachine = stateMachine;

            if (null != stateMachine)
                stateMachine.PropertyChanged += (s, a) =>
                {
                    if ("CurrentState" == a.PropertyName)
                        updateIsEffectiveFlags();
                };

            // deviceModel must be non-null because it is dereferenced here without a check; the
            // cast yields null if "devcap" is missing or is not an IntegerDeviceParameter, and
            // updateList then admits every set point that exists.
            _deviceCapabilityParameter = deviceModel.DeviceShell.DeviceParameterList.Find("devcap") as IntegerDeviceParameter;
            if (null != _deviceCapabilityParameter)
                _deviceCapabilityParameter.PropertyChanged += (s, a) =>
                {
                    // One-shot handler: after the first Value change the action is set to null, so
                    // a second capability change invokes nothing.
                    if ("Value" == a.PropertyName && UpdateAction != null)
                    {
                        UpdateAction();
                        UpdateAction = null;
                    }
                };

            // If "ctlmod" is missing or is not an integer parameter, updateIsEffectiveFlags does
            // nothing and each IsEffective keeps whatever value FieldBusSetPoint starts with.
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
                // Each set point is created only if its parameter exists; a missing key leaves the
                // property null, and both updateList and updateIsEffectiveFlags skip it. A model
                // that is neither a valve nor a pump gets no set points, so the list stays empty.
                DeviceParameter flowSetPoint = deviceModel.DeviceShell.DeviceParameterList.Find("flwset");
                if (null != flowSetPoint)
                    FlowSetPoint = new FieldBusSetPoint("FieldBusFlowSetPoint", "FlowSetPoint", deviceModel, flowSetPoint, fieldBusInputs, Resources.ResourceManager, "FlowSetPointName", "FlowSetPointDescription");

                // Div hardware reads the position set point from "splset" and other generations
                // read it from "qset"; either way it lands in SpoolPositionSetPoint with the same
                // ids, so the rest of the class treats both alike.
                if ((deviceModel as IValveDeviceModel).HardwareGeneration == HydraulicDeviceHardwareGeneration.Div)
                {
                    DeviceParameter spoolPositionSetPoint = deviceModel.DeviceShell.DeviceParameterList.Find("splset");
                    if (null != spoolPositionSetPoint)
                        SpoolPositionSetPoint = new FieldBusSetPoint("FieldBusPositionSetPoint", "PositionSetPoint", deviceModel, spoolPositionSetPoint, fieldBusInputs, Resources.ResourceManager, "SpoolPositionSetPointName", "SpoolPositionSetPointDescription");
                }
                else
                {
                    DeviceParameter spoolPositionSetPoint = deviceModel.DeviceShell.DeviceParameterList.Find("qset");
                    if (null != spoolPositionSetPoint)
                        SpoolPositionSetPoint = new FieldBusSetPoint("FieldBusPositionSetPoint", "PositionSetPoint", deviceModel, spoolPositionSetPoint, fieldBusInputs, Resources.ResourceManager, "SpoolPositionSetPointName", "SpoolPositionSetPointDescription");
                }

                DeviceParameter pressureSetPoint = deviceModel.DeviceShell.DeviceParameterList.Find("prsset");
                if (null != pressureSetPoint)
                    PressureSetPoint = new FieldBusSetPoint("FieldBusPressureSetPoint", "PressureSetPoint", deviceModel, pressureSetPoint, fieldBusInputs, Resources.ResourceManager, "PressureSetPointName", "PressureSetPointDescription");

                DeviceParameter axisVelocitySetPoint = deviceModel.DeviceShell.DeviceParameterList.Find("velset");
                if (null != axisVelocitySetPoint)
                    AxisVelocitySetPoint = new FieldBusSetPoint("FieldBusAxisVelocitySetPoint", "AxisVelocitySetPoint", deviceModel, axisVelocitySetPoint, fieldBusInputs, Resources.ResourceManager, "AxisVelocitySetPointName", "AxisVelocitySetPointDescription");

                DeviceParameter axisPositionSetPoint = deviceModel.DeviceShell.DeviceParameterList.Find("posset");
                if (null != axisPositionSetPoint)
                    AxisPositionSetPoint = new FieldBusSetPoint("FieldBusAxisPositionSetPoint", "AxisPositionSetPoint", deviceModel, axisPositionSetPoint, fieldBusInputs, Resources.ResourceManager, "AxisPositionSetPointName", "AxisPositionSetPointDescription");
            }
            // pump
            else if (deviceModel is IRadialPistonPumpDeviceModel)
            {
                // Pumps use the same keys and ids as the valve position set point but store it as
                // StrokeRingPositionSetPoint with stroke ring resource keys; pumps get no flow or
                // axis set points.
                if ((deviceModel as IRadialPistonPumpDeviceModel).HardwareGeneration == HydraulicDeviceHardwareGeneration.Div)
                {
                    DeviceParameter spoolPositionSetPoint = deviceModel.DeviceShell.DeviceParameterList.Find("splset");
                    if (null != spoolPositionSetPoint)
                        StrokeRingPositionSetPoint = new FieldBusSetPoint("FieldBusPositionSetPoint", "PositionSetPoint", deviceModel, spoolPositionSetPoint, fieldBusInputs, Resources.ResourceManager, "StrokeRingPositionSetPointName", "StrokeRingPositionSetPointDescription");
                }
                else
                {
                    DeviceParameter spoolPositionSetPoint = deviceModel.DeviceShell.DeviceParameterList.Find("qset");
                    if (null != spoolPositionSetPoint)
                        StrokeRingPositionSetPoint = new FieldBusSetPoint("FieldBusPositionSetPoint", "PositionSetPoint", deviceModel, spoolPositionSetPoint, fieldBusInputs, Resources.ResourceManager, "StrokeRingPositionSetPointName", "StrokeRingPositionSetPointDescription");
                }

                DeviceParameter pressureSetPoint = deviceModel.DeviceShell.DeviceParameterList.Find("prsset");
                if (null != pressureSetPoint)
                    PressureSetPoint = new FieldBusSetPoint("FieldBusPressureSetPoint", "PressureSetPoint", deviceModel, pressureSetPoint, fieldBusInputs, Resources.ResourceManager, "PressureSetPointName", "PressureSetPointDescription");
            }

            // Needs every set point property assigned first, and runs only here, so the list
            // reflects the capability value at construction time.
            updateList();
            // Runs after updateList, and it also sets flags on set points that the capability
            // filter left out of the list, because it reads the properties, not the list.
            updateIsEffectiveFlags();

            // Assigned after the initial build and flag update, so those Add calls and IsEffective
            // assignments run before the change callback is in place.
            ChangeAction = changeAction;
        }

        #endregion

        #region properties

        /// <summary>
        /// Each of these is null when its parameter was not found or the device type does not use
        /// it.
        /// </summary>
        private FieldBusSetPoint FlowSetPoint { get; set; }
        private FieldBusSetPoint SpoolPositionSetPoint { get; set; }
        private FieldBusSetPoint StrokeRingPositionSetPoint { get; set; }
        private FieldBusSetPoint PressureSetPoint { get; set; }
        private FieldBusSetPoint AxisVelocitySetPoint { get; set; }
        private FieldBusSetPoint AxisPositionSetPoint { get; set; }

        /// <summary>
        /// Returns true if set point changes has effect.
        /// </summary>
        private bool AreSetPointsEffective
        {
            get
            {
                if (null != _stateMachine)
                {
                    // Only Active and FaultReaction count; any other state yields false.
                    if (_stateMachine.CurrentState == StateMachineState.Active || _stateMachine.CurrentState == StateMachineState.FaultReaction)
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
            // Clear and the Adds sit between DisabledChangeNotification and
            // EnabledChangeNotification, and entries go in a fixed order: flow, spool position,
            // stroke ring position, pressure, axis velocity, axis position.
            DisabledChangeNotification();

            Clear();

            // A missing capability parameter or a value of 0 adds every existing set point; only a
            // nonzero value filters.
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

                // Bit 0 enables flow and, through the two conditions below, position and pressure
                // as well.
                if (Valrolor.Common.BitOperations.IsBitSet(_deviceCapabilityParameter.Value, 0))
                {
                    inputRequiredForFlow = true;
                }

                // Example: value 0x20000001 (bits 0 and 29) sets flow, position and pressure but
                // neither axis flag, while a value with only bit 27 set (0x08000000) admits only
                // the pressure set point.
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

                // Axis velocity and axis position each depend on one bit, 18 and 20, with no
                // fallback to bit 0.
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

                // Spool and stroke ring share the position flag; at most one of them is non-null,
                // because valves set only the spool set point and pumps only the stroke ring one.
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
            // Without a control mode parameter no flag is touched, not even when the state
            // changes.
            if (null != _controlModeDeviceParameter)
            {
                // Each flag combines the state check with the control mode values listed for that
                // set point. Example in Active: control mode 5 makes the spool or stroke ring and
                // pressure set points effective but not flow or the axis ones, while 14 makes flow
                // and pressure effective.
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
        /// May be null; read only through AreSetPointsEffective.
        /// </summary>
        private readonly StateMachine _stateMachine;
        /// <summary>
        /// May be null; read by updateList and subscribed to for the one-shot update action.
        /// </summary>
        private readonly IntegerDeviceParameter _deviceCapabilityParameter;
        /// <summary>
        /// May be null, which disables updateIsEffectiveFlags entirely.
        /// </summary>
        private readonly IntegerDeviceParameter _controlModeDeviceParameter;

        #endregion
    }
}
