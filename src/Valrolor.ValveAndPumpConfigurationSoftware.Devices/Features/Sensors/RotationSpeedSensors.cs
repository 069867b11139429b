/*
 * Maintains the rotation speed sensors of a hydraulic device, built from the single rpmitfnum
 * parameter that names a transducer interface, plus any sensors added by hand. A change of
 * rpmitfnum rebuilds the list through updateList. State machine and control mode changes only
 * recompute IsEffective, which requires an effective state and the RotationSpeed control mode.
 * IsErrorActive is true when an effective sensor reports an input error, and it is re-raised
 * whenever either flag of a listed sensor changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerInterfaces;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Sensors
{
    public class RotationSpeedSensors : NotifyChangeCollection<RotationSpeedSensor>, IDeviceParameterMonitorItem
    {
        private readonly IHydraulicDeviceModel _deviceModel;
        private readonly StateMachine.StateMachine _stateMachine;
        private readonly IntegerDeviceParameter _controlModeDeviceParameter;
        private readonly TransducerInterfacesList _transducerInterfaces;
        /// <summary>
        /// Sensors from AddRotationSpeedSensor. They are re-added after each rebuild until
        /// rpmitfnum points at their interface.
        /// </summary>
        private readonly List<RotationSpeedSensor> _additionalRotationSpeedSensors = new List<RotationSpeedSensor>();
        /// <summary>
        /// Holds at most rpmitfnum, so the rebuild yields at most one referenced sensor.
        /// </summary>
        private readonly List<IntegerDeviceParameter> _referenceDeviceParameterList = new List<IntegerDeviceParameter>();
        /// <summary>
        /// Value parameter of the referenced interface, cleared and refilled by updateList.
        /// </summary>
        private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();

        public RotationSpeedSensors(IHydraulicDeviceModel deviceModel, StateMachine.StateMachine stateMachine, TransducerInterfacesList transducerInterfaces, Action changeAction)
            : base(null)
        {
            _deviceModel = deviceModel;
            // Taken from the device model rather than from the constructor argument:
            // AreSensorsEffective reads this instance, while the constructor subscribes to the
            // argument's state changes.
            _stateMachine = deviceModel.StateMachine;

            if (stateMachine != null)
            {
                stateMachine.PropertyChanged += (s, a) => { if (a.PropertyName == "CurrentState") updateIsEffectiveFlags(); };
            }

            _controlModeDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("ctlmod") as IntegerDeviceParameter;

            if (_controlModeDeviceParameter != null)
            {
                _controlModeDeviceParameter.PropertyChanged += (s, a) => { if (a.PropertyName == "Value") updateIsEffectiveFlags(); };
            }

            _transducerInterfaces = transducerInterfaces;

            IntegerDeviceParameter rotationSpeedTransducerParameter = deviceModel.DeviceShell.DeviceParameterList.Find("rpmitfnum") as IntegerDeviceParameter;
            if (rotationSpeedTransducerParameter != null)
            {
                // A new interface number rebuilds the whole list, which discards the old
                // referenced sensor.
                rotationSpeedTransducerParameter.PropertyChanged += (s, a) => { if (a.PropertyName == "Value") updateList(); };
                _referenceDeviceParameterList.Add(rotationSpeedTransducerParameter);
            }

            // Runs before ChangeAction is assigned, so the callback is not yet in place for the
            // first fill.
            updateList();

            ChangeAction = changeAction;
        }

        public bool IsErrorActive
        {
            get
            {
                foreach (RotationSpeedSensor sensor in Items)
                {
                    // An unused sensor with an input error leaves the collection error off.
                    if (sensor.IsInputErrorActive && sensor.IsEffective)
                        return true;
                }

                return false;
            }
        }

        private bool AreSensorsEffective
        {
            get
            {
                // With no state machine the result is false; otherwise only Active, FaultReaction,
                // Hold and FaultHold count.
                if (_stateMachine != null && (_stateMachine.CurrentState == StateMachineState.Active || _stateMachine.CurrentState == StateMachineState.FaultReaction ||
                                              _stateMachine.CurrentState == StateMachineState.Hold || _stateMachine.CurrentState == StateMachineState.FaultHold))
                {
                    return true;
                }

                return false;
            }
        }

        public void AddRotationSpeedSensor(TransducerInterface transducerInterface)
        {
            // Null and already-listed interfaces are ignored.
            if (transducerInterface != null)
            {
                foreach (RotationSpeedSensor sensor in Items)
                {
                    if (sensor.TransducerInterface == transducerInterface)
                        return;
                }

                // Every sensor here shares the same fixed name keys; unlike pressure sensors, they
                // are not numbered.
                RotationSpeedSensor addRotationSpeedSensor = new RotationSpeedSensor(_deviceModel, transducerInterface, Properties.Resources.ResourceManager, "RotationSpeedSensorName", "RotationSpeedSensorDescription");
                // Tracking it here is what keeps it across rebuilds. Its
                // ReferenceDeviceParameterList stays empty, so ChangeTransducerInterface swaps its
                // interface locally.
                _additionalRotationSpeedSensors.Add(addRotationSpeedSensor); 
                updateIsEffectiveFlag(addRotationSpeedSensor);
                // Subscribed directly because this path bypasses updateList's subscription loop.
                addRotationSpeedSensor.PropertyChanged += rotationSpeedSensor_PropertyChanged;
                Add(addRotationSpeedSensor);

                OnPropertyChanged<RotationSpeedSensors>(x => x.IsErrorActive);
            }
        }

        private void updateList()
        {
            foreach (RotationSpeedSensor rotationSpeedSensor in Items)
            {
                if (!_additionalRotationSpeedSensors.Contains(rotationSpeedSensor))
                    rotationSpeedSensor.TransducerInterface = null;
                // Removed from all old items and re-attached at the end, so surviving hand-added
                // sensors are not subscribed twice.
                rotationSpeedSensor.PropertyChanged -= rotationSpeedSensor_PropertyChanged;
            }

            // Paired with EnabledChangeNotification below, so the clear and refill happen as one
            // batch.
            DisabledChangeNotification();
            Clear();
            _deviceParameterMonitorList.Clear();

            SortedList<int, RotationSpeedSensor> sortedRotationSpeedSensorList = new SortedList<int, RotationSpeedSensor>();

            if (_referenceDeviceParameterList != null && _transducerInterfaces != null)
            {
                foreach (IntegerDeviceParameter deviceParameter in _referenceDeviceParameterList)
                {
                    foreach (TransducerInterface transducerInterface in _transducerInterfaces)
                    {
                        // Example: rpmitfnum holding 2 matches the interface numbered 2, which
                        // gets a new sensor with rpmitfnum as its reference.
                        if (deviceParameter.Value == transducerInterface.Number)
                        {
                            if (sortedRotationSpeedSensorList.ContainsKey(transducerInterface.Number))
                            {
                                sortedRotationSpeedSensorList[transducerInterface.Number].ReferenceDeviceParameterList.Add(deviceParameter);
                            }
                            else
                            {
                                _deviceParameterMonitorList.Add(transducerInterface.ValueParameter); 
                                sortedRotationSpeedSensorList.Add(transducerInterface.Number, new RotationSpeedSensor(_deviceModel, transducerInterface, Properties.Resources.ResourceManager, "RotationSpeedSensorName", "RotationSpeedSensorDescription"));
                                sortedRotationSpeedSensorList[transducerInterface.Number].ReferenceDeviceParameterList.Add(deviceParameter);
                                // Computed right after creation; the result depends only on state
                                // and control mode, not on which parameter refers to the sensor.
                                updateIsEffectiveFlag(sortedRotationSpeedSensorList[transducerInterface.Number]);

                                // Remove any additional sensor for this transducer interface.
                                foreach (RotationSpeedSensor rotationSpeedSensor in _additionalRotationSpeedSensors)
                                {
                                    if (rotationSpeedSensor.TransducerInterface == transducerInterface)
                                    {
                                        // Detached so the replaced hand-added sensor no longer
                                        // consumes the interface now owned by the referenced
                                        // sensor.
                                        rotationSpeedSensor.TransducerInterface = null;
                                        _additionalRotationSpeedSensors.Remove(rotationSpeedSensor);
                                        // Leaving the loop right after Remove avoids continuing to
                                        // enumerate a modified list, which would throw.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Renamed with the same fixed keys, so the display name does not depend on position.
            foreach (KeyValuePair<int, RotationSpeedSensor> pair in sortedRotationSpeedSensorList)
            {
                pair.Value.ChangeLocalizedNameAndDescription(Properties.Resources.ResourceManager, "RotationSpeedSensorName", "RotationSpeedSensorDescription");
                Add(pair.Value);
            }

            // Hand-added sensors are listed after the referenced one.
            foreach (RotationSpeedSensor rotationSpeedSensor in _additionalRotationSpeedSensors)
            {
                rotationSpeedSensor.ChangeLocalizedNameAndDescription(Properties.Resources.ResourceManager, "RotationSpeedSensorName", "RotationSpeedSensorDescription");
                Add(rotationSpeedSensor);
            }

            foreach (RotationSpeedSensor rotationSpeedSensor in Items)
            {
                // Every listed sensor gets exactly one subscription after the rebuild.
                rotationSpeedSensor.PropertyChanged += rotationSpeedSensor_PropertyChanged;
            }

            EnabledChangeNotification();
            // Raised after the rebuild, since the new set of sensors may change the combined
            // error.
            OnPropertyChanged<RotationSpeedSensors>(x => x.IsErrorActive);
        }

        private void rotationSpeedSensor_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Input error and effectiveness both feed IsErrorActive, so either change re-raises
            // it.
            if (args.PropertyName == "IsInputErrorActive")
            {
                OnPropertyChanged<RotationSpeedSensors>(x => x.IsErrorActive);
            }

            if (args.PropertyName == "IsEffective")
            {
                OnPropertyChanged<RotationSpeedSensors>(x => x.IsErrorActive);
            }
        }

        private void updateIsEffectiveFlags()
        {
            foreach (RotationSpeedSensor rotationSpeedSensor in Items)
            {
                updateIsEffectiveFlag(rotationSpeedSensor);
            }
        }

        private void updateIsEffectiveFlag(RotationSpeedSensor rotationSpeedSensor)
        {
            // Example: in the Active state with ctlmod equal to RotationSpeed, the result is true;
            // with no state machine or no ctlmod parameter, it is false.
            rotationSpeedSensor.IsEffective = AreSensorsEffective && _controlModeDeviceParameter != null && _controlModeDeviceParameter.Value == (long)ControlMode.RotationSpeed;
        }

        #region IDeviceParameterMonitorItem

        bool IDeviceParameterMonitorItem.IgnorePausedFlag => false;

        /// <summary>
        /// Returns the same list instance that updateList clears and refills.
        /// </summary>
        IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList => _deviceParameterMonitorList;

        #endregion
    }
}
