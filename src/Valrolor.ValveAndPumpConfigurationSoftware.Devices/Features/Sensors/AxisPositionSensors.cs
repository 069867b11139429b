/*
 * Keeps a live list of axis position sensors that follows the device parameters positfref[0] to
 * positfref[3], plus sensors added by hand, and reports whether any effective sensor has an input
 * error. Each reference parameter whose value equals a transducer interface number yields one
 * sensor per distinct interface, and parameters pointing at the same interface share that sensor.
 * A change to any reference parameter rebuilds the whole list through updateList, while state
 * machine and ctlmod changes only recompute each sensor's IsEffective flag. Sensor events are
 * forwarded as IsErrorActive changes, and the value parameters of matched interfaces are offered
 * for monitoring.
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
    /// This class validates whether axis position is a valid combination.
    /// </summary>
    public class AxisPositionSensors : NotifyChangeCollection<AxisPositionSensor>, IDeviceParameterMonitorItem
    {
        private readonly IHydraulicDeviceModel _deviceModel;
        private readonly StateMachine.StateMachine _stateMachine;
        /// <summary>
        /// Sensors added through AddAxisPositionSensor. They survive rebuilds and are listed after
        /// the parameter-driven ones, until a reference parameter claims their transducer
        /// interface.
        /// </summary>
        private readonly List<AxisPositionSensor> _additionalAxisPositionSensors = new List<AxisPositionSensor>();
        /// <summary>
        /// The ctlmod parameter. When the device has none, no sensor is ever effective.
        /// </summary>
        private readonly IntegerDeviceParameter _controlModeDeviceParameter;
        /// <summary>
        /// The positfref parameters found on the device, in index order. Rebuilds walk them in this
        /// order, which sets the first-seen order used for axisNumber.
        /// </summary>
        private readonly List<IntegerDeviceParameter> _referenceDeviceParameterList = new List<IntegerDeviceParameter>();
        private readonly TransducerInterfacesList _transducerInterfaces;
        /// <summary>
        /// Value parameters of the transducer interfaces currently matched by reference parameters,
        /// one per distinct interface. The list is refilled on each rebuild and exposed through
        /// IDeviceParameterMonitorItem.
        /// </summary>
        private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="deviceModel">The device model.</param>
        /// <param name="stateMachine">The state machine.</param>
        /// <param name="transducerInterfaces">The available transducer interfaces.</param>
        /// <param name="changeAction">Action to inform the application about a change for the project.</param>
        public AxisPositionSensors(IHydraulicDeviceModel deviceModel, StateMachine.StateMachine stateMachine, TransducerInterfacesList transducerInterfaces, Action changeAction)
            : base(null)
        {
            _deviceModel = deviceModel;
            _stateMachine = deviceModel.StateMachine;
            // When stateMachine is null, no subscription is made, and the flags are re-evaluated
            // only on ctlmod changes, rebuilds and manual adds.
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

            // Looked up once by name. If the parameter is missing or is not an integer parameter,
            // the as-cast yields null and updateIsEffectiveFlag marks every sensor as not
            // effective.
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
            // Probes positfref[0] through positfref[3]. Absent indices are skipped, so the list
            // may hold fewer than four parameters.
            for (int i = 0; i < 4; i++)
            {
                if (deviceModel.DeviceShell.DeviceParameterList.Find($"positfref[{i}]") is IntegerDeviceParameter deviceParameter)
                {
                    deviceParameter.PropertyChanged += (s, a) =>
                    {
                        if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                        {
                            // Any change of one reference value rebuilds the whole sensor list,
                            // not just the affected sensor.
                            updateList();
                        }
                    };
                    _referenceDeviceParameterList.Add(deviceParameter);
                }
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
                foreach (AxisPositionSensor item in Items)
                {
                    // A sensor counts only while both its input error and its IsEffective flag are
                    // set. An error on a sensor that is not effective is ignored.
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
                // Without a state machine, no state counts as effective.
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
        /// Adds a generic axis position sensor with the given <see cref="TransducerInterface"/>.
        /// </summary>
        /// <param name="transducerInterface">The associated transucer interface.</param>
        public void AddAxisPositionSensor(TransducerInterface transducerInterface)
        {
            // A null interface is ignored. An interface already used by any listed sensor,
            // parameter-driven or manual, is also ignored, so no two sensors share an interface.
            if (transducerInterface != null)
            {
                foreach (var item in Items)
                {
                    if (item.TransducerInterface == transducerInterface)
                    {
                        return;
                    }
                }

                // The name key uses the current count, so with two sensors listed the new one gets
                // AxisPositionSensor3Name; the next rebuild renumbers it. The new sensor has no
                // reference parameters, so its ChangeTransducerInterface only swaps the interface
                // locally instead of writing to the device.
                AxisPositionSensor deviceAxisPositionSensor = new AxisPositionSensor(_deviceModel, transducerInterface, Properties.Resources.ResourceManager, $"AxisPositionSensor{Items.Count + 1}Name", $"AxisPositionSensor{Items.Count + 1}Description");
                _additionalAxisPositionSensors.Add(deviceAxisPositionSensor);
                updateIsEffectiveFlag(deviceAxisPositionSensor);
                deviceAxisPositionSensor.PropertyChanged += axisPositionSensor_PropertyChanged;
                Add(deviceAxisPositionSensor);
                // Raised because the new sensor may already be effective and carry an input error.
                OnPropertyChanged<AxisPositionSensors>(x => x.IsErrorActive);
            }
        }

        private void updateList()
        {
            foreach (AxisPositionSensor item in Items)
            {
                // Old parameter-driven sensor instances are detached from their interfaces and
                // handlers before they are dropped. New instances are created below. Manually added
                // sensors are kept and only lose their handlers here.
                if (!_additionalAxisPositionSensors.Contains(item))
                {
                    item.TransducerInterface = null;
                }
                item.PropertyChanged -= axisPositionSensor_PropertyChanged;
            }
            DisabledChangeNotification();
            Clear();
            _deviceParameterMonitorList.Clear();

            // Keyed by transducer interface number, so the Add loop below orders parameter-driven
            // sensors by interface number, not by parameter index.
            SortedList<int, AxisPositionSensor> deviceAxisPositionSensors = new SortedList<int, AxisPositionSensor>();
            // Counts distinct interfaces in first-seen order. It is used only for the provisional
            // name keys, which the rename loop below replaces.
            int axisNumber = 1;
            if (_referenceDeviceParameterList != null && _transducerInterfaces != null)
            {
                foreach (IntegerDeviceParameter item in _referenceDeviceParameterList)
                {
                    foreach (TransducerInterface transducerInterface in _transducerInterfaces)
                    {
                        // A reference value that matches no interface number yields no sensor. One
                        // example is the 0 written by ChangeTransducerInterface(null) when no
                        // interface has number 0.
                        if (item.Value == transducerInterface.Number)
                        {
                            // A second reference parameter pointing at the same interface joins
                            // the existing sensor, so ChangeTransducerInterface later writes both
                            // parameters together.
                            if (deviceAxisPositionSensors.ContainsKey(transducerInterface.Number))
                            {
                                deviceAxisPositionSensors[transducerInterface.Number].ReferenceDeviceParameterList.Add(item);
                            }
                            else
                            {
                                _deviceParameterMonitorList.Add(transducerInterface.ValueParameter);
                                deviceAxisPositionSensors.Add(transducerInterface.Number, new AxisPositionSensor(_deviceModel, transducerInterface, Properties.Resources.ResourceManager, $"AxisPositionSensor{axisNumber}Name", $"AxisPositionSensor{axisNumber}Description"));
                                deviceAxisPositionSensors[transducerInterface.Number].ReferenceDeviceParameterList.Add(item);
                                updateIsEffectiveFlag(deviceAxisPositionSensors[transducerInterface.Number]);
                                // A manual sensor on the same interface is detached and dropped,
                                // because the parameter-driven sensor now stands for that
                                // interface. The break is needed because the list is modified
                                // while it is being enumerated.
                                foreach (AxisPositionSensor deviceAxisPositionSensor in _additionalAxisPositionSensors)
                                {
                                    if (deviceAxisPositionSensor.TransducerInterface == transducerInterface)
                                    {
                                        deviceAxisPositionSensor.TransducerInterface = null;
                                        _additionalAxisPositionSensors.Remove(deviceAxisPositionSensor);
                                        break;
                                    }
                                }
                                ++axisNumber;
                            }
                        }
                    }
                }
            }

            foreach (var item in deviceAxisPositionSensors)
            {
                // Renames by final position. With positfref[0]=3, positfref[1]=1, positfref[2]=3
                // and interfaces 1 to 4, sensor 3 is created first as axis 1 and also takes
                // positfref[2], and sensor 1 is created as axis 2. The sorted order then names
                // sensor 1 AxisPositionSensor1 and sensor 3 AxisPositionSensor2.
                item.Value.ChangeLocalizedNameAndDescription(Properties.Resources.ResourceManager, $"AxisPositionSensor{Items.Count + 1}Name", $"AxisPositionSensor{Items.Count + 1}Description");
                Add(item.Value);
            }

            foreach (var item in _additionalAxisPositionSensors)
            {
                // Manual sensors are numbered after the parameter-driven ones, for example 3 and 4
                // in the case above.
                item.ChangeLocalizedNameAndDescription(Properties.Resources.ResourceManager, $"AxisPositionSensor{Items.Count + 1}Name", $"AxisPositionSensor{Items.Count + 1}Description");
                Add(item);
            }

            // Subscribed only after all adds, mirroring the unsubscription at the top, so each
            // listed sensor holds one handler from this collection.
            foreach (AxisPositionSensor item in Items)
            {
                item.PropertyChanged += axisPositionSensor_PropertyChanged;
            }

            // The rebuild runs between DisabledChangeNotification and EnabledChangeNotification.
            // IsErrorActive is then raised once for the new set.
            EnabledChangeNotification();
            OnPropertyChanged<AxisPositionSensors>(x => x.IsErrorActive);
        }

        private void axisPositionSensor_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Both properties feed IsErrorActive, so a change to either one re-raises it. Other
            // sensor properties are not forwarded.
            if (args.PropertyName == nameof(Sensor.IsInputErrorActive))
            {
                OnPropertyChanged<AxisPositionSensors>(x => x.IsErrorActive);
            }
            if (args.PropertyName == nameof(Sensor.IsEffective))
            {
                OnPropertyChanged<AxisPositionSensors>(x => x.IsErrorActive);
            }
        }

        /// <summary>
        /// Called on state machine and ctlmod changes. It recomputes every listed sensor, manual
        /// ones included.
        /// </summary>
        private void updateIsEffectiveFlags()
        {
            foreach (AxisPositionSensor axisPositionSensor in Items)
            {
                updateIsEffectiveFlag(axisPositionSensor);
            }
        }

        private void updateIsEffectiveFlag(AxisPositionSensor axisPositionSensor)
        {
            // A sensor is effective only while the state machine is in Active, FaultReaction, Hold
            // or FaultHold and ctlmod equals 9.
            axisPositionSensor.IsEffective = AreSensorsEffective && _controlModeDeviceParameter != null && _controlModeDeviceParameter.Value == 9;
        }

        bool IDeviceParameterMonitorItem.IgnorePausedFlag => false;

        /// <summary>
        /// Returns the same list instance each time, so monitoring sees the contents refilled by
        /// each rebuild.
        /// </summary>
        IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList => _deviceParameterMonitorList;
    }
}
