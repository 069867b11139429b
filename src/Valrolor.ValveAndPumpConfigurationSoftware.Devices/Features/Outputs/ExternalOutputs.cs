using Valrolor.Common;
using System.Collections.Generic;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Outputs
{
    /// <summary>
    /// Holds the mainboard analog and digital outputs whose configuration flag says they exist,
    /// kept in SortKey order, and the parameters to monitor for them.
    /// </summary>
    public class ExternalOutputs : NotifyPropertyChangedItem, IDeviceParameterMonitorItem
    {
        public LocalizedString LocalizedDescription { get; private set; }

        private AnalogOutput _analogOutput0;
        public AnalogOutput AnalogOutput0
        {
            get
            {
                // When the output no longer exists the cached instance is dropped, so a new object
                // is built if the output is switched on again.
                if (DeviceModel.DeviceConfiguration.AnalogOutput0Exists == false)
                {
                    _analogOutput0 = null;
                }
                else if (_analogOutput0 == null)
                {
                    var valueDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("da0val") as NumericDeviceParameter;
                    var typeDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("da0typ") as NumericDeviceParameter;
                    var referenceDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("da0par") as IntegerDeviceParameter;
                    // The output is built only if the value parameter is present; the type and
                    // reference parameters may be null.
                    if (valueDeviceParameter != null)
                    {
                        _analogOutput0 = new MainboardOutput(DeviceModel, valueDeviceParameter, typeDeviceParameter, referenceDeviceParameter,
                        Properties.Resources.ResourceManager, "AnalogOutput0Name", "AnalogOutput0Description") { SortKey = "1" };
                    }
                }
                return _analogOutput0;
            }
        }

        private AnalogOutput _analogOutput1;
        public AnalogOutput AnalogOutput1
        {
            get
            {
                if (DeviceModel.DeviceConfiguration.AnalogOutput1Exists == false)

                {
                    _analogOutput1 = null;
                }
                else if (_analogOutput1 == null)
                {
                    var valueDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("da1val") as NumericDeviceParameter;
                    var typeDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("da1typ") as NumericDeviceParameter;
                    var referenceDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("da1par") as IntegerDeviceParameter;
                    if (valueDeviceParameter != null)
                    {
                        _analogOutput1 = new MainboardOutput(DeviceModel, valueDeviceParameter, typeDeviceParameter, referenceDeviceParameter,
                        Properties.Resources.ResourceManager, "AnalogOutput1Name", "AnalogOutput1Description") { SortKey = "2" };
                    }
                }
                return _analogOutput1;
            }
        }

        private DigitalOutput _digitalOutput0;
        public DigitalOutput DigitalOutput0
        {
            get
            {
                if (DeviceModel.DeviceConfiguration.DigitalOutput0Exists == false)
                {
                    _digitalOutput0 = null;
                }
                else if (_digitalOutput0 == null)
                {
                    var parameterString = "digoutsig[0]";
                    // The monitoring function takes priority over any hardware-specific parameter
                    // choice.
                    if (DeviceModel.DeviceConfiguration.Monitorfunktion)
                    {
                        parameterString = "digoutmon[0]";
                    }
                    else if (DeviceModel.HardwareGeneration == HydraulicDeviceHardwareGeneration.Div)
                    {
                        // Before firmware (FW) v016 there was no (supported) possibility to read the "paused" state of the device of Div hardware.
                        // (The directory device_shell/parameter/funktion/select_digital_output was not existing, see ECD-1338).
                        // The input "digout" was doubly used by "pause/operate" signals and monitoring via select_digital_output in older Div FW (v013, v015 and earlier),
                        // whereby the "digoutmon" was doubly used by "pause/operate" signals and monitoring via
                        // select_digital_output in MacroFusion FW (like EHD 32 Mis).
                        // From FW v016 the Div hardware changed to same employment of the M1 input as the MacroFusion FW.
                        // To get the monitoring (zero error, no warning occurred) signal the FW v016 reworked the funktion directory (and needs "digoutmon").
                        if (DeviceModel.FirmwareVersionNumber < 16)
                        {
                            parameterString = "digout[0]";
                        }
                        else
                        {
                            parameterString = "digoutmon[0]";
                        }
                    }
                    if (DeviceModel.DeviceShell.DeviceParameterList.Find(parameterString) is NumericDeviceParameter deviceParameter)
                    {
                        var typeDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("digouttyp[0]") as NumericDeviceParameter;
                        var referenceDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("digout[0]") as NumericDeviceParameter;
                        bool showOutputValue = true;
                        _digitalOutput0 = new DigitalOutput(DeviceModel, deviceParameter, Properties.Resources.ResourceManager, "DigitalOutput0Name", "DigitalOutput0Description", typeDeviceParameter, referenceDeviceParameter, showOutputValue) { SortKey = "3" };
                    }
                }
                return _digitalOutput0;
            }
        }

        private DigitalOutput _digitalOutput1;
        public DigitalOutput DigitalOutput1
        {
            get
            {
                if (DeviceModel.DeviceConfiguration.DigitalOutput1Exists == false)
                {
                    _digitalOutput1 = null;
                }
                else if (_digitalOutput1 == null)
                {
                    var parameterString = "digoutsig[1]";
                    if (DeviceModel.DeviceConfiguration.Monitorfunktion)
                    {
                        parameterString = "digoutmon[1]";
                    }
                    else if (DeviceModel.HardwareGeneration == HydraulicDeviceHardwareGeneration.Div)
                    {
                        // Before firmware (FW) v016 there was no (supported) possibility to read the "paused" state of the device of Div hardware.
                        // (The directory device_shell/parameter/funktion/select_digital_output was not existing, see ECD-1338).
                        // The input "digout" was doubly used by "pause/operate" signals and monitoring via select_digital_output in older Div FW (v013, v015 and earlier),
                        // whereby the "digoutmon" was doubly used by "pause/operate" signals and monitoring via
                        // select_digital_output in MacroFusion FW (like EHD 32 Mis).
                        // From FW v016 the Div hardware changed to same employment of the M1 input as the MacroFusion FW.
                        // To get the monitoring (zero error, no warning occurred) signal the FW v016 reworked the funktion directory (and needs "digoutmon").
                        if (DeviceModel.FirmwareVersionNumber < 16)
                        {
                            parameterString = "digout[1]";
                        }
                        else
                        {
                            parameterString = "digoutmon[1]";
                        }
                    }
                    if (DeviceModel.DeviceShell.DeviceParameterList.Find(parameterString) is NumericDeviceParameter deviceParameter)
                    {
                        var typeDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("digouttyp[1]") as NumericDeviceParameter;
                        var referenceDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("digout[1]") as NumericDeviceParameter;
                        bool showOutputValue = true;
                        _digitalOutput1 = new DigitalOutput(DeviceModel, deviceParameter, Properties.Resources.ResourceManager, "DigitalOutput1Name", "DigitalOutput1Description", typeDeviceParameter, referenceDeviceParameter, showOutputValue) { SortKey = "4" };
                    }
                }
                return _digitalOutput1;
            }
        }

        private DigitalOutput _digitalOutput2;
        public DigitalOutput DigitalOutput2
        {
            get
            {
                if (DeviceModel.DeviceConfiguration.DigitalOutput2Exists == false)
                {
                    _digitalOutput2 = null;
                }
                else if (_digitalOutput2 == null)
                {
                    string parameterString;
                    if (DeviceModel.DeviceConfiguration.Monitorfunktion)
                    {
                        parameterString = "digoutmon[2]";
                    }
                    else if (DeviceModel.HardwareGeneration == HydraulicDeviceHardwareGeneration.Div)
                    {
                        // Before firmware (FW) v016 there was no (supported) possibility to read the "paused" state of the device of Div hardware.
                        // (The directory device_shell/parameter/funktion/select_digital_output was not existing, see ECD-1338).
                        // The input "digout" was doubly used by "pause/operate" signals and monitoring via select_digital_output in older Div FW (v013, v015 and earlier),
                        // whereby the "digoutmon" was doubly used by "pause/operate" signals and monitoring via
                        // select_digital_output in MacroFusion FW (like EHD 32 Mis).
                        // From FW v016 the Div hardware changed to same employment of the M1 input as the MacroFusion FW.
                        // To get the monitoring (zero error, no warning occurred) signal the FW v016 reworked the funktion directory (and needs "digoutmon").
                        if (DeviceModel.FirmwareVersionNumber < 16)
                        {
                            parameterString = "digout[2]";
                        }
                        else
                        {
                            parameterString = "digoutmon[2]";
                        }
                    }
                    else
                    {
                        // On other hardware digoutsig[2] is preferred, and digoutmon[2] is used
                        // when digoutsig[2] is missing.
                        parameterString = "digoutsig[2]";
                        // as used in Cartridge Axial, Cartridge Radial (digoutsig[2] does not exist)
                        if (DeviceModel.DeviceShell.DeviceParameterList.Find(parameterString) as NumericDeviceParameter == null)
                        {
                            parameterString = "digoutmon[2]";
                        }
                    }
                    if (DeviceModel.DeviceShell.DeviceParameterList.Find(parameterString) as NumericDeviceParameter is NumericDeviceParameter deviceParameter)
                    {
                        var typeDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("digouttyp[2]") as NumericDeviceParameter;
                        var referenceDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("digout[2]") as NumericDeviceParameter;
                        // Here ShowOutputValue follows the monitoring flag, while digital outputs
                        // 0 and 1 always show their value.
                        bool showOutputValue = DeviceModel.DeviceConfiguration.DigitalOutput2MonitoringExists;
                        // This handler is attached each time the output is rebuilt, so after the
                        // output has been turned off and on several handlers exist. The null check
                        // guards the time before the output is created.
                        DeviceModel.DeviceConfiguration.PropertyChanged += delegate (object s, PropertyChangedEventArgs a)
                        {
                            // Modules like EHD Fain can switch this parameter on and off if the connected device is paused
                            // (see "EHD_1400_C MIC3 0.5.4 und 1.0.2 Änderung Monitorausgang.msg" and "Monitoring_Output.msg")
                            if (a.PropertyName == nameof(DeviceConfiguration.DigitalOutput2MonitoringExists) && _digitalOutput2 != null)
                            {
                                _digitalOutput2.ShowOutputValue = DeviceModel.DeviceConfiguration.DigitalOutput2MonitoringExists;
                            }
                        };
                        _digitalOutput2 = new DigitalOutput(DeviceModel, deviceParameter, Properties.Resources.ResourceManager, "DigitalOutput2Name", "DigitalOutput2Description", typeDeviceParameter, referenceDeviceParameter, showOutputValue) { SortKey = "5" };
                    }
                }
                return _digitalOutput2;
            }
        }

        private IHydraulicDeviceModel DeviceModel { get; }
        private IDataCollection<Output> _items;
        public IDataCollection<Output> Items => _items == null ? _items = CollectionFactory.Create<Output>() : _items;

        public ExternalOutputs(IHydraulicDeviceModel deviceModel)
        {
            DeviceModel = deviceModel;
            LocalizedDescription = new LocalizedString(() => Properties.Resources.ExternalOutputs);
            // Each existence flag raises the matching property and then rebuilds the list. The
            // getter checks the flag again, so the output is created or dropped when it is next
            // read.
            DeviceModel.DeviceConfiguration.PropertyChanged += delegate (object s, PropertyChangedEventArgs a)
            {
                if (a.PropertyName == nameof(DeviceConfiguration.AnalogOutput0Exists))
                {
                    OnPropertyChanged(nameof(AnalogOutput0));
                    updateListInBackground();
                }
                else if (a.PropertyName == nameof(DeviceConfiguration.AnalogOutput1Exists))
                {
                    OnPropertyChanged(nameof(AnalogOutput1));
                    updateListInBackground();
                }
                else if (a.PropertyName == nameof(DeviceConfiguration.DigitalOutput0Exists))
                {
                    OnPropertyChanged(nameof(DigitalOutput0));
                    updateListInBackground();
                }
                else if (a.PropertyName == nameof(DeviceConfiguration.DigitalOutput1Exists))
                {
                    OnPropertyChanged(nameof(DigitalOutput1));
                    updateListInBackground();
                }
                else if (a.PropertyName == nameof(DeviceConfiguration.DigitalOutput2Prepared))
                {
                    OnPropertyChanged(nameof(DigitalOutput2));
                    updateListInBackground();
                }
                else if (a.PropertyName == nameof(DeviceConfiguration.DigitalOutput2Exists))
                {
                    OnPropertyChanged(nameof(DigitalOutput2));
                    updateListInBackground();
                }
                else if (a.PropertyName == nameof(DeviceConfiguration.DigitalOutput2MonitoringExists))
                {
                    OnPropertyChanged(nameof(DigitalOutput2));
                    updateListInBackground();
                }
            };
            UpdateList();
        }

        private AdditionalOutputs AdditionalOutputs { get; set; }

        internal void Register(AdditionalOutputs additionalOutputs)
        {
            AdditionalOutputs = additionalOutputs;
        }

        private void updateListInBackground()
        {
            new Thread(new ThreadStart(() => { UpdateList(); })).Start();
        }

        internal void UpdateList()
        {
            lock (Items.SyncRoot)
            {
                // Items that survive the rebuild are taken out of removeList, so removeList ends
                // up holding only the outputs that disappeared. The same cached instances are
                // kept, so reference Contains works.
                var removeList = new List<Output>(Items);
                var newItems = new List<Output>();
                _deviceParameterMonitorList.Clear();

                AnalogOutput analogOutput0 = AnalogOutput0;
                if (analogOutput0 != null)
                {
                    if (removeList.Contains(analogOutput0))
                    {
                        removeList.Remove(analogOutput0);
                    }
                    else
                    {
                        newItems.Add(analogOutput0);
                    }
                    // For analog outputs the mapped parameter is monitored, while for digital
                    // outputs the value parameter is monitored.
                    _deviceParameterMonitorList.Add(analogOutput0.MappedDeviceParameter);
                }

                AnalogOutput analogOutput1 = AnalogOutput1;
                if (analogOutput1 != null)
                {
                    if (removeList.Contains(analogOutput1))
                    {
                        removeList.Remove(analogOutput1);
                    }
                    else
                    {
                        newItems.Add(analogOutput1);
                    }
                    _deviceParameterMonitorList.Add(analogOutput1.MappedDeviceParameter);
                }

                DigitalOutput digitalOutput0 = DigitalOutput0;
                if (digitalOutput0 != null)
                {
                    if (removeList.Contains(digitalOutput0))
                    {
                        removeList.Remove(digitalOutput0);
                    }
                    else
                    {
                        newItems.Add(digitalOutput0);
                    }
                    _deviceParameterMonitorList.Add(digitalOutput0.ValueDeviceParameter);
                }

                DigitalOutput digitalOutput1 = DigitalOutput1;
                if (digitalOutput1 != null)
                {
                    if (removeList.Contains(digitalOutput1))
                    {
                        removeList.Remove(digitalOutput1);
                    }
                    else
                    {
                        newItems.Add(digitalOutput1);
                    }
                    _deviceParameterMonitorList.Add(digitalOutput1.ValueDeviceParameter);
                }

                DigitalOutput digitalOutput2 = DigitalOutput2;
                if (digitalOutput2 != null)
                {
                    if (removeList.Contains(digitalOutput2))
                    {
                        removeList.Remove(digitalOutput2);
                    }
                    else
                    {
                        newItems.Add(digitalOutput2);
                    }
                    _deviceParameterMonitorList.Add(digitalOutput2.ValueDeviceParameter);
                }

                Items.RemoveRange(removeList);
                if (AdditionalOutputs != null)
                {
                    // Removed outputs are passed to AdditionalOutputs only after the device has
                    // been initialized, so the first build does not fill it.
                    if (DeviceModel.State == DeviceModelState.Initialized)
                    {
                        new Thread(new ThreadStart(() =>
                        {
                            // also send analog outputs
                            removeList.ForEach(x => AdditionalOutputs.Add(x.DisplayDeviceParameter));
                        })).Start();
                    }
                }

                var sortedDictionary = new SortedList<string, Output>();
                // SortedList.Add throws on a duplicate key, so each output needs its own SortKey
                // ("1" to "5").
                Items.ToList().ForEach(x => sortedDictionary.Add(x.SortKey, x));
                newItems.ForEach(x =>
                {
                    sortedDictionary.Add(x.SortKey, x);
                    // Each new item is added to the sorted list before its index is taken, so the
                    // index matches its position among the items already in place.
                    Items.Insert(sortedDictionary.IndexOfKey(x.SortKey), x);
                });
            }
        }

        bool IDeviceParameterMonitorItem.IgnorePausedFlag => false;
        IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList => _deviceParameterMonitorList;
        private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();
    }
}
