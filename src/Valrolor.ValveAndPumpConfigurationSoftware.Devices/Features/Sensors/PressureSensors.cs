/*
 * Builds and maintains the list of pressure sensors for a hydraulic device from its transducer
 * interfaces and the device parameters that point at them. A reference parameter whose value
 * equals a transducer interface's number yields a sensor for that interface, with one sensor per
 * interface number. A change to any reference parameter rebuilds the whole list through
 * updateList. Changes of the state machine state, control mode or current pressure set only
 * recompute each sensor's IsEffective flag. Sensors added by hand for an interface survive
 * rebuilds until a reference parameter claims the same interface, and IsErrorActive is re-raised
 * whenever a listed sensor's error or effective flag changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerInterfaces;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Sensors
{
    public class PressureSensors : NotifyChangeCollection<PressureSensor>, IDeviceParameterMonitorItem
    {
        private readonly IHydraulicDeviceModel _deviceModel;
        /// <summary>
        /// Taken from the device model rather than from the constructor argument:
        /// AreSensorsEffective reads this instance, while the constructor subscribes to state
        /// changes of the argument.
        /// </summary>
        private readonly StateMachine.StateMachine _stateMachine;
        private readonly IntegerDeviceParameter _controlModeDeviceParameter;
        private readonly IntegerDeviceParameter _currentPressureSetDeviceParameter;
        private readonly TransducerInterfacesList _transducerInterfaces;
        /// <summary>
        /// Sensors added through AddPressureSensor. Each rebuild re-adds them after the referenced
        /// sensors, unless a reference parameter now points at their interface.
        /// </summary>
        private readonly List<PressureSensor> _additionalPressureSensors = new List<PressureSensor>();
        /// <summary>
        /// Every reference parameter found on the device, in lookup order: cmpprsitf[0..15], then
        /// cmpprsitfps, then cmpprsitfb[0..15]. Missing ones are skipped.
        /// </summary>
        private readonly List<IntegerDeviceParameter> _referenceDeviceParameterList = new List<IntegerDeviceParameter>();
        /// <summary>
        /// Value parameters of the referenced interfaces, one per interface number, cleared and
        /// refilled by updateList.
        /// </summary>
        private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();

        public PressureSensors(IHydraulicDeviceModel deviceModel, StateMachine.StateMachine stateMachine, TransducerInterfacesList transducerInterfaces, Action changeAction)
            : base(null)
        {
            _deviceModel = deviceModel;
            _stateMachine = deviceModel.StateMachine;

            // State, control mode and pressure set changes only recompute effectiveness; they do
            // not rebuild the list.
            if (stateMachine != null)
            {
                stateMachine.PropertyChanged += (s, a) => { if (a.PropertyName == "CurrentState") updateIsEffectiveFlags(); };
            }

            _controlModeDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("ctlmod") as IntegerDeviceParameter;

            if (_controlModeDeviceParameter != null)
            {
                _controlModeDeviceParameter.PropertyChanged += (s, a) => { if (a.PropertyName == "Value") updateIsEffectiveFlags(); };
            }

            _currentPressureSetDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("prssetnum") as IntegerDeviceParameter;

            if (_currentPressureSetDeviceParameter != null)
            {
                _currentPressureSetDeviceParameter.PropertyChanged += (s, a) => { if (a.PropertyName == "Value") updateIsEffectiveFlags(); };
            }

            _transducerInterfaces = transducerInterfaces;

            // Probes indices 0 to 15; a device exposing fewer indices simply yields a shorter
            // reference list.
            for (int i = 0; i < 16; i++)
            {
                IntegerDeviceParameter deviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprsitf[" + i + "]") as IntegerDeviceParameter; 

                if (deviceParameter != null)
                {
                    // A new value may point at a different interface, so the whole list is rebuilt
                    // rather than one sensor patched.
                    deviceParameter.PropertyChanged += (s, a) => { if (a.PropertyName == "Value") updateList(); };
                    _referenceDeviceParameterList.Add(deviceParameter);
                }
            }

            IntegerDeviceParameter single = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprsitfps") as IntegerDeviceParameter;

            if (single != null)
            {
                single.PropertyChanged += (s, a) => { if (a.PropertyName == "Value") updateList(); };
                _referenceDeviceParameterList.Add(single);
            }

            for (int i = 0; i < 16; i++)
            {
                IntegerDeviceParameter deviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprsitfb[" + i + "]") as IntegerDeviceParameter;

                if (deviceParameter != null)
                {
                    deviceParameter.PropertyChanged += (s, a) => { if (a.PropertyName == "Value") updateList(); };
                    _referenceDeviceParameterList.Add(deviceParameter);
                }
            }

            // Builds the initial list before ChangeAction is assigned, so the callback is not yet
            // in place during this first fill.
            updateList();

            ChangeAction = changeAction;
        }

        public bool IsErrorActive
        {
            get
            {
                // An error counts only while the sensor is effective, so a faulty but unused
                // sensor leaves the collection error off.
                foreach (PressureSensor sensor in Items)
                {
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
                // Hold and FaultHold count as effective.
                if (_stateMachine != null && (_stateMachine.CurrentState == StateMachineState.Active || _stateMachine.CurrentState == StateMachineState.FaultReaction ||
                                              _stateMachine.CurrentState == StateMachineState.Hold || _stateMachine.CurrentState == StateMachineState.FaultHold))
                {
                    return true;
                }

                return false;
            }
        }

        public void AddPressureSensor(TransducerInterface transducerInterface)
        {
            // Null is ignored, and so is an interface already used by any listed sensor, whether
            // referenced or hand-added.
            if (transducerInterface != null)
            {
                foreach (PressureSensor sensor in Items)
                {
                    if (sensor.TransducerInterface == transducerInterface)
                        return;
                }

                // Named by position: with two sensors listed, the keys are PressureSensor3Name and
                // PressureSensor3Description. updateList renumbers on each rebuild.
                PressureSensor addPressureSensor = new PressureSensor(_deviceModel, transducerInterface, Properties.Resources.ResourceManager, "PressureSensor" + (Items.Count + 1) + "Name", "PressureSensor" + (Items.Count + 1) + "Description");
                // Tracking it here is what lets it survive the next updateList; its value
                // parameter is not added to the monitor list.
                _additionalPressureSensors.Add(addPressureSensor); 
                updateIsEffectiveFlag(addPressureSensor);
                // Subscribed directly because this path bypasses the subscription loop at the end
                // of updateList.
                addPressureSensor.PropertyChanged += pressureSensor_PropertyChanged;
                Add(addPressureSensor);

                OnPropertyChanged<PressureSensors>(x => x.IsErrorActive);
            }
        }

        private void updateList()
        {
            foreach (PressureSensor pressureSensor in Items)
            {
                // Detaching the interface removes an old referenced sensor from the interface's
                // consumers and stops its error events; hand-added sensors keep theirs.
                if (!_additionalPressureSensors.Contains(pressureSensor))
                    pressureSensor.TransducerInterface = null;
                // Handlers are removed from every old item, hand-added ones included, and
                // re-attached at the end, so sensors that survive the rebuild do not end up
                // subscribed twice.
                pressureSensor.PropertyChanged -= pressureSensor_PropertyChanged;
            }

            // Paired with EnabledChangeNotification at the end of the method, so the clear and
            // refill in between happen as one batch.
            DisabledChangeNotification();
            Clear();
            _deviceParameterMonitorList.Clear();

            // Keyed by interface number, so each number gives one sensor and referenced sensors
            // end up in ascending interface order regardless of parameter order.
            SortedList<int, PressureSensor> sortedPressureSensorList = new SortedList<int, PressureSensor>();

            if (_referenceDeviceParameterList != null && _transducerInterfaces != null)
            {
                foreach (IntegerDeviceParameter deviceParameter in _referenceDeviceParameterList)
                {
                    foreach (TransducerInterface transducerInterface in _transducerInterfaces)
                    {
                        // Example: if cmpprsitf[0] and cmpprsitfb[0] both hold 3, the first
                        // creates the sensor for interface 3 and the second is only appended to
                        // its ReferenceDeviceParameterList.
                        if (deviceParameter.Value == transducerInterface.Number)
                        {
                            if (sortedPressureSensorList.ContainsKey(transducerInterface.Number))
                            {
                                sortedPressureSensorList[transducerInterface.Number].ReferenceDeviceParameterList.Add(deviceParameter);
                            }
                            else
                            {
                                _deviceParameterMonitorList.Add(transducerInterface.ValueParameter); 
                                sortedPressureSensorList.Add(transducerInterface.Number, new PressureSensor(_deviceModel, transducerInterface, Properties.Resources.ResourceManager, "PressureSensor" + transducerInterface.Number + "Name", "PressureSensor" + transducerInterface.Number + "Description"));
                                sortedPressureSensorList[transducerInterface.Number].ReferenceDeviceParameterList.Add(deviceParameter);
                                // Effectiveness is computed at creation with only this first
                                // parameter in the list; parameters appended later for the same
                                // number count from the next updateIsEffectiveFlags call.
                                updateIsEffectiveFlag(sortedPressureSensorList[transducerInterface.Number]);

                                // Remove any additional sensor for this transducer interface.
                                foreach (PressureSensor pressureSensor in _additionalPressureSensors)
                                {
                                    if (pressureSensor.TransducerInterface == transducerInterface)
                                    {
                                        // Detached first, so the hand-added sensor stops being a
                                        // consumer of the interface the new referenced sensor
                                        // takes over.
                                        pressureSensor.TransducerInterface = null;
                                        _additionalPressureSensors.Remove(pressureSensor);
                                        // The break is required: removing from the list being
                                        // enumerated would make the next iteration throw.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            foreach (KeyValuePair<int, PressureSensor> pair in sortedPressureSensorList)
            {
                // Renames by final position, replacing the per-number keys used at creation. For
                // example, interfaces 3 and 7 become PressureSensor1 and PressureSensor2.
                pair.Value.ChangeLocalizedNameAndDescription(Properties.Resources.ResourceManager, "PressureSensor" + (Items.Count + 1) + "Name", "PressureSensor" + (Items.Count + 1) + "Description");
                Add(pair.Value);
            }

            // Hand-added sensors follow the referenced ones and continue the numbering, e.g.
            // PressureSensor3 after two referenced sensors.
            foreach (PressureSensor pressureSensor in _additionalPressureSensors)
            {
                pressureSensor.ChangeLocalizedNameAndDescription(Properties.Resources.ResourceManager, "PressureSensor" + (Items.Count + 1) + "Name", "PressureSensor" + (Items.Count + 1) + "Description");
                Add(pressureSensor);
            }

            foreach (PressureSensor pressureSensor in Items)
            {
                pressureSensor.PropertyChanged += pressureSensor_PropertyChanged;
            }

            EnabledChangeNotification();
            // Raised once after the rebuild, since the new set of sensors may change the combined
            // error.
            OnPropertyChanged<PressureSensors>(x => x.IsErrorActive);
        }

        private void pressureSensor_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Both input error and effectiveness feed IsErrorActive, so a change in either
            // re-raises it.
            if (args.PropertyName == "IsInputErrorActive")
            {
                OnPropertyChanged<PressureSensors>(x => x.IsErrorActive);
            }

            if (args.PropertyName == "IsEffective")
            {
                OnPropertyChanged<PressureSensors>(x => x.IsErrorActive);
            }
        }

        /// <summary>
        /// Recomputes effectiveness for the current list without rebuilding it.
        /// </summary>
        private void updateIsEffectiveFlags()
        {
            foreach (PressureSensor pressureSensor in Items)
            {
                updateIsEffectiveFlag(pressureSensor);
            }
        }

        /// <summary>
        /// A sensor is effective if any of its reference parameters qualifies. A cmpprsitf or
        /// cmpprsitfb entry of the current pressure set qualifies in Pressure, PressureCompensated
        /// or FlowPressure mode; cmpprsitfps qualifies in FlowPressure only. Either way the state
        /// machine must be effective. Otherwise, and always when prssetnum is missing, the flag
        /// ends false.
        /// </summary>
        private void updateIsEffectiveFlag(PressureSensor pressureSensor)
        {
            if (_currentPressureSetDeviceParameter != null)
            {
                foreach (IntegerDeviceParameter referenceIntegerDeviceParameter in pressureSensor.ReferenceDeviceParameterList)
                {
                    // The pressure set number is one-based and the parameter index zero-based:
                    // prssetnum 2 matches cmpprsitf[1] and cmpprsitfb[1].
                    if (referenceIntegerDeviceParameter.InternalName == "cmpprsitf[" + (_currentPressureSetDeviceParameter.Value - 1) + "]" ||
                        referenceIntegerDeviceParameter.InternalName == "cmpprsitfb[" + (_currentPressureSetDeviceParameter.Value - 1) + "]")
                    {
                        // A matching name that fails the mode check does not return; the loop goes
                        // on to the sensor's other parameters.
                        if (AreSensorsEffective && _controlModeDeviceParameter != null &&
                            (_controlModeDeviceParameter.Value == (long)ControlMode.Pressure ||
                             _controlModeDeviceParameter.Value == (long)ControlMode.PressureCompensated ||
                             _controlModeDeviceParameter.Value == (long)ControlMode.FlowPressure))
                        {
                            pressureSensor.IsEffective = true;
                            return;
                        }
                    }
                    else if (referenceIntegerDeviceParameter.InternalName == "cmpprsitfps")
                    {
                        if (AreSensorsEffective && _controlModeDeviceParameter != null &&
                            _controlModeDeviceParameter.Value == (long)ControlMode.FlowPressure)
                        {
                            pressureSensor.IsEffective = true;
                            return;
                        }
                    }
                }
            }
            pressureSensor.IsEffective = false;
        }

        #region IDeviceParameterMonitorItem

        bool IDeviceParameterMonitorItem.IgnorePausedFlag => false;

        /// <summary>
        /// Returns the same list instance that updateList clears and refills, not a copy.
        /// </summary>
        IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList => _deviceParameterMonitorList;

        #endregion
    }
}
