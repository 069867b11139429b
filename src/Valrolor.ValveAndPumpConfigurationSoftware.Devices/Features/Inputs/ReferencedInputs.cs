/*
 * Gathers into one list, sorted by CANopen address, the fieldbus inputs that feed a device's
 * control word, setpoint and reference parameters, drawing on the external, internal, CANopen PDO
 * and local PDO input lists. The constructor uses the "devcap" capability bits to pick which
 * parameters to watch, then runs updateList, which runs again whenever a source collection raises
 * CollectionChanged (on a new thread each time) and whenever a reference parameter's Value
 * changes. updateList reuses an input from a PDO list that points at the same parameter and
 * otherwise creates an SDO input. Items is replaced only when its content differs, and the
 * parameters of dropped inputs go to the registered AdditionalInputs once the device model is
 * initialized.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using Valrolor.ValveAndPumpConfigurationSoftware.Services;
    using Valrolor.Common;
    using System.Threading;

    /// <summary>
    /// Holds a list of referenced <see cref="FieldBusInput"/>.
    /// The same objects are also in another input list, so referenced is kind of a copy of the other lists.
    /// </summary>
    public class ReferencedInputs : Common.NotifyPropertyChangedItem
    {
        /// <summary>
        /// Control word and setpoint parameters picked once from the capability bits; updateList
        /// looks up an input for each of these parameters directly.
        /// </summary>
        private readonly List<DeviceParameter> _staticReferencedDeviceParameterList = new List<DeviceParameter>();
        /// <summary>
        /// Integer parameters whose Value names another parameter, which CalcReferencedParameter
        /// resolves; a change to any of their values triggers a rebuild.
        /// </summary>
        private readonly List<IntegerDeviceParameter> _referenceDeviceParameterList = new List<IntegerDeviceParameter>();
        /// <summary>
        /// Null when the device shell has no integer "devcap" parameter, in which case both
        /// identifier lists fall back to their full default sets.
        /// </summary>
        private readonly IntegerDeviceParameter _deviceCapabilityParameter;
        private readonly ExternalInputs _externalInputs;
        private readonly InternalInputs _internalInputs;
        private readonly CanOpenPdoInputs _canOpenPDOInputs;
        private readonly CanOpenPdoInputs _localCanOpenPDOInputs;
        private IDataCollection<FieldBusInput> _items;

        /// <summary>
        /// Fields are assigned before the three update calls at the end, because those calls read
        /// them.
        /// </summary>
        public ReferencedInputs(Action updateAction, IHydraulicDeviceModel deviceModel, ExternalInputs externalInputs, InternalInputs internalInputs, CanOpenPdoInputs canOpenPdoInputs, CanOpenPdoInputs localCanOpenPdoInputs)
        {
            UpdateAction = updateAction;

            DeviceModel = deviceModel;
            _deviceCapabilityParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("devcap") as IntegerDeviceParameter;
            _externalInputs = externalInputs;
            _internalInputs = internalInputs;
            _canOpenPDOInputs = canOpenPdoInputs;
            _localCanOpenPDOInputs = localCanOpenPdoInputs;
            var notifyCollectionChangedList = new List<INotifyCollectionChanged>
            {
                externalInputs.Items as INotifyCollectionChanged,
                internalInputs.Items as INotifyCollectionChanged,
                canOpenPdoInputs.Items as INotifyCollectionChanged,
                localCanOpenPdoInputs.Items as INotifyCollectionChanged
            };
            // A source whose Items does not implement INotifyCollectionChanged yields null from
            // the "as" cast and is skipped, so its changes never trigger a rebuild.
            foreach (var notifyCollectionChanged in notifyCollectionChangedList)
            {
                if (notifyCollectionChanged != null)
                {
                    notifyCollectionChanged.CollectionChanged += (s, a) =>
                    {
                        // Each collection change starts its own thread; the lock on Items.SyncRoot
                        // in updateList makes overlapping rebuilds run one at a time.
                        var thread = new Thread(() =>
                        {
                            updateList();
                        });

                        thread.Start();
                    };
                }
            }
            if (_deviceCapabilityParameter != null)
            {
                _deviceCapabilityParameter.PropertyChanged += (s, a) =>
                {
                    // The action is cleared after its first call, so only the first Value change
                    // of the capability parameter invokes it; the parameter lists built below are
                    // not rebuilt on later capability changes.
                    if (a.PropertyName == "Value" && UpdateAction != null)
                    {
                        UpdateAction();
                        UpdateAction = null;
                    }
                };
            }
            // Both parameter lists must be filled before updateList, which only reads them.
            updateStaticReferencedDeviceParameterList();
            updateReferenceDeviceParameterList();
            updateList();
        }

        /// <summary>
        /// The collection is created on first access, so SyncRoot is available to the constructor's
        /// first updateList call.
        /// </summary>
        public IDataCollection<FieldBusInput> Items => _items ?? (_items = CollectionFactory.Create<FieldBusInput>());

        private AdditionalInputs AdditionalInputs { get; set; }

        private IHydraulicDeviceModel DeviceModel { get; set; }

        private Action UpdateAction { get; set; }

        /// <summary>
        /// Until this is called, updateList does not forward the parameters of dropped inputs
        /// anywhere.
        /// </summary>
        internal void Register(AdditionalInputs additionalInputs)
        {
            AdditionalInputs = additionalInputs;
        }

        /// <summary>
        /// With no capability value or a value of 0, all six identifiers are used; otherwise
        /// "ctlwrd" is always included and the rest depend on bits. Example: devcap 0x00000001
        /// (only bit 0) gives "ctlwrd" and "flwset". Identifiers the device shell cannot find are
        /// skipped.
        /// </summary>
        private void updateStaticReferencedDeviceParameterList()
        {
            // Devices of the Div generation use "splset" where the others use "qset".
            var isDiv = DeviceModel?.HardwareGeneration == HydraulicDeviceHardwareGeneration.Div;
            List<string> parameterIndentifierList;
            if (_deviceCapabilityParameter == null || _deviceCapabilityParameter.Value == 0)
            {
                parameterIndentifierList = new List<string> {isDiv ? "splset" : "qset", "ctlwrd", "flwset", "prsset", "velset", "posset"};
            }
            else
            {
                parameterIndentifierList = new List<string> { "ctlwrd" };
                // These bit tests match the ones in updateReferenceDeviceParameterList, so a
                // setpoint and its reference parameters are selected together.
                if (_deviceCapabilityParameter.Value.IsBitSet(25) || _deviceCapabilityParameter.Value.IsBitSet(26) || _deviceCapabilityParameter.Value.IsBitSet(29))
                {
                    parameterIndentifierList.Add(isDiv ? "splset" : "qset");
                }
                if (_deviceCapabilityParameter.Value.IsBitSet(0))
                {
                    parameterIndentifierList.Add("flwset");
                }
                if (_deviceCapabilityParameter.Value.IsBitSet(27) || _deviceCapabilityParameter.Value.IsBitSet(28) || _deviceCapabilityParameter.Value.IsBitSet(29))
                {
                    parameterIndentifierList.Add("prsset");
                }
                if (_deviceCapabilityParameter.Value.IsBitSet(18))
                {
                    parameterIndentifierList.Add("velset");
                }
                if (_deviceCapabilityParameter.Value.IsBitSet(20))
                {
                    parameterIndentifierList.Add("posset");
                }
            }
            foreach (var parameterIdentifier in parameterIndentifierList)
            {
                var deviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find(parameterIdentifier);
                if (deviceParameter != null)
                {
                    _staticReferencedDeviceParameterList.Add(deviceParameter);
                }
            }
        }

        /// <summary>
        /// Uses the same capability bits as the setpoint list, but adds both "splpar" and "qpar"
        /// with no check on hardware generation. The cast drops any parameter that is not an
        /// IntegerDeviceParameter.
        /// </summary>
        private void updateReferenceDeviceParameterList()
        {
            List<string> parameterIndentifierList;
            if (_deviceCapabilityParameter == null || _deviceCapabilityParameter.Value == 0)
            {
                parameterIndentifierList = new List<string> {"splpar", "qpar", "flwpar", "prspar", "velpar", "pospar"};
            }
            else
            {
                parameterIndentifierList = new List<string>();
                if (_deviceCapabilityParameter.Value.IsBitSet(25) || _deviceCapabilityParameter.Value.IsBitSet(26) || _deviceCapabilityParameter.Value.IsBitSet(29))
                {
                    parameterIndentifierList.Add("splpar");
                    parameterIndentifierList.Add("qpar");
                }
                if (_deviceCapabilityParameter.Value.IsBitSet(0))
                {
                    parameterIndentifierList.Add("flwpar");
                }
                if (_deviceCapabilityParameter.Value.IsBitSet(27) || _deviceCapabilityParameter.Value.IsBitSet(28) || _deviceCapabilityParameter.Value.IsBitSet(29))
                {
                    parameterIndentifierList.Add("prspar");
                }
                if (_deviceCapabilityParameter.Value.IsBitSet(18))
                {
                    parameterIndentifierList.Add("velpar");
                }
                if (_deviceCapabilityParameter.Value.IsBitSet(20))
                {
                    parameterIndentifierList.Add("pospar");
                }
            }

            // The stage identifiers are added whatever the capability bits say: the loop runs for
            // stages 1 to 8 inclusive, giving 16 identifiers from "vlvtrdpar_1" to "drvtrdpar_8".
            for (var valveStageIndex = 1; valveStageIndex <= 8; valveStageIndex++)
            {
                parameterIndentifierList.Add("vlvtrdpar_" + valveStageIndex);
                parameterIndentifierList.Add("drvtrdpar_" + valveStageIndex);
            }

            foreach (var parameterIdentifier in parameterIndentifierList)
            {
                var deviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find(parameterIdentifier) as IntegerDeviceParameter;
                if (deviceParameter != null)
                {
                    _referenceDeviceParameterList.Add(deviceParameter);
                    // This handler runs updateList on the thread that raised the change, unlike
                    // the collection handlers, which start a new thread.
                    deviceParameter.PropertyChanged += (s, a) =>
                    {
                        if (a.PropertyName == "Value")
                        {
                            updateList();
                        }
                    };
                }
            }
        }

        /// <summary>
        /// Builds the new list in full, then compares it with Items and replaces Items only when an
        /// input was added or removed.
        /// </summary>
        private void updateList()
        {
            // The Items lock is held while each source list's lock is taken, so each rebuild nests
            // these locks in the same order.
            lock (Items.SyncRoot) 
            {
                // The key is the index as four hex digits followed by the subindex as two, so
                // index 0x6040 with subindex 0 gives "604000". Fixed width makes the string order
                // match the numeric address order, and a second parameter at the same address is
                // skipped.
                var sortableInputList = new SortedList<string, FieldBusInput>();
                // For setpoint parameters only the two PDO lists are searched, the global one
                // first; the first match wins and its input object is reused.
                foreach (var deviceParameter in _staticReferencedDeviceParameterList)
                {
                    var key = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:X4}", deviceParameter.CanOpenAddress.Index) +
                        string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:X2}", deviceParameter.CanOpenAddress.SubIndex);
                    if (!sortableInputList.ContainsKey(key))
                    {
                        var isContained = false;
                        if (_canOpenPDOInputs != null)
                        {
                            lock (_canOpenPDOInputs.Items.SyncRoot)
                            {
                                foreach (var input in _canOpenPDOInputs.Items)
                                {
                                    if (input.ValueDeviceParameter == deviceParameter)
                                    {
                                        isContained = true;
                                        sortableInputList.Add(key, input);
                                        break;
                                    }
                                }
                            }
                        }
                        if (!isContained && _localCanOpenPDOInputs != null)
                        {
                            lock (_localCanOpenPDOInputs.Items.SyncRoot)
                            {
                                foreach (var input in _localCanOpenPDOInputs.Items)
                                {
                                    if (input.ValueDeviceParameter == deviceParameter)
                                    {
                                        isContained = true;
                                        sortableInputList.Add(key, input);
                                        break;
                                    }
                                }
                            }
                        }
                        // Without a PDO input, a numeric parameter gets a new SDO input; a
                        // non-numeric parameter is left out of the list.
                        if (!isContained)
                        {
                            var numericDeviceParameter = deviceParameter as NumericDeviceParameter;
                            if (numericDeviceParameter != null)
                            {
                                if (!sortableInputList.ContainsKey(key))
                                {
                                    sortableInputList.Add(key, new FieldBusInput(FieldBusInputType.CanOpenSdo, numericDeviceParameter));
                                }
                            }
                        }
                    }
                }

                foreach (var referenceEntry in _referenceDeviceParameterList)
                {
                    // The reference's integer value is turned into the parameter it points to;
                    // when that gives null, this reference adds nothing.
                    var referencedDeviceParameter = DeviceParameter.CalcReferencedParameter(referenceEntry.Value, DeviceModel.DeviceShell);
                    if (referencedDeviceParameter != null)
                    {
                        var key = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:X4}", referencedDeviceParameter.CanOpenAddress.Index) +
                            string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:X2}", referencedDeviceParameter.CanOpenAddress.SubIndex);
                        if (!sortableInputList.ContainsKey(key))
                        {
                            var isContained = false;
                            // A parameter that already has an input in the external or internal
                            // lists is marked as contained but not added, so it stays out of this
                            // list.
                            if (_externalInputs != null)
                            {
                                lock (_externalInputs.Items.SyncRoot)
                                {
                                    foreach (var input in _externalInputs.Items)
                                    {
                                        if (input.ValueDeviceParameter == referencedDeviceParameter)
                                        {
                                            isContained = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            if (!isContained && _internalInputs != null)
                            {
                                lock (_internalInputs.Items.SyncRoot)
                                {
                                    foreach (var input in _internalInputs.Items)
                                    {
                                        if (input.ValueDeviceParameter == referencedDeviceParameter)
                                        {
                                            isContained = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            // Inputs found in the PDO lists are reused, not copied, so Items holds
                            // the same objects as those lists.
                            if (!isContained && _canOpenPDOInputs != null)
                            {
                                lock (_canOpenPDOInputs.Items.SyncRoot)
                                {
                                    foreach (var input in _canOpenPDOInputs.Items)
                                    {
                                        if (input.ValueDeviceParameter == referencedDeviceParameter)
                                        {
                                            isContained = true;
                                            sortableInputList.Add(key, input);
                                            break;
                                        }
                                    }
                                }
                            }
                            if (!isContained && _localCanOpenPDOInputs != null)
                            {
                                lock (_localCanOpenPDOInputs.Items.SyncRoot)
                                {
                                    foreach (var input in _localCanOpenPDOInputs.Items)
                                    {
                                        if (input.ValueDeviceParameter == referencedDeviceParameter)
                                        {
                                            isContained = true;
                                            sortableInputList.Add(key, input);
                                            break;
                                        }
                                    }
                                }
                            }
                            if (!isContained)
                            {
                                if (referencedDeviceParameter is NumericDeviceParameter numericDeviceParameter)
                                {
                                    if (!sortableInputList.ContainsKey(key))
                                    {
                                        sortableInputList.Add(key, new FieldBusInput(FieldBusInputType.CanOpenSdo, numericDeviceParameter));
                                    }
                                }
                            }
                        }
                    }
                }

                // Any entry of the new list that Items does not already contain counts as an
                // addition.
                var hasChanged = false;
                foreach (var sortableInputListEntry in sortableInputList)
                {
                    if (!Items.Contains(sortableInputListEntry.Value))
                    {
                        hasChanged = true;
                        break;
                    }
                }
                // Inputs in Items are matched against the new list by reference; the parameters of
                // unmatched inputs are collected here.
                var removedList = new List<DeviceParameter>();
                foreach (var input in Items)
                {
                    var isStillPresent = false;
                    foreach (var sortableInputListEntry in sortableInputList)
                    {
                        if (input == sortableInputListEntry.Value)
                        {
                            isStillPresent = true;
                            break;
                        }
                    }
                    // Every missing input is recorded, so all inputs dropped in one rebuild are
                    // handed on.
                    if (!isStillPresent)
                    {
                        removedList.Add(input.ValueDeviceParameter);
                    }
                }
                // When nothing was added or removed, Items is left untouched and raises no change.
                if (hasChanged || removedList.Any())
                {
                    // Reset replaces all of Items with the new values in key order.
                    Items.Reset(sortableInputList.Values);
                    // Dropped parameters are forwarded only once the model is Initialized and an
                    // AdditionalInputs has been registered; drops before that are not forwarded
                    // later.
                    if (DeviceModel.State == DeviceModelState.Initialized && AdditionalInputs != null)
                    {
                        // The additions run on a new thread, so AdditionalInputs.Add runs outside
                        // the lock held here.
                        var thread = new Thread(() =>
                        {
                            removedList.ForEach(x => AdditionalInputs.Add(x));
                        });

                        thread.Start();
                    }
                }
            }
        }
    }
}
