/*
 * Decides whether a pressure-compensated flow control function applies to the current device, and
 * publishes the signal names that describe it. It also creates four sub-function objects, each
 * given this instance as its owner. The constructor attaches change handlers to the state machine,
 * the device model and the input C parameter. These handlers only re-announce dependent read-only
 * properties through OnPropertyChanged, because IsExisting, IsEffective and the signal names are
 * recomputed on every read. The device parameters to monitor are held in a private list and
 * exposed through IDeviceParameterMonitorItem.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller
{

    /// <summary>
    /// Pressure compensated flow controller Features.Controller
    /// </summary>
    public class PressureCompensatedFlowController  : NotifyPropertyChangedItem, IDeviceParameterMonitorItem
    {

        #region Members

        /// <summary>
        /// List of device parameters which should be monitored for a device parameter list run (see interface IDeviceParameterMonitorItem)
        /// </summary>
        private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();

        #endregion

        #region Constructors

        /// <summary>
        /// CTOR
        /// </summary>
        public PressureCompensatedFlowController(IDeviceModel deviceModel, StateMachine.StateMachine stateMachine)
        {
            // DeviceModel must be assigned before the sub-function objects are created below,
            // because FlowSettings and ActualFlow read DeviceModel.DeviceShell back through the
            // controller passed to them.
            DeviceModel = deviceModel;
            StateMachine = stateMachine;

            // The state machine may be null; then only its handler is skipped, and the rest of
            // construction runs as usual.
            if (stateMachine != null)
            {
                stateMachine.PropertyChanged += (s, a) =>
                                                {
                                                    // The property name is compared as a string literal,
                                                    // so it must match the state machine's property name
                                                    // exactly for the five notifications to fire.
                                                    if (a.PropertyName == "CurrentState")
                                                    {
                                                        OnPropertyChanged(nameof(IsExisting));
                                                        OnPropertyChanged(nameof(IsEffective));
                                                        OnPropertyChanged(nameof(EffectiveInputSignalName));
                                                        OnPropertyChanged(nameof(EffectiveOutputSignalName));
                                                        OnPropertyChanged(nameof(EffectiveSignalName));
                                                    }
                                                };
            }
            // Unlike the state machine, deviceModel is dereferenced here without a null check, and
            // again when parameters are looked up, so a null device model throws during
            // construction.
            deviceModel.PropertyChanged += (s, a) =>
                {
                    // Only these three device model property names raise notifications here; a
                    // change to any other model property raises none of the five.
                    if (a.PropertyName == "SelectedControlMode" ||
                        a.PropertyName == "HardwareGeneration" ||
                        a.PropertyName == "StageType")
                    {
                        OnPropertyChanged(nameof(IsExisting));
                        OnPropertyChanged(nameof(IsEffective));
                        OnPropertyChanged(nameof(EffectiveInputSignalName));
                        OnPropertyChanged(nameof(EffectiveOutputSignalName));
                        OnPropertyChanged(nameof(EffectiveSignalName));
                    }
                };

            // FirstOrDefault yields null when no parameter in the shell has this internal name,
            // and that null is what the property holds.
            flwctloutDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.GetAll().FirstOrDefault(x => x.InternalName == "flwctlout");

            Internal = new PressureCompensatedFlowControllerInternal(this);
            FlowSettings = new PressureCompensatedFlowControllerFlowSettings(this);
            LoadCompensation = new PressureCompensatedFlowControllerLoadCompensation(this);
            // ActualFlow sets its IsASideOfSwitchActive at construction from flwdem's current
            // numeric value, true when it is greater than zero, and keeps it updated on later
            // Value changes.
            ActualFlow = new PressureCompensatedFlowControllerActualFlow(this);

            // Locking the list's SyncRoot serializes this addition with any other code that locks
            // the same SyncRoot; FlowSettings and ActualFlow lock their own lists the same way.
            lock (((ICollection)_deviceParameterMonitorList).SyncRoot)
            {
                _deviceParameterMonitorList.Add(flwctloutDeviceParameter);
            }

            // Prüfung ob PQ Regler mitgeführt werden muss abhängig von der C-Schnittstelle
            InputCInterfaceNumberDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.GetAll().FirstOrDefault(x => x.InternalName == "cmpprsitfps") as IntegerDeviceParameter;
            // The as cast leaves this property null both when cmpprsitfps is missing and when it
            // is not an IntegerDeviceParameter; then no handler is attached and IsInputCConnected
            // stays false.
            if (InputCInterfaceNumberDeviceParameter != null)
            {
                InputCInterfaceNumberDeviceParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == "Value")
                    {
                        // Only a change to Value re-announces IsInputCConnected, which is true for
                        // any value above zero, e.g. 1, and false for 0 or a negative value.
                        OnPropertyChanged<PressureCompensatedFlowController>(x => x.IsInputCConnected);
                    }
                };
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Return true if this function is existing for this device
        /// </summary>
        public bool IsExisting
        {
            get
            {
                // Pattern matching takes the first case whose interface the model implements, so a
                // model implementing more than one of these interfaces is judged by the earliest
                // case listed.
                switch (DeviceModel)
                {
                    // For a radial piston pump every path ends in false: the four listed
                    // generations return false directly, and any other generation breaks out to
                    // the final return false.
                    case IRadialPistonPumpDeviceModel radialPistonPumpDeviceModel:
                        {
                            switch (radialPistonPumpDeviceModel.HardwareGeneration)
                            {
                                case HydraulicDeviceHardwareGeneration.Div:
                                case HydraulicDeviceHardwareGeneration.Nvce:
                                case HydraulicDeviceHardwareGeneration.X15:
                                case HydraulicDeviceHardwareGeneration.Dcv4:
                                return false;
                        }

                        break;
                    }
                    // A valve exists only in these four generations and then only in FlowControl
                    // or PFlowControl mode; e.g. a digital control valve of generation Dcv4 in
                    // FlowControl yields true, while the same valve in any other mode or an
                    // unlisted generation yields false.
                    case IDigitalControlValveDeviceModel digitalControlValveDeviceModel:
                        {
                            switch (digitalControlValveDeviceModel.HardwareGeneration)
                            {
                                case HydraulicDeviceHardwareGeneration.Div:
                                case HydraulicDeviceHardwareGeneration.Nvce:
                                case HydraulicDeviceHardwareGeneration.X15:
                                case HydraulicDeviceHardwareGeneration.Dcv4:
                                return digitalControlValveDeviceModel.SelectedControlMode ==
                                       DigitalControlValveControlMode.FlowControl ||
                                       digitalControlValveDeviceModel.SelectedControlMode ==
                                       DigitalControlValveControlMode.PFlowControl;
                        }

                        break;
                    }
                    // Same rule as for the digital control valve, applied to the axis control
                    // valve's own control mode enumeration.
                    case IAxisControlValveDeviceModel axisControlValveDeviceModel:
                        {
                            switch (axisControlValveDeviceModel.HardwareGeneration)
                            {
                                case HydraulicDeviceHardwareGeneration.Div:
                                case HydraulicDeviceHardwareGeneration.Nvce:
                                case HydraulicDeviceHardwareGeneration.X15:
                                case HydraulicDeviceHardwareGeneration.Dcv4:
                                return axisControlValveDeviceModel.SelectedControlMode == AxisControlValveControlMode.FlowControl ||
                                       axisControlValveDeviceModel.SelectedControlMode ==
                                       AxisControlValveControlMode.PFlowControl;
                        }

                        break;
                    }
                }

                // Reached by unlisted hardware generations through their break, and by any device
                // model that implements none of the three interfaces.
                return false;
            }
        }

        /// <summary>
        /// Return true if this function is effective for this device
        /// </summary>
        public bool IsEffective
        {
            get
            {
                // Starts from IsExisting and then applies the same interface, generation and mode
                // tests again, so with the cases shown it returns true exactly when IsExisting
                // does.
                if (!IsExisting)
                {
                    return false;
                }

                switch (DeviceModel)
                {
                    case IRadialPistonPumpDeviceModel radialPistonPumpDeviceModel:
                        {
                            switch (radialPistonPumpDeviceModel.HardwareGeneration)
                            {
                                case HydraulicDeviceHardwareGeneration.Div:
                                case HydraulicDeviceHardwareGeneration.Nvce:
                                case HydraulicDeviceHardwareGeneration.X15:
                                case HydraulicDeviceHardwareGeneration.Dcv4:
                                return false;
                            }
                            break;
                        }
                    case IDigitalControlValveDeviceModel digitalControlValveDeviceModel:
                        {
                            switch (digitalControlValveDeviceModel.HardwareGeneration)
                            {
                                case HydraulicDeviceHardwareGeneration.Div:
                                case HydraulicDeviceHardwareGeneration.Nvce:
                                case HydraulicDeviceHardwareGeneration.X15:
                                case HydraulicDeviceHardwareGeneration.Dcv4:
                                    // Builds a two-element array on each read and tests
                                    // membership, which gives the same result as the two equality
                                    // comparisons in IsExisting.
                                    return new[]
                                    {
                                        DigitalControlValveControlMode.FlowControl,
                                        DigitalControlValveControlMode.PFlowControl
                                    }.Contains(digitalControlValveDeviceModel.SelectedControlMode);
                            }
                            break;
                        }
                    case IAxisControlValveDeviceModel axisControlValveDeviceModel:
                        {
                            switch (axisControlValveDeviceModel.HardwareGeneration)
                            {
                                case HydraulicDeviceHardwareGeneration.Div:
                                case HydraulicDeviceHardwareGeneration.Nvce:
                                case HydraulicDeviceHardwareGeneration.X15:
                                case HydraulicDeviceHardwareGeneration.Dcv4:
                                    return new[]
                                    {
                                        AxisControlValveControlMode.FlowControl, AxisControlValveControlMode.PFlowControl
                                    }.Contains(axisControlValveDeviceModel.SelectedControlMode);
                            }
                            break;
                        }
                }
                return false;
            }
        }

        /// <summary>
        /// Input signal name of device parameter for PC FlowSetPointConditioning Modul (appears in the IST)
        /// </summary>
        public string InputSignalName
        {
            get
            {
                // Pumps are checked first and get an empty input name, so a pump model never
                // reaches the valve branch.
                if (DeviceModel is IRadialPistonPumpDeviceModel)
                {
                    return "";
                }
                if (DeviceModel is IValveDeviceModel valveDeviceModel)
                {
                    // When the flow set point conditioning is effective, the input is that
                    // conditioning's signal name with the suffix "|2", e.g. "S" gives "S|2";
                    // otherwise the conditioning's own input signal name is passed through
                    // unchanged.
                    if (valveDeviceModel.FlowSetPointConditionings.IsEffective)
                    {
                        return $"{valveDeviceModel.FlowSetPointConditionings.SignalName}|2";
                    }
                    else
                    {
                        return valveDeviceModel.FlowSetPointConditionings.InputSignalName;
                    }
                }
                // Any model that is neither a pump nor an IValveDeviceModel also gets an empty
                // name.
                return "";
            }
        }

        /// <summary>
        /// Input signal name of device parameter for command value
        /// </summary>
        public string EffectiveInputSignalName
        {
            get
            {
                // The input and output names fall back to an empty string when the function is not
                // effective, while EffectiveSignalName falls back to "IGNORE".
                if (!IsEffective)
                {
                    return "";
                }

                return InputSignalName;
            }
        }

        /// <summary>
        /// Output signal names of device parameter for output signal
        /// </summary>
        public string EffectiveOutputSignalName
        {
            get
            {
                if (!IsEffective)
                {
                    return "";
                }

                // The result has the form "<type name>|1". For example,
                // "PressureCompensatedFlowController|1".
                return $"{SignalName}|1";
            }
        }

        /// <summary>
        /// Signal Name of the PressureCompensatedFlowController function
        /// </summary>
        public string SignalName { get { return GetType().Name; } }

        /// <summary>
        /// Signal Name of the PressureCompensatedFlowController function if the feature is effective, otherwise IGNORE
        /// </summary>
        public string EffectiveSignalName
        {
            get
            {
                if (!IsEffective)
                {
                    // The marker string "IGNORE" is returned instead of an empty string;
                    // SignalName comes from the runtime type name, so a derived class would report
                    // its own name.
                    return "IGNORE";
                }

                return SignalName;
            }
        }
        
        /// <summary>
        /// Returns whether Input C ist connected. Is used to determine if PQ controller path needs to be displayed
        /// </summary>
        public bool IsInputCConnected => !(InputCInterfaceNumberDeviceParameter is null) && InputCInterfaceNumberDeviceParameter.Value > 0;

        /// <summary>
        /// The device model
        /// </summary>
        public IDeviceModel DeviceModel { get; private set; }

        /// <summary>
        /// The state machine
        /// </summary>
        public StateMachine.StateMachine StateMachine { get; private set; }

        /// <summary>
        /// Device parameter "flwctlout" of flow controller Features/Controller
        /// </summary>
        public DeviceParameter flwctloutDeviceParameter { get; private set; }

        /// <summary>
        /// Features/Controller, sub-function "Internal"
        /// </summary>
        public PressureCompensatedFlowControllerInternal Internal { get; private set; }

        /// <summary>
        /// Features/Controller, sub-function "Flow Settings"
        /// </summary>
        public PressureCompensatedFlowControllerFlowSettings FlowSettings { get; private set; }

        /// <summary>
        /// Features/Controller, sub-function "Load Compensation"
        /// </summary>
        public PressureCompensatedFlowControllerLoadCompensation LoadCompensation { get; private set; }

        /// <summary>
        /// Features/Controller, sub-function "Actual Flow"
        /// </summary>
        public PressureCompensatedFlowControllerActualFlow ActualFlow { get; private set; }

        /// <summary>
        /// Input C device parameter (required to show PQ controller when input C is connected)
        /// </summary>
        public IntegerDeviceParameter InputCInterfaceNumberDeviceParameter { get; private set; }

        #endregion

        #region IDeviceParameterMonitorItem Members

        /// <summary>
        /// Both interface members are implemented explicitly, so they are reachable only through an
        /// IDeviceParameterMonitorItem reference; IgnorePausedFlag is fixed at false.
        /// </summary>
        bool IDeviceParameterMonitorItem.IgnorePausedFlag => false;

        /// <summary>
        /// Returns the private list itself rather than a copy, so callers holding the interface see
        /// and can change the same instance that the constructor filled under its SyncRoot lock.
        /// </summary>
        IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList => _deviceParameterMonitorList;

        #endregion

    }
}
