/*
 * Presents a pump's analog parameter-set switch as a bindable object whose values are read from
 * device parameters, which it looks up by name in the device shell's parameter list. The
 * constructor looks up the enable, active-set, local-mode and interface-selector parameters. It
 * subscribes to their "Value" changes and re-raises notifications for the derived properties that
 * read them. It then builds sixteen ranges and forwards their text changes. The enable setter
 * writes the new state to the device and keeps the active-set parameter in the list that the
 * device parameter monitor reads. The selector handler moves this object's consumer registration
 * to the transducer interface that matches the new selector value.
 */
using Valrolor.Common;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.AnalogParameterSetSwitch
{
    public class AnalogParameterSetSwitch : NotifyPropertyChangedItem, IDeviceParameterMonitorItem
    {
        /// <summary>
        /// Zero-based index into Ranges, starting at 0; the setter stores any value and checks the
        /// bounds only when it uses the value.
        /// </summary>
        private int _selectedRangeIndex;
        private readonly IRadialPistonPumpDeviceModel _deviceModel;
        private readonly TransducerInterfaces.TransducerInterfacesList _transducerInterfaces;

        private IntegerDeviceParameter _parsetnumParameter = null;
        /// <summary>
        /// Holds the active-set parameter only while the switch is enabled. The monitor reads this
        /// list through the explicit interface member at the end of the class.
        /// </summary>
        private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();
        private IntegerDeviceParameter _locmodParameter = null;

        public AnalogParameterSetSwitch(IRadialPistonPumpDeviceModel deviceModel, TransducerInterfaces.TransducerInterfacesList transducerInterfaces)
            : base()
        {
            _deviceModel = deviceModel;
            _transducerInterfaces = transducerInterfaces;

            // A missing or non-integer parameter leaves this null, which makes IsEnabled and
            // IsEffective false and turns the IsEnabled setter into a no-op.
            ParameterSetSwitchEnableParameter = deviceModel.DeviceShell.DeviceParameterList.Find("parsetena") as IntegerDeviceParameter;
            if (ParameterSetSwitchEnableParameter != null)
            {
                ParameterSetSwitchEnableParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == "Value")
                    {
                        // IsEffective is derived from IsEnabled, so a change to the enable value
                        // must refresh both.
                        OnPropertyChanged<AnalogParameterSetSwitch>(x => x.IsEnabled);
                        OnPropertyChanged<AnalogParameterSetSwitch>(x => x.IsEffective);
                    }
                };
            }

            _parsetnumParameter = deviceModel.DeviceShell.DeviceParameterList.Find("parsetnum") as IntegerDeviceParameter;
            if (_parsetnumParameter != null)
            {
                _parsetnumParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == "Value")
                    {
                        OnPropertyChanged<AnalogParameterSetSwitch>(x => x.ActiveRangeNumber);
                        OnPropertyChanged<AnalogParameterSetSwitch>(x => x.ActiveRangeAsString);
                    }
                };
            }

            // The monitor list is seeded here from the enable value read at construction. After
            // that it changes only through the IsEnabled setter, not through the enable
            // parameter's own change handler.
            if (_parsetnumParameter != null && IsEnabled)
            {
                _deviceParameterMonitorList.Add(_parsetnumParameter);
            }

            _locmodParameter = deviceModel.DeviceShell.DeviceParameterList.Find("locmod") as IntegerDeviceParameter;
            if (_locmodParameter != null)
            {
                _locmodParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == "Value")
                    {
                        OnPropertyChanged<AnalogParameterSetSwitch>(x => x.IsEffective);
                    }
                };
            }

            InterfaceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("parsetitf") as IntegerDeviceParameter;
            if (InterfaceParameter != null)
            {
                InterfaceParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == "Value")
                    {
                        // This object is first removed from every interface and then added to the
                        // one matching the new selector value, so it is registered with at most
                        // one. If no interface matches, it stays unregistered.
                        if (_transducerInterfaces != null)
                        {
                            foreach (var item in _transducerInterfaces)
                            {
                                item.RemoveTransducerInterfaceConsumer(this);
                            }
                            if (TransducerInterface != null)
                            {
                                TransducerInterface.AddTransducerInterfaceConsumer(this);
                            }
                        }
                        OnPropertyChanged<AnalogParameterSetSwitch>(x => x.IsTransducerInterfaceConnected);
                        OnPropertyChanged<AnalogParameterSetSwitch>(x => x.ValueDeviceParameter);
                        OnPropertyChanged<AnalogParameterSetSwitch>(x => x.TransducerInterface);
                    }
                };

                // Registers the consumer for the selector value held at construction; later
                // selector changes are handled by the handler above.
                if (TransducerInterface != null)
                {
                    TransducerInterface.AddTransducerInterfaceConsumer(this);
                }
            }

            // A change to any of these parameters raises ValueDeviceParameter, so bindings re-read
            // the value parameter.
            var analogPropertyNames = new List<string> { "vlvtrdpar_1", "vlvtrdpar_2", "vlvtrdpar_3", "vlvtrdpar_4", "vlvtrdtyp_1", "vlvtrdtyp_2", "vlvtrdtyp_3", "vlvtrdtyp_4" };
            foreach (var item in analogPropertyNames)
            {
                var analogParameter = deviceModel.DeviceShell.DeviceParameterList.Find(item) as IntegerDeviceParameter;
                if (analogParameter != null)
                {
                    analogParameter.PropertyChanged += (s, a) =>
                    {
                        if (a.PropertyName == "Value")
                        {
                            OnPropertyChanged<AnalogParameterSetSwitch>(x => x.ValueDeviceParameter);
                        }
                    };
                }
            }

            Ranges = new List<AnalogParameterSetSwitchRange>();
            // Ranges are numbered 1 to 16, and list index i-1 holds range number i.
            for (int i = 1; i <= 16; i++)
            {
                Ranges.Add(new AnalogParameterSetSwitchRange(deviceModel, i));
            }
            foreach (var range in Ranges)
            {
                // Only text changes are forwarded from each range. ActiveRangeNumber is refreshed
                // through the active-set parameter's handler instead.
                range.PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName == "RangeAsString")
                    {
                        OnPropertyChanged<AnalogParameterSetSwitch>(x => x.ActiveRangeAsString);
                    }
                };
            }
        }

        public IntegerDeviceParameter ParameterSetSwitchEnableParameter { get; private set; }

        public bool IsEnabled
        {
            get
            {
                // Only a value of exactly 1 counts as enabled; 0, 2 or any other value reads as
                // disabled.
                return ParameterSetSwitchEnableParameter != null && ParameterSetSwitchEnableParameter.Value == 1;
            }
            set
            {
                if (ParameterSetSwitchEnableParameter != null)
                {
                    // true is encoded as 1 and false as 0, which is the encoding the getter
                    // checks.
                    long state = value ? 1 : 0;
                    ParameterSetSwitchEnableParameter.SetWriteLock(state);
                    _deviceModel.DeviceShell.Write(ParameterSetSwitchEnableParameter,
                        ParameterSetSwitchEnableParameter.ToByteArray(state),
                        true, true, true, true, true, null, null, null, null, false, true);

                    // The parameter's Value is read again instead of the argument, so the monitor
                    // list follows whatever value the parameter holds after the write.
                    if (!IsEnabled)
                    {
                        // The Contains checks keep the active-set parameter in the list at most
                        // once.
                        if (_deviceParameterMonitorList.Contains(_parsetnumParameter))
                        {
                            _deviceParameterMonitorList.Remove(_parsetnumParameter);
                        }
                    }
                    else
                    {
                        if (!_deviceParameterMonitorList.Contains(_parsetnumParameter))
                        {
                            _deviceParameterMonitorList.Add(_parsetnumParameter);
                        }
                    }
                }
            }
        }

        public bool IsEffective
        {
            get
            {
                if (_locmodParameter != null)
                {
                    // The switch is effective only when it is enabled and local mode equals 1.
                    // Without a local-mode parameter, being enabled is enough.
                    return IsEnabled && _locmodParameter.Value == 1;
                }
                return IsEnabled;
            }
        }

        public bool IsTransducerInterfaceConnected
        {
            get
            {
                // A missing selector counts as 0, meaning not connected; any non-zero value counts
                // as connected.
                return (InterfaceParameter?.Value ?? 0) != 0;
            }
        }

        public int SelectedRangeIndex
        {
            get
            {
                return _selectedRangeIndex;
            }
            set
            {
                // Assigning the current index again does nothing and raises no notification.
                if (value != _selectedRangeIndex)
                {
                    _selectedRangeIndex = value;

                    // An out-of-range index is still stored and notified, but it selects no
                    // pressure set.
                    if (_selectedRangeIndex >= 0 && _selectedRangeIndex < Ranges.Count)
                    {
                        foreach (var item in _deviceModel.Controller.PressureParameterSets)
                        {
                            // The range holds a zero-based set index, while pressure sets carry a
                            // one-based Number. For example, index 2 selects the set whose Number
                            // is 3. If no set matches, the controller's selection is left
                            // unchanged.
                            if (item.Number == Ranges[_selectedRangeIndex].SelectedPressureParameterSetIndex + 1)
                            {
                                _deviceModel.Controller.SelectedPressureParameterSet = item;
                                break;
                            }
                        }
                    }

                    OnPropertyChanged<AnalogParameterSetSwitch>(x => x.SelectedRangeIndex);
                }
            }
        }

        public int ActiveRangeNumber
        {
            get
            {
                // Returns the number of the first active range, or 0 when no range is active,
                // because FirstOrDefault on int yields 0.
                return (from range in Ranges
                        where range.IsActive == true
                        select range.RangeNumber).FirstOrDefault();
            }
        }

        public string ActiveRangeAsString
        {
            get
            {
                // Returns the text of the first active range in list order, or "-" when no range
                // is active.
                foreach (var range in Ranges)
                {
                    if (range.IsActive)
                    {
                        return range.RangeAsString;
                    }
                }

                return "-";
            }
        }

        public IntegerDeviceParameter InterfaceParameter { get; private set; }

        public DeviceParameter ValueDeviceParameter
        {
            get
            {
                if (InterfaceParameter != null)
                {
                    // The selector value is one-based and the bracket index zero-based, so a
                    // selector value of 3 looks up "trditfval[2]".
                    return _deviceModel.DeviceShell.DeviceParameterList.Find("trditfval[" + (InterfaceParameter.Value - 1) + "]");
                }

                return null;
            }
        }

        public TransducerInterfaces.TransducerInterface TransducerInterface
        {
            get
            {
                if (_transducerInterfaces != null)
                {
                    foreach (var transducerInterface in _transducerInterfaces)
                    {
                        // When the selector is null, the lifted comparison is false for every
                        // interface, so the getter returns null.
                        if (transducerInterface.Number == InterfaceParameter?.Value)
                        {
                            return transducerInterface;
                        }
                    }
                }

                return null;
            }
        }

        public List<AnalogParameterSetSwitchRange> Ranges { get; private set; }

        #region IDeviceParameterMonitorItem Members

        bool IDeviceParameterMonitorItem.IgnorePausedFlag
        {
            get
            {
                // Indicates that the device parameters in this list should be updated based on the paused state of the device parameter monitor.
                return false;
            }
        }

        IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList
        {
            get
            {
                // Returns the live list rather than a copy, so later changes made by the IsEnabled
                // setter reach the monitor through the same reference.
                return _deviceParameterMonitorList;
            }
        }

        #endregion
    }
}
