/*
 * Builds a live picture of a device's status word, error history and fault bitfields from device
 * parameters looked up by name, and exposes them as bindable properties and collections. The
 * constructor finds each parameter, adds it to the monitor list and subscribes to its Value
 * changes. Those handlers rerun the update methods in a fixed order: chronological errors, then
 * active flags, then further errors, then former errors. The order matters because each later step
 * reads the collections the earlier steps filled. The two Clear methods only write zeros to the
 * device; they leave the collections unchanged.
 */
using Valrolor.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceStatus
{
    public class DeviceStatus : NotifyPropertyChangedItem, IDeviceParameterMonitorItem
    {
        readonly IntegerDeviceParameter _statusWordDeviceParameter;
        readonly ArrayDeviceParameter _predefinedErrorFieldArrayDeviceParameter;
        readonly ArrayDeviceParameter _faultStatusArrayDeviceParameter;
        readonly ArrayDeviceParameter _faultStatusRetainArrayDeviceParameter;
        readonly IDeviceModel _deviceModel;
        /// <summary>
        /// Maps a fault code to a reaction text and is handed unchanged to every
        /// ErrorInformationItem built here; it may be null, which ErrorInformationItem tolerates.
        /// </summary>
        readonly SortedDictionary<Int32, String> _faultReactionDescriptions;

        /// <summary>
        /// These three backing fields stay null until the matching property getter creates them, so
        /// code here always goes through the properties, never the fields.
        /// </summary>
        NotifyChangeCollection<ErrorInformationItem> _errorInformationItems;
        NotifyChangeCollection<ErrorInformationItem> _furtherErrorInformationItems;
        NotifyChangeCollection<ErrorInformationItem> _formerErrorInformationItems;
        /// <summary>
        /// Parameters the monitor should keep reading; exposed by reference through
        /// IDeviceParameterMonitorItem, so the adds and removes done by the preerrnum handler below
        /// take effect without re-registering.
        /// </summary>
        readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();

        public DeviceStatus(IDeviceModel deviceModel, SortedDictionary<Int32, String> faultReactionDescriptions)
        {
            _deviceModel = deviceModel;
            _faultReactionDescriptions = faultReactionDescriptions;

            _statusWordDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("stswrd") as IntegerDeviceParameter;
            if (_statusWordDeviceParameter is not null)
            {
                _deviceParameterMonitorList.Add(_statusWordDeviceParameter);
                // The sixteen StatusBitNSet properties are computed from the status word and keep
                // no state of their own, so one Value change must raise a notification for every
                // bit name.
                _statusWordDeviceParameter.PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName == "Value")
                    {
                        for (Int32 i = 0; i < 16; i++)
                        {
                            OnPropertyChanged($"StatusBit{i}Set");
                        }
                    }
                };
            }

            _deviceModel.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == "StageType")
                {
                    // Only a hydraulic model whose stage type is DualStage gets the pilot wording;
                    // any other stage type, or a model that is not IHydraulicDeviceModel, gets the
                    // generic key. The same choice is made at construction below.
                    var localizedStringKey = (deviceModel as IHydraulicDeviceModel)?.StageType == Devices.StageType.DualStage ? "DeviceStatus_PilotPositionDeviation" : "DeviceStatus_PositionDeviation";
                    // Null-conditional because the pilot item exists only when its demand and
                    // value parameters were found further down.
                    PilotPositionDeviationInformationItem?.UpdateName(Properties.Resources.ResourceManager, localizedStringKey);
                }
            };


            // When "preerrnum" is missing this property stays null and the chronological error
            // list is never filled.
            NumberOfErrorsDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("preerrnum") as IntegerDeviceParameter;
            if (NumberOfErrorsDeviceParameter is not null)
            {
                _deviceParameterMonitorList.Add(NumberOfErrorsDeviceParameter);
                NumberOfErrorsDeviceParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == "Value")
                    {
                        // The order is required: the active flags are set on the items just
                        // rebuilt, the further list de-duplicates against ErrorInformationItems,
                        // and the former list de-duplicates against both.
                        updateErrorInformationItems();
                        updateIsActiveFlags();
                        updateFurtherErrorInformationItems();
                        updateFormerErrorInformationItems();
                    }
                };
            }

            // The array is reached through its first element "preerrfld[0]" and that element's
            // parent; if that element is absent, the whole preerrfld section is skipped.
            _predefinedErrorFieldArrayDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("preerrfld[0]") is not null ? deviceModel.DeviceShell.DeviceParameterList.Find("preerrfld[0]").ParentArrayDeviceParameter : null;
            if (_predefinedErrorFieldArrayDeviceParameter is not null)
            {
                // The first child of the array is skipped; the remaining children are treated as
                // the entries indexed from 0.
                var predefinedErrorFieldDeviceParameterList = _predefinedErrorFieldArrayDeviceParameter.ChildDeviceParameterList.OfType<DeviceParameter>().Skip(1).ToList();
                // The "num" attribute of the first remaining entry caps how many entries are used.
                // For example, num = 8 with 10 entries means only entries 0 to 7 are wired; with
                // no entries the cap is 0.
                Int32 preerrfldNum = predefinedErrorFieldDeviceParameterList.Count > 0 ? Convert.ToInt32(predefinedErrorFieldDeviceParameterList[0].Attributes["num"]) : 0;
                if (predefinedErrorFieldDeviceParameterList.Count > 0)
                {
                    IntegerDeviceParameter predefinedErrorFieldNumberDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("preerrnum") as IntegerDeviceParameter;
                    if (predefinedErrorFieldNumberDeviceParameter is not null)
                    {
                        _deviceParameterMonitorList.Add(predefinedErrorFieldNumberDeviceParameter);
                        // Keeps the monitored entries in step with the current error count:
                        // entries with an index below preerrnum are monitored and the rest are
                        // removed. If preerrnum drops from 5 to 2, entries 2 to 4 are removed; if
                        // it then rises to 3, entry 2 is added back. The Contains checks keep
                        // entries from being added twice.
                        predefinedErrorFieldNumberDeviceParameter.PropertyChanged += (s, a) =>
                        {
                            if (a.PropertyName == "Value")
                            {
                                for (Int32 i = 0; i < Math.Min(preerrfldNum, predefinedErrorFieldDeviceParameterList.Count); i++)
                                {
                                    if (i < predefinedErrorFieldNumberDeviceParameter.Value)
                                    {
                                        if (!_deviceParameterMonitorList.Contains(predefinedErrorFieldDeviceParameterList[i]))
                                        {
                                            _deviceParameterMonitorList.Add(predefinedErrorFieldDeviceParameterList[i]);
                                        }
                                    }
                                    else if (_deviceParameterMonitorList.Contains(predefinedErrorFieldDeviceParameterList[i]))
                                    {
                                        _deviceParameterMonitorList.Remove(predefinedErrorFieldDeviceParameterList[i]);
                                    }
                                }
                            }
                        };
                    }

                    // Initial population: if preerrnum is missing, every capped entry is
                    // monitored. Each entry gets its Value handler whether or not it is monitored
                    // now, so an entry re-added later needs no new subscription.
                    for (Int32 i = 0; i < Math.Min(preerrfldNum, predefinedErrorFieldDeviceParameterList.Count); i++)
                    {
                        if (predefinedErrorFieldNumberDeviceParameter is null || i < predefinedErrorFieldNumberDeviceParameter.Value)
                        {
                            _deviceParameterMonitorList.Add(predefinedErrorFieldDeviceParameterList[i]);
                        }

                        predefinedErrorFieldDeviceParameterList[i].PropertyChanged += (s, a) =>
                        {
                            if (a.PropertyName == "Value")
                            {
                                updateErrorInformationItems();
                                updateIsActiveFlags();
                                updateFurtherErrorInformationItems();
                                updateFormerErrorInformationItems();
                            }
                        };
                    }
                }
            }

            // Each "fausts" entry is a 32-bit bitfield of currently set fault codes, numbered
            // consecutively across entries.
            _faultStatusArrayDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("fausts[0]") is not null ? deviceModel.DeviceShell.DeviceParameterList.Find("fausts[0]").ParentArrayDeviceParameter : null;
            if (_faultStatusArrayDeviceParameter is not null)
            {
                var faultStatusDeviceParameterList = _faultStatusArrayDeviceParameter.ChildDeviceParameterList.OfType<DeviceParameter>().Skip(1).ToList();
                Int32 fausts = Convert.ToInt32(faultStatusDeviceParameterList[0].Attributes["num"]);
                for (Int32 i = 0; i < Math.Min(fausts, faultStatusDeviceParameterList.Count); i++)
                {
                    _deviceParameterMonitorList.Add(faultStatusDeviceParameterList[i]);
                    // A fausts change does not rebuild ErrorInformationItems; it only refreshes
                    // their active flags and the two lists derived from the bitfields.
                    faultStatusDeviceParameterList[i].PropertyChanged += (s, a) =>
                    {
                        if (a.PropertyName == "Value")
                        {
                            updateIsActiveFlags();
                            updateFurtherErrorInformationItems();
                            updateFormerErrorInformationItems();
                        }
                    };
                }
            }

            _faultStatusRetainArrayDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("faustsret[0]") is not null ? deviceModel.DeviceShell.DeviceParameterList.Find("faustsret[0]").ParentArrayDeviceParameter : null;
            if (_faultStatusRetainArrayDeviceParameter is not null)
            {
                var faultStatusRetainDeviceParameterList = _faultStatusRetainArrayDeviceParameter.ChildDeviceParameterList.OfType<DeviceParameter>().Skip(1).ToList();
                Int32 faustsret = Convert.ToInt32(faultStatusRetainDeviceParameterList[0].Attributes["num"]);
                for (Int32 i = 0; i < Math.Min(faustsret, faultStatusRetainDeviceParameterList.Count); i++)
                {
                    _deviceParameterMonitorList.Add(faultStatusRetainDeviceParameterList[i]);
                    // Retained fault bits feed only the former-errors list, so only that list is
                    // rebuilt.
                    faultStatusRetainDeviceParameterList[i].PropertyChanged += (s, a) =>
                    {
                        if (a.PropertyName == "Value")
                        {
                            updateFormerErrorInformationItems();
                        }
                    };
                }
            }

            // The spl* names are tried first. If any of the three is missing, the stg* names are
            // tried instead, and the control deviation falls back once more to the plain
            // "splctldvn". For example, a device with stgspldem, stgsplval and splctldvn fails the
            // first set, because spldem is missing, then gets demand and value from the stg names
            // and the deviation from the fallback lookup.
            NumericDeviceParameter spldem = deviceModel.DeviceShell.DeviceParameterList.Find("spldem") as NumericDeviceParameter;
            NumericDeviceParameter splval = deviceModel.DeviceShell.DeviceParameterList.Find("splval") as NumericDeviceParameter;
            NumericDeviceParameter splctldvn = deviceModel.DeviceShell.DeviceParameterList.Find("splctldvn") as NumericDeviceParameter;
            if (spldem is null || splval is null || splctldvn is null)
            {
                spldem = deviceModel.DeviceShell.DeviceParameterList.Find("stgspldem") as NumericDeviceParameter;
                splval = deviceModel.DeviceShell.DeviceParameterList.Find("stgsplval") as NumericDeviceParameter;
                splctldvn = deviceModel.DeviceShell.DeviceParameterList.Find("stgsplctldvn") as NumericDeviceParameter;

                if(splctldvn is null)
                {
                    splctldvn = deviceModel.DeviceShell.DeviceParameterList.Find("splctldvn") as NumericDeviceParameter;
                }

            }
            // All three are required; otherwise MainPositionDeviationInformationItem stays null.
            if (spldem is not null && splval is not null && splctldvn is not null)
            {
                _deviceParameterMonitorList.Add(spldem);
                _deviceParameterMonitorList.Add(splval);
                _deviceParameterMonitorList.Add(splctldvn);

                string localizedStringKey = deviceModel is IRadialPistonPumpDeviceModel ? "DeviceStatus_StrokeRingPositionDeviation" : "DeviceStatus_MainPositionDeviation";
                MainPositionDeviationInformationItem = new DeviationInformationItem(spldem, splval, splctldvn, Properties.Resources.ResourceManager, localizedStringKey);
            }

            // The pilot demand and value pair falls back as a pair to the plt-prefixed names. The
            // control deviation below is optional, with its own two-name fallback, so the pilot
            // item can be built with a null deviation parameter.
            NumericDeviceParameter spldemplt = deviceModel.DeviceShell.DeviceParameterList.Find("spldemplt") as NumericDeviceParameter;
            NumericDeviceParameter splvalplt = deviceModel.DeviceShell.DeviceParameterList.Find("splvalplt") as NumericDeviceParameter;
            if (spldemplt is null || splvalplt is null)
            {
                spldemplt = deviceModel.DeviceShell.DeviceParameterList.Find("pltspldem") as NumericDeviceParameter;
                splvalplt = deviceModel.DeviceShell.DeviceParameterList.Find("pltsplval") as NumericDeviceParameter;
            }
            if (spldemplt is not null && splvalplt is not null)
            {
                _deviceParameterMonitorList.Add(spldemplt);
                _deviceParameterMonitorList.Add(splvalplt);
                var pltctldvn = deviceModel.DeviceShell.DeviceParameterList.Find("pltctldvn") as NumericDeviceParameter;
                if(pltctldvn is null)
                {
                    pltctldvn = deviceModel.DeviceShell.DeviceParameterList.Find("pltsplctldvn") as NumericDeviceParameter;
                }
                if(pltctldvn is not null)
                {
                    _deviceParameterMonitorList.Add(pltctldvn);
                }
                var localizedStringKey = (deviceModel as IHydraulicDeviceModel)?.StageType == Devices.StageType.DualStage ? "DeviceStatus_PilotPositionDeviation" : "DeviceStatus_PositionDeviation";
                PilotPositionDeviationInformationItem = new DeviationInformationItem(spldemplt, splvalplt, pltctldvn, Properties.Resources.ResourceManager, localizedStringKey);
            }


            // Pressure has no fallback names; the item is created only if all three parameters
            // exist.
            NumericDeviceParameter prsdem = deviceModel.DeviceShell.DeviceParameterList.Find("prsdem") as NumericDeviceParameter;
            NumericDeviceParameter prsval = deviceModel.DeviceShell.DeviceParameterList.Find("prsval") as NumericDeviceParameter;
            NumericDeviceParameter prsctldvn = deviceModel.DeviceShell.DeviceParameterList.Find("prsctldvn") as NumericDeviceParameter;
            if (prsdem is not null && prsval is not null && prsctldvn is not null)
            {
                _deviceParameterMonitorList.Add(prsdem);
                _deviceParameterMonitorList.Add(prsval);
                _deviceParameterMonitorList.Add(prsctldvn);
                PressureDeviationInformationItem = new DeviationInformationItem(prsdem, prsval, prsctldvn, Properties.Resources.ResourceManager, "DeviceStatus_PressureDeviation");
            }

            // Runs the same update sequence as the change handlers, so the collections reflect the
            // parameter values present at construction.
            updateErrorInformationItems();
            updateIsActiveFlags();
            updateFurtherErrorInformationItems();
            updateFormerErrorInformationItems();
        }

        /// <summary>
        /// Each StatusBitNSet is false when the status word parameter does not exist; otherwise it
        /// reports bit N of its current Value.
        /// </summary>
        public Boolean StatusBit0Set => _statusWordDeviceParameter is not null && BitOperations.IsBitSet(_statusWordDeviceParameter.Value, 0);
        public Boolean StatusBit1Set => _statusWordDeviceParameter is not null && BitOperations.IsBitSet(_statusWordDeviceParameter.Value, 1);
        public Boolean StatusBit2Set => _statusWordDeviceParameter is not null && BitOperations.IsBitSet(_statusWordDeviceParameter.Value, 2);
        public Boolean StatusBit3Set => _statusWordDeviceParameter is not null && BitOperations.IsBitSet(_statusWordDeviceParameter.Value, 3);
        public Boolean StatusBit4Set => _statusWordDeviceParameter is not null && BitOperations.IsBitSet(_statusWordDeviceParameter.Value, 4);
        public Boolean StatusBit5Set => _statusWordDeviceParameter is not null && BitOperations.IsBitSet(_statusWordDeviceParameter.Value, 5);
        public Boolean StatusBit6Set => _statusWordDeviceParameter is not null && BitOperations.IsBitSet(_statusWordDeviceParameter.Value, 6);
        public Boolean StatusBit7Set => _statusWordDeviceParameter is not null && BitOperations.IsBitSet(_statusWordDeviceParameter.Value, 7);
        public Boolean StatusBit8Set => _statusWordDeviceParameter is not null && BitOperations.IsBitSet(_statusWordDeviceParameter.Value, 8);
        public Boolean StatusBit9Set => _statusWordDeviceParameter is not null && BitOperations.IsBitSet(_statusWordDeviceParameter.Value, 9);
        public Boolean StatusBit10Set => _statusWordDeviceParameter is not null && BitOperations.IsBitSet(_statusWordDeviceParameter.Value, 10);
        public Boolean StatusBit11Set => _statusWordDeviceParameter is not null && BitOperations.IsBitSet(_statusWordDeviceParameter.Value, 11);
        public Boolean StatusBit12Set => _statusWordDeviceParameter is not null && BitOperations.IsBitSet(_statusWordDeviceParameter.Value, 12);
        public Boolean StatusBit13Set => _statusWordDeviceParameter is not null && BitOperations.IsBitSet(_statusWordDeviceParameter.Value, 13);
        public Boolean StatusBit14Set => _statusWordDeviceParameter is not null && BitOperations.IsBitSet(_statusWordDeviceParameter.Value, 14);
        public Boolean StatusBit15Set => _statusWordDeviceParameter is not null && BitOperations.IsBitSet(_statusWordDeviceParameter.Value, 15);


        public IntegerDeviceParameter NumberOfErrorsDeviceParameter { get; }

        public DeviationInformationItem MainPositionDeviationInformationItem { get; private set; }

        public DeviationInformationItem PilotPositionDeviationInformationItem { get; private set; }

        public DeviationInformationItem PressureDeviationInformationItem { get; private set; }

        /// <summary>
        /// Created on first access; the callback passed to the collection raises a change
        /// notification for this property whenever the collection reports a change.
        /// </summary>
        public NotifyChangeCollection<ErrorInformationItem> ErrorInformationItems
        {
            get
            {
                if (_errorInformationItems is null)
                {
                    _errorInformationItems = new NotifyChangeCollection<ErrorInformationItem>(() =>
                    {
                        OnPropertyChanged((DeviceStatus x) => x.ErrorInformationItems);
                    });
                }
                return _errorInformationItems;
            }
        }

        public NotifyChangeCollection<ErrorInformationItem> FurtherErrorInformationItems
        {
            get
            {
                if (_furtherErrorInformationItems is null)
                {
                    _furtherErrorInformationItems = new NotifyChangeCollection<ErrorInformationItem>(() =>
                    {
                        OnPropertyChanged((DeviceStatus x) => x.FurtherErrorInformationItems);
                    });
                }
                return _furtherErrorInformationItems;
            }
        }

        public NotifyChangeCollection<ErrorInformationItem> FormerErrorInformationItems
        {
            get
            {
                if (_formerErrorInformationItems is null)
                {
                    _formerErrorInformationItems = new NotifyChangeCollection<ErrorInformationItem>(() =>
                    {
                        OnPropertyChanged((DeviceStatus x) => x.FormerErrorInformationItems);
                    });
                }
                return _formerErrorInformationItems;
            }
        }

        /// <summary>
        /// Writes 0 to preerrnum on the device after calling SetWriteLock(0). The collections are
        /// not touched here; they are rebuilt only if the parameter's Value change is reported
        /// through the handler.
        /// </summary>
        public void ClearChronologicalErrorInformationItems()
        {
            if (NumberOfErrorsDeviceParameter is not null)
            {
                NumberOfErrorsDeviceParameter.SetWriteLock(0);
                _deviceModel.DeviceShell.Write(NumberOfErrorsDeviceParameter, NumberOfErrorsDeviceParameter.ToByteArray(0));
            }
        }

        /// <summary>
        /// Writes 0 to every integer entry of the retain array after the first child is skipped;
        /// non-integer entries are passed over silently. Unlike the constructor, the entries are
        /// not capped by the "num" attribute.
        /// </summary>
        public void ClearFormerErrorInformationItems()
        {
            if (_faultStatusRetainArrayDeviceParameter is not null)
            {
                foreach (IDeviceParameter deviceParameter in _faultStatusRetainArrayDeviceParameter.ChildDeviceParameterList.Skip(1).ToList())
                {
                    if (deviceParameter is IntegerDeviceParameter faultCodeRetainDeviceParameter)
                    {
                        faultCodeRetainDeviceParameter.SetWriteLock(0);
                        _deviceModel.DeviceShell.Write(faultCodeRetainDeviceParameter, faultCodeRetainDeviceParameter.ToByteArray(0));
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the chronological list from preerrfld entries. The number of entries used is
        /// the smallest of the "num" capacity, preerrnum and the actual entry count.
        /// </summary>
        void updateErrorInformationItems()
        {
            if (NumberOfErrorsDeviceParameter is not null && _predefinedErrorFieldArrayDeviceParameter is not null)
            {
                // Locks the collection's SyncRoot so the clear-and-refill happens under one lock
                // together with the other updates that touch this collection.
                lock (((ICollection)ErrorInformationItems).SyncRoot)
                {
                    ErrorInformationItems.Clear();
                    var predefinedErrorFieldDeviceParameterList = _predefinedErrorFieldArrayDeviceParameter.ChildDeviceParameterList.OfType<DeviceParameter>().Skip(1).ToList();
                    Int32 succFaultsAvail = predefinedErrorFieldDeviceParameterList.Count > 0 ? Convert.ToInt32(predefinedErrorFieldDeviceParameterList[0].Attributes["num"]) : 0;
                    var numberOfErrorsNumeric = (Int32)NumberOfErrorsDeviceParameter.Value;
                    // A negative preerrnum makes this minimum negative, so the loop below runs
                    // zero times and the list stays empty.
                    Int32 numberOfFaults = Math.Min(succFaultsAvail, numberOfErrorsNumeric);
                    for (Int32 i = 0; i < Math.Min(numberOfFaults, predefinedErrorFieldDeviceParameterList.Count); i++)
                    {
                        if (predefinedErrorFieldDeviceParameterList[i] is IntegerDeviceParameter faultCodeDeviceParameter)
                        {
                            // Bits 16 to 23 hold the fault code and bits 0 to 15 the error code;
                            // bits 24 to 31 are ignored. For example, 0x00123456 gives fault code
                            // 0x12 (18) and error code 0x3456.
                            var faultCode = (Int32)((faultCodeDeviceParameter.Value & 0xFF0000) >> 16);
                            var errorCode = (Int32)(faultCodeDeviceParameter.Value & 0xFFFF);

                            String message = null;
                            // The message parameter is named by entry position, for example
                            // "faudsc_0" for the first entry. The item below is built with
                            // whatever the message holds once ReadWaiting returns, so the message
                            // stays null unless the success callback has run by then.
                            var messageDeviceParameter = _deviceModel.DeviceShell.DeviceParameterList.Find("faudsc_" + i) as StringDeviceParameter;
                            if (messageDeviceParameter is not null)
                            {
                                _deviceModel.DeviceShell.ReadWaiting(messageDeviceParameter,
                                                              addCommunicationLogEntry: false,
                                                              successCompleteAction: (x, b) =>
                                                              {
                                                                  message = messageDeviceParameter.Value;
                                                              });
                            }

                            // Number is the 1-based position in the error field, so entry 0 is
                            // shown as number 1.
                            ErrorInformationItems.Add(new ErrorInformationItem(faultCodeDeviceParameter, i + 1, faultCode, errorCode, message, _faultReactionDescriptions));
                        }
                        else
                        {
                            // A non-integer entry fails the debug assertion and is skipped, but
                            // the loop index still advances, so the other items keep their
                            // position-based numbers.
                            DebugHelper.Assert(false);
                        }
                    }
                }
            }
            // Raised even when a required parameter is missing and nothing was rebuilt.
            OnPropertyChanged((DeviceStatus x) => x.ErrorInformationItems);
        }

        /// <summary>
        /// Marks each chronological item active if its fault code's bit is set in fausts.
        /// </summary>
        void updateIsActiveFlags()
        {
            if (_faultStatusArrayDeviceParameter is not null)
            {
                lock (((ICollection)ErrorInformationItems).SyncRoot)
                {
                    foreach (var errorInformationItem in ErrorInformationItems)
                    {
                        var faultStatusIndex = 0;
                        var faultStatusBit = errorInformationItem.FaultCode;
                        // Splits the fault code into entry index (code / 32) and bit (code % 32)
                        // by repeated subtraction. For example, fault code 70 gives entry 2, bit
                        // 6. Fault codes decoded above are 0 to 255, so the bit is never negative.
                        while (faultStatusBit >= 32)
                        {
                            faultStatusIndex++;
                            faultStatusBit -= 32;
                        }

                        var faultStatusDeviceParameterList = _faultStatusArrayDeviceParameter.ChildDeviceParameterList.Skip(1).ToList();
                        // If the entry does not exist or is not an integer parameter, IsActive is
                        // left at its previous value.
                        if (faultStatusIndex < faultStatusDeviceParameterList.Count)
                        {
                            var faultStatusDeviceParameter = faultStatusDeviceParameterList[faultStatusIndex] as IntegerDeviceParameter;
                            if (faultStatusDeviceParameter is not null)
                            {
                                errorInformationItem.IsActive = BitOperations.IsBitSet(faultStatusDeviceParameter.Value, faultStatusBit);
                            }
                        }
                    }
                }
            }
        }

        void updateFurtherErrorInformationItems() //all error information items that are set in the fault status array (fausts[]) but are not in preerrfld[] arrays
        {
            if (_faultStatusArrayDeviceParameter is not null)
            {
                lock (((ICollection)FurtherErrorInformationItems).SyncRoot)
                {
                    FurtherErrorInformationItems.Clear();
                    var currentIndex = 0;
                    foreach (IDeviceParameter deviceParameter in _faultStatusArrayDeviceParameter.ChildDeviceParameterList.Skip(1).ToList())
                    {
                        if (deviceParameter is IntegerDeviceParameter faustsDeviceParameter)
                        {
                            //every fausts[] array element is a signed 32 bit integer that can have 32 different error codes assigned
                            for (var bitIndex = 0; bitIndex <= 31; bitIndex++)
                            {
                                //the error code is the respective bit index, error codes that already occur in the ErrorInformationItems are not added again
                                if (BitOperations.IsBitSet(faustsDeviceParameter.Value, bitIndex))
                                {
                                    Boolean found = false;
                                    foreach (var subItem in ErrorInformationItems)
                                    {
                                        // currentIndex is 32 times the entry position, so bit 3 of
                                        // entry 1 corresponds to fault code 35.
                                        if (subItem.FaultCode == bitIndex + currentIndex)
                                        {
                                            found = true;
                                            break;
                                        }
                                    }
                                    if (!found)
                                    {
                                        // Number is set to the bit index, not the running fault
                                        // code, so items from different entries can share a
                                        // Number. ErrorCode is 0 and there is no device message.
                                        // Every entry after the first child is scanned, with no
                                        // "num" cap.
                                        FurtherErrorInformationItems.Add(new ErrorInformationItem(faustsDeviceParameter, bitIndex, bitIndex + currentIndex, 0, null, _faultReactionDescriptions));
                                    }
                                }
                            }
                        }
                        else
                        {
                            DebugHelper.Assert(false);
                        }

                        // Also advanced past non-integer entries, which keeps later entries' fault
                        // codes aligned with their position.
                        currentIndex += 32; //FaultCode changes contiguously across all faustsX DeviceParameters
                    }
                }
            }
            else
            {
                // Without a fausts array the further list is never filled, but the change
                // notification below is still raised.
                DebugHelper.Assert(false);
            }
            OnPropertyChanged(((DeviceStatus x) => x.FurtherErrorInformationItems));
        }
        /// <summary>
        /// Lists retained fault bits that appear in neither the chronological nor the further list,
        /// so it must run after both of those have been rebuilt. The bit-to-fault-code numbering
        /// matches updateFurtherErrorInformationItems.
        /// </summary>
        void updateFormerErrorInformationItems()
        {
            if (_faultStatusRetainArrayDeviceParameter is not null)
            {
                lock (((ICollection)FormerErrorInformationItems).SyncRoot)
                {
                    FormerErrorInformationItems.Clear();
                    var currentIndex = 0;
                    foreach (IDeviceParameter deviceParameter in _faultStatusRetainArrayDeviceParameter.ChildDeviceParameterList.Skip(1).ToList())
                    {
                        if (deviceParameter is IntegerDeviceParameter fausctsretDeviceParameter)
                        {
                            //every faustsret[] array element is a signed 32 bit integer that can have 32 different error codes assigned
                            for (var bitIndex = 0; bitIndex <= 31; bitIndex++)
                            {
                                //the error code is the respective bit index, error codes that already occur in the ErrorInformationItems and the FurtherErrorInformationItems are not added again
                                if (BitOperations.IsBitSet(fausctsretDeviceParameter.Value, bitIndex))
                                {
                                    Boolean found = false;
                                    foreach (var subItem in ErrorInformationItems)
                                    {
                                        if (subItem.FaultCode == bitIndex + currentIndex)
                                        {
                                            found = true;
                                            break;
                                        }
                                    }

                                    if (!found)
                                    {
                                        foreach (var subItem in FurtherErrorInformationItems)
                                        {
                                            if (subItem.FaultCode == bitIndex + currentIndex)
                                            {
                                                found = true;
                                                break;
                                            }
                                        }
                                    }

                                    if (!found)
                                    {
                                        // The item points at the retain entry, so its
                                        // DeviceParameter differs from a further item with the
                                        // same fault code.
                                        FormerErrorInformationItems.Add(new ErrorInformationItem(fausctsretDeviceParameter, bitIndex, bitIndex + currentIndex, 0, null, _faultReactionDescriptions));
                                    }
                                }
                            }
                        }
                        else
                        {
                            DebugHelper.Assert(false);
                        }

                        currentIndex += 32; //FaultCode changes contiguously across all faustsretX DeviceParameters.
                    }
                }
            }
            else
            {
                DebugHelper.Assert(false);
            }
            OnPropertyChanged((DeviceStatus x) => x.FormerErrorInformationItems);
        }

        Boolean IDeviceParameterMonitorItem.IgnorePausedFlag => false;
        /// <summary>
        /// Returns the live list rather than a copy, so the adds and removes made after
        /// construction are visible to the monitor.
        /// </summary>
        IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList => _deviceParameterMonitorList;
    }
}
