/*
 * Keeps a list of fieldbus outputs built from the CANopen PDO mapping parameters found on the
 * device. The constructor walks consecutive object indexes from startIndex. For each index it
 * registers the sub-index 0 count parameter and the mapping entries from sub-index 1 onward in
 * _deviceParameter, and it subscribes to Value changes on all of them. Any such change reruns
 * updateList on a new thread. updateList resolves each active mapping entry to its referenced
 * parameter and rebuilds Items under its SyncRoot lock when the set differs. It then hands the
 * parameters that dropped out to the AdditionalOutputs given through Register.
 */
using Valrolor.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Outputs
{
    public class CanOpenPdoOutputs : NotifyPropertyChangedItem
    {
        /// <summary>
        /// Maps each index's sub-index 0 parameter to its mapping entries in sub-index order;
        /// updateList reads only the entries from position 0 up to the count.
        /// </summary>
        private readonly Dictionary<IntegerDeviceParameter, List<IntegerDeviceParameter>> _deviceParameter = new Dictionary<IntegerDeviceParameter, List<IntegerDeviceParameter>>();
        private readonly IDeviceModel _deviceModel;
        private IDataCollection<FieldBusOutput> _items;

        /// <summary>
        /// The default range is 0x1A00 to 0x1BFF, but scanning stops at the first index with no
        /// integer sub-index 0 parameter, so a device with 0x1A00 and 0x1A01 but no 0x1A02 yields
        /// two entries.
        /// </summary>
        public CanOpenPdoOutputs(IDeviceModel deviceModel) : this(deviceModel, 0x1A00, 0x1BFF)
        {
        }

        public CanOpenPdoOutputs(IDeviceModel deviceModel, ushort startIndex, ushort endIndex)
        {
            _deviceModel = deviceModel;
            for (ushort Index = startIndex; Index <= endIndex; Index++)
            {
                if (deviceModel.DeviceShell.DeviceParameterList.Find(Index, 0x00) is IntegerDeviceParameter numberOfMappedParametersPdo1)
                {
                    numberOfMappedParametersPdo1.PropertyChanged += delegate (object s, PropertyChangedEventArgs a)
                    {
                        if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                        {
                            updateListInBackground();
                        }
                    };
                    _deviceParameter.Add(numberOfMappedParametersPdo1, new List<IntegerDeviceParameter>());
                    // Sub-indexes 1 to 0x40 (64) are scanned and the scan stops at the first gap,
                    // so an entry's list position is its sub-index minus one.
                    for (byte SubIndex = 0x01; SubIndex <= 0x40; SubIndex++)
                    {
                        if (deviceModel.DeviceShell.DeviceParameterList.Find(Index, SubIndex) is IntegerDeviceParameter pdoMappingInfo)
                        {
                            pdoMappingInfo.PropertyChanged += delegate (object s, PropertyChangedEventArgs a)
                            {
                                if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                                {
                                    updateListInBackground();
                                }
                            };
                            _deviceParameter[numberOfMappedParametersPdo1].Add(pdoMappingInfo);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                else
                {
                    break;
                }
            }

            // Runs synchronously once so Items is filled when construction returns;
            // AdditionalOutputs is not set yet at this point.
            updateList();
        }

        public IDataCollection<FieldBusOutput> Items => _items == null ? _items = CollectionFactory.Create<FieldBusOutput>() : _items;
        private AdditionalOutputs AdditionalOutputs { get; set; }

        internal void Register(AdditionalOutputs additionalOutputs)
        {
            AdditionalOutputs = additionalOutputs;
        }

        private void updateListInBackground()
        {
            // Each call starts its own thread, and concurrent rebuilds are serialized only by the
            // lock in updateList.
            new Thread(new ThreadStart(() => { updateList(); })).Start();
        }
        private void updateList()
        {
            lock (Items.SyncRoot)
            {
                var dictionary = new SortedList<string, FieldBusOutput>();
                foreach (var pdoMapping in _deviceParameter)
                {
                    // Uses the smaller of the count parameter's value and the number of entries
                    // found, so a count of 5 with 3 entries reads 3, and a count of 0 or less
                    // reads none.
                    for (int numberOfMappedParameterPdo1Index = 0; numberOfMappedParameterPdo1Index < Math.Min(pdoMapping.Key.Value, pdoMapping.Value.Count); numberOfMappedParameterPdo1Index++)
                    {
                        var deviceParameterReferenced = DeviceParameter.CalcReferencedParameter(pdoMapping.Value[numberOfMappedParameterPdo1Index].Value, _deviceModel.DeviceShell);
                        if (deviceParameterReferenced != null)
                        {
                            // The key is the referenced index as four hex digits plus the
                            // sub-index as two, e.g. index 0x6041 sub-index 0x00 gives "604100".
                            // The SortedList orders outputs by address, and the ContainsKey check
                            // keeps the first entry when two mappings reference the same address.
                            string key = string.Format(CultureInfo.InvariantCulture, "{0:X4}", deviceParameterReferenced.CanOpenAddress.Index) +
                                         string.Format(CultureInfo.InvariantCulture, "{0:X2}", deviceParameterReferenced.CanOpenAddress.SubIndex);
                            if (!dictionary.ContainsKey(key))
                            {
                                dictionary.Add(key, new FieldBusOutput(FieldBusOutputType.CanOpenPdo, deviceParameterReferenced));
                            }
                        }
                    }
                }

                // anything to do?
                bool somethingAdded = false;
                // Compares by DisplayDeviceParameter, which for FieldBusOutput is its value
                // parameter, because the FieldBusOutput objects just built are new instances and
                // can't be matched to the existing ones directly.
                foreach (var newPair in dictionary)
                {
                    if (!Items.Any(x => x.DisplayDeviceParameter == newPair.Value.DisplayDeviceParameter))
                    {
                        somethingAdded = true;
                        break;
                    }
                }

                // Collects the parameters of current items whose parameter no longer appears in
                // the rebuilt set.
                var removedList = new List<DeviceParameter>();
                // update removedList
                foreach (var item in Items)
                {
                    bool containsNewDisplayDeviceParameter = false;
                    foreach (var addedItem in dictionary)
                    {
                        if (item.DisplayDeviceParameter == addedItem.Value.DisplayDeviceParameter)
                        {
                            containsNewDisplayDeviceParameter = true;
                            break;
                        }
                    }
                    if (!containsNewDisplayDeviceParameter)
                    {
                        removedList.Add(item.DisplayDeviceParameter);
                    }
                }

                // Items is replaced only when the parameter set changed, so unchanged mappings
                // keep their existing FieldBusOutput objects.
                if (somethingAdded || removedList.Any())
                {
                    Items.Reset(dictionary.Values);
                    if (AdditionalOutputs != null)
                    {
                        // The removed parameters are passed on from a separate thread, so
                        // AdditionalOutputs.Add runs outside this lock.
                        new Thread(new ThreadStart(() =>
                        {
                            removedList.ForEach(x => AdditionalOutputs.Add(x));
                        })).Start();
                    }
                }
            }
        }
    }
}
