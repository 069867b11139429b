/*
 * Keeps a live list of axis velocity sensors derived from the single device parameter velitfref,
 * plus sensors added by hand, and reports whether any effective sensor has an input error. When
 * velitfref equals a transducer interface number, one sensor is built for that interface. Because
 * there is only one reference parameter, at most one parameter-driven sensor exists. A velitfref
 * change rebuilds the list through updateList, while state machine and ctlmod changes only
 * recompute IsEffective. Sensor events are forwarded as IsErrorActive changes, and the matched
 * interface's value parameter is offered for monitoring.
 */
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerInterfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using Properties = Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Sensors.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Sensors
{
    /// <summary>
    /// This class validates whether axis velocity is a valid combination.
    /// </summary>
    public class AxisVelocitySensors : NotifyChangeCollection<AxisVelocitySensor>, IDeviceParameterMonitorItem
    {
        private readonly IHydraulicDeviceModel _deviceModel;
        private readonly StateMachine.StateMachine _stateMachine;
        /// <summary>
        /// Sensors added through AddAxisVelocitySensor. They outlive rebuilds and follow the
        /// parameter-driven sensor, unless velitfref comes to point at their interface.
        /// </summary>
        private readonly List<AxisVelocitySensor> _additionalAxisVelocitySensors = new List<AxisVelocitySensor>();
        /// <summary>
        /// The ctlmod parameter. If it is absent, every sensor stays not effective.
        /// </summary>
        private readonly IntegerDeviceParameter _controlModeDeviceParameter;
        /// <summary>
        /// Holds velitfref at most, so the rebuild loop runs over zero or one parameter.
        /// </summary>
        private readonly List<IntegerDeviceParameter> _referenceDeviceParameterList = new List<IntegerDeviceParameter>();
        private readonly TransducerInterfacesList _transducerInterfaces;
        /// <summary>
        /// Holds the value parameter of the interface velitfref points at, or nothing. It is
        /// refilled on every rebuild.
        /// </summary>
        private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="deviceModel">The device model.</param>
        /// <param name="stateMachine">The state machine.</param>
        /// <param name="transducerInterfaces">The available transducer interfaces.</param>
        /// <param name="changeAction">Action to inform the application about a change for the project.</param>
        public AxisVelocitySensors(IHydraulicDeviceModel deviceModel, StateMachine.StateMachine stateMachine, TransducerInterfacesList transducerInterfaces, Action changeAction)
            : base(null)
        {
            _deviceModel = deviceModel;
            _stateMachine = deviceModel.StateMachine;
            // With a null stateMachine there is no state subscription, and flags change only on
            // ctlmod changes, rebuilds and manual adds.
            if (stateMachine != null)
            {
                stateMachine.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == nameof(StateMachine.StateMachine.CurrentState))
                    {
                        updateIsEffectiveFlags();
                    }
                };
            }

            // Looked up once by name. A missing or non-integer parameter leaves null, which keeps
            // every sensor not effective.
            _controlModeDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("ctlmod") as IntegerDeviceParameter;
            if (_controlModeDeviceParameter != null)
            {
                _controlModeDeviceParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                    {
                        updateIsEffectiveFlags();
                    }
                };
            }

            _transducerInterfaces = transducerInterfaces;
            // If the device has no integer velitfref, the list starts with no parameter-driven
            // sensor and never gains one.
            if (deviceModel.DeviceShell.DeviceParameterList.Find("velitfref") is IntegerDeviceParameter deviceParameter)
            {
                deviceParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                    {
                        // Each velitfref value change rebuilds the entire list.
                        updateList();
                    }
                };
                _referenceDeviceParameterList.Add(deviceParameter);
            }
            // Builds the initial list; ChangeAction is assigned only afterwards.
            updateList();
            ChangeAction = changeAction;
        }

        /// <summary>
        /// Gets whether any of the sensors have an error active.
        /// </summary>
        public bool IsErrorActive
        {
            get
            {
                foreach (AxisVelocitySensor item in Items)
                {
                    // An input error counts only on a sensor whose IsEffective flag is also set.
                    if (item.IsInputErrorActive && item.IsEffective)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private bool AreSensorsEffective
        {
            get
            {
                // Without a state machine, sensors are never effective.
                if (_stateMachine != null)
                {
                    if (_stateMachine.CurrentState == StateMachineState.Active ||
                        _stateMachine.CurrentState == StateMachineState.FaultReaction ||
                        _stateMachine.CurrentState == StateMachineState.Hold ||
                        _stateMachine.CurrentState == StateMachineState.FaultHold)
                    {
                        return true;
                    }
                }
                return false;
            }
        }


        /// <summary>
        /// Adds a generic axis velocity sensor with the given <see cref="TransducerInterface"/>.
        /// </summary>
        /// <param name="transducerInterface">The associated transucer interface.</param>
        public void AddAxisVelocitySensor(TransducerInterface transducerInterface)
        {
            // Null is ignored, and so is an interface already held by any listed sensor, which
            // keeps interfaces unique across the list.
            if (transducerInterface != null)
            {
                foreach (var item in Items)
                {
                    if (item.TransducerInterface == transducerInterface)
                    {
                        return;
                    }
                }

                // Every velocity sensor uses the same fixed name and description keys; there is no
                // numbering. With no reference parameters, its ChangeTransducerInterface only
                // swaps the interface locally and writes nothing to the device.
                AxisVelocitySensor deviceAxisVelocitySensor = new AxisVelocitySensor(_deviceModel, transducerInterface, Properties.Resources.ResourceManager, "AxisVelocitySensorName", "AxisVelocitySensorDescription");
                _additionalAxisVelocitySensors.Add(deviceAxisVelocitySensor);
                updateIsEffectiveFlag(deviceAxisVelocitySensor);
                deviceAxisVelocitySensor.PropertyChanged += axisVelocitySensor_PropertyChanged;
                Add(deviceAxisVelocitySensor);
                // Raised because the new sensor may already be effective and report an input
                // error.
                OnPropertyChanged<AxisVelocitySensors>(x => x.IsErrorActive);
            }
        }

        private void updateList()
        {
            foreach (AxisVelocitySensor item in Items)
            {
                // Old parameter-driven sensors are detached from their interfaces, since the rebuild
                // creates new instances. Manual sensors keep theirs. All are detached from handlers.
                if (!_additionalAxisVelocitySensors.Contains(item))
                {
                    item.TransducerInterface = null;
                }
                item.PropertyChanged -= axisVelocitySensor_PropertyChanged;
            }
            DisabledChangeNotification();
            Clear();
            _deviceParameterMonitorList.Clear();

            // Keyed by interface number. With a single reference parameter it holds at most one
            // entry.
            SortedList<int, AxisVelocitySensor> deviceAxisVelocitySensors = new SortedList<int, AxisVelocitySensor>();
            if (_referenceDeviceParameterList != null && _transducerInterfaces != null)
            {
                foreach (IntegerDeviceParameter item in _referenceDeviceParameterList)
                {
                    foreach (TransducerInterface transducerInterface in _transducerInterfaces)
                    {
                        // A velitfref value that equals no interface number, such as the 0 written
                        // by ChangeTransducerInterface(null) when no interface is numbered 0,
                        // produces no parameter-driven sensor.
                        if (item.Value == transducerInterface.Number)
                        {
                            // Only reachable with more than one reference parameter pointing at
                            // the same interface; the parameter then joins the existing sensor.
                            if (deviceAxisVelocitySensors.ContainsKey(transducerInterface.Number))
                            {
                                deviceAxisVelocitySensors[transducerInterface.Number].ReferenceDeviceParameterList.Add(item);
                            }
                            else
                            {
                                _deviceParameterMonitorList.Add(transducerInterface.ValueParameter);
                                deviceAxisVelocitySensors.Add(transducerInterface.Number, new AxisVelocitySensor(_deviceModel, transducerInterface, Properties.Resources.ResourceManager, "AxisVelocitySensorName", "AxisVelocitySensorDescription"));
                                deviceAxisVelocitySensors[transducerInterface.Number].ReferenceDeviceParameterList.Add(item);
                                updateIsEffectiveFlag(deviceAxisVelocitySensors[transducerInterface.Number]);
                                // A manual sensor on the same interface is removed and detached,
                                // because the parameter-driven sensor takes its place. The break
                                // ends the enumeration right after the list is modified.
                                foreach (AxisVelocitySensor deviceAxisVelocitySensor in _additionalAxisVelocitySensors)
                                {
                                    if (deviceAxisVelocitySensor.TransducerInterface == transducerInterface)
                                    {
                                        _additionalAxisVelocitySensors.Remove(deviceAxisVelocitySensor);
                                        deviceAxisVelocitySensor.TransducerInterface = null;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            foreach (var item in deviceAxisVelocitySensors)
            {
                // Reapplies the same fixed keys, so names do not depend on position the way the
                // position sensors' names do.
                item.Value.ChangeLocalizedNameAndDescription(Properties.Resources.ResourceManager, "AxisVelocitySensorName", "AxisVelocitySensorDescription");
                Add(item.Value);
            }

            foreach (var item in _additionalAxisVelocitySensors)
            {
                // Manual sensors are appended after the parameter-driven one with the same fixed
                // name.
                item.ChangeLocalizedNameAndDescription(Properties.Resources.ResourceManager, "AxisVelocitySensorName", "AxisVelocitySensorDescription");
                Add(item);
            }

            // Resubscribes every listed sensor once, mirroring the unsubscription at the start of
            // the rebuild.
            foreach (AxisVelocitySensor item in Items)
            {
                item.PropertyChanged += axisVelocitySensor_PropertyChanged;
            }

            // Notifications resume after Clear and the re-adds, and IsErrorActive is raised once
            // for the rebuilt set.
            EnabledChangeNotification();
            OnPropertyChanged<AxisVelocitySensors>(x => x.IsErrorActive);
        }

        private void axisVelocitySensor_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Changes to either input error or effectiveness alter IsErrorActive, so both re-raise
            // it.
            if (args.PropertyName == nameof(Sensor.IsInputErrorActive))
            {
                OnPropertyChanged<AxisVelocitySensors>(x => x.IsErrorActive);
            }
            if (args.PropertyName == nameof(Sensor.IsEffective))
            {
                OnPropertyChanged<AxisVelocitySensors>(x => x.IsErrorActive);
            }
        }

        /// <summary>
        /// Runs on state machine and ctlmod changes and covers manual sensors too.
        /// </summary>
        private void updateIsEffectiveFlags()
        {
            foreach (AxisVelocitySensor axisVelocitySensor in Items)
            {
                updateIsEffectiveFlag(axisVelocitySensor);
            }
        }

        private void updateIsEffectiveFlag(AxisVelocitySensor axisVelocitySensor)
        {
            // A sensor is effective only in Active, FaultReaction, Hold or FaultHold and when
            // ctlmod equals 7.
            axisVelocitySensor.IsEffective = AreSensorsEffective && _controlModeDeviceParameter != null && _controlModeDeviceParameter.Value == 7;
        }

        bool IDeviceParameterMonitorItem.IgnorePausedFlag => false;

        /// <summary>
        /// Returns the same list instance, so monitoring follows each rebuild's contents.
        /// </summary>
        IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList => _deviceParameterMonitorList;
    }
}
