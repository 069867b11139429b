/*
 * Merges the outputs of a CanOpenPdoOutputs and an AdditionalOutputs into one address-sorted list,
 * with a localized description chosen from the device's fieldbus type. The constructor subscribes
 * to CollectionChanged on both source collections, and each change reruns updateList on a new
 * thread. The constructor also runs updateList once directly. updateList holds its own Items lock,
 * then each source's lock in turn while reading, and replaces Items and the monitored parameter
 * list only when membership differs. The monitored list is exposed through
 * IDeviceParameterMonitorItem.
 */
using Valrolor.Common;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Outputs
{
    public class FieldBusOutputs : NotifyPropertyChangedItem, IDeviceParameterMonitorItem
    {
        public LocalizedString LocalizedDescription { get; private set; }
        public IDataCollection<FieldBusOutput> Items => _items == null ? _items = CollectionFactory.Create<FieldBusOutput>() : _items;

        bool IDeviceParameterMonitorItem.IgnorePausedFlag => false;
        IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList => _deviceParameterMonitorList;
        private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();

        private readonly CanOpenPdoOutputs _canOpenPDOOutputs;
        private readonly AdditionalOutputs _additionalOutputs;
        private IDataCollection<FieldBusOutput> _items;

        public FieldBusOutputs(IDeviceModel deviceModel, CanOpenPdoOutputs canOpenPdoOutputs, AdditionalOutputs additionalOutputs)
        {
            _canOpenPDOOutputs = canOpenPdoOutputs;
            _additionalOutputs = additionalOutputs;
            string resourceString = string.Empty;
            switch (deviceModel.DeviceShell.FieldBusType)
            {
                case FieldBusType.CanOpen:
                    resourceString = "CanOpen";
                    break;
                case FieldBusType.EtherCat:
                    resourceString = "EtherCat";
                    break;
                case FieldBusType.Profibus:
                    resourceString = "Profibus";
                    break;
                case FieldBusType.Varan:
                    resourceString = "Varan";
                    break;
                case FieldBusType.Sercos:
                    resourceString = "Sercos";
                    break;
                case FieldBusType.Powerlink:
                    resourceString = "Powerlink";
                    break;
                case FieldBusType.Profinet:
                    resourceString = "Profinet";
                    break;
                default:
                    break;
            }
            // Passes a delegate rather than a string, so the resource lookup by the name chosen
            // above is left to LocalizedString.
            LocalizedDescription = new LocalizedString(() => Properties.Resources.ResourceManager.GetString(resourceString));

            // The as casts give null for collections that don't implement
            // INotifyCollectionChanged. Those are skipped, and then only the constructor's own
            // updateList call picks up their contents.
            var collectionList = new List<INotifyCollectionChanged>();
            collectionList.Add(canOpenPdoOutputs.Items as INotifyCollectionChanged);
            collectionList.Add(additionalOutputs.Items as INotifyCollectionChanged);
            foreach (var collection in collectionList)
            {
                if (collection != null)
                {
                    collection.CollectionChanged += delegate (object s, NotifyCollectionChangedEventArgs a)
                    {
                        // The handler starts a thread instead of calling updateList directly, so a
                        // source that raises the event while holding its own lock does not wait
                        // here for this collection's lock.
                        new Thread(new ThreadStart(() => { updateList(); })).Start();
                    };
                }
            }
            updateList();
        }

        private void updateList()
        {
            // The lock order is this Items first, then each source's Items; the two source locks
            // are taken one at a time, never together.
            lock (Items.SyncRoot)
            {
                var newList = new SortedList<string, FieldBusOutput>();
                if (_canOpenPDOOutputs != null)
                {
                    lock (_canOpenPDOOutputs.Items.SyncRoot)
                    {
                        foreach (var item in _canOpenPDOOutputs.Items)
                        {
                            // Uses the same four-plus-two hex address key as CanOpenPdoOutputs.
                            // Add throws on a duplicate key, and CanOpenPdoOutputs builds its
                            // Items from a list already unique by this key.
                            newList.Add(string.Format(CultureInfo.InvariantCulture, "{0:X4}", item.ValueDeviceParameter.CanOpenAddress.Index) +
                                string.Format(CultureInfo.InvariantCulture, "{0:X2}", item.ValueDeviceParameter.CanOpenAddress.SubIndex), item);
                        }
                    }
                }
                if (_additionalOutputs != null)
                {
                    lock (_additionalOutputs.Items.SyncRoot)
                    {
                        foreach (var item in _additionalOutputs.Items)
                        {
                            string key = string.Format(CultureInfo.InvariantCulture, "{0:X4}", item.ValueDeviceParameter.CanOpenAddress.Index) +
                                string.Format(CultureInfo.InvariantCulture, "{0:X2}", item.ValueDeviceParameter.CanOpenAddress.SubIndex);
                            // Additional outputs are added only at addresses not taken by a PDO
                            // output, so if both hold index 0x6000 sub-index 0x01 (key "600001"),
                            // the PDO entry wins.
                            if (!newList.ContainsKey(key))
                            {
                                newList.Add(key, item);
                            }
                        }
                    }
                }

                bool somethingAdded = false;
                foreach (var newPair in newList)
                {
                    // Items.Contains and the == test below compare the output objects themselves,
                    // so a source that rebuilt its items with new objects counts as changed.
                    if (!Items.Contains(newPair.Value))
                    {
                        somethingAdded = true;
                        break;
                    }
                }

                // Looks for any current item missing from the merged list; a single one is enough
                // to trigger the rebuild.
                bool somethingRemoved = false;
                foreach (var item in Items)
                {
                    bool containsNewItems = false;
                    foreach (var parameter in newList)
                    {
                        if (item == parameter.Value)
                        {
                            containsNewItems = true;
                            break;

                        }
                    }
                    if (!containsNewItems)
                    {
                        somethingRemoved = true;
                        break;
                    }
                }

                if (somethingAdded || somethingRemoved)
                {
                    // The monitored parameter list is rebuilt together with Items in the same
                    // merged address order, so the two stay in step.
                    Items.Reset(newList.Values);
                    _deviceParameterMonitorList.Clear();
                    newList.ToList().ForEach(x => _deviceParameterMonitorList.Add(x.Value.ValueDeviceParameter));
                }
            }
        }
    }
}
