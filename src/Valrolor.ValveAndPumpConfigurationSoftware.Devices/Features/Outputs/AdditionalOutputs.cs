/*
 * Keeps a list of extra fieldbus outputs, each a CANopen SDO output for a device parameter that
 * neither the external outputs nor the CANopen PDO outputs already show. Add and Remove change the
 * list while holding its SyncRoot lock. Add checks both source collections first and inserts the
 * new entry in CANopen address order. Whenever a source collection changes, a new thread runs
 * updateList, which drops entries that a source now covers. Locks are always taken in the same
 * order: own list, then external, then PDO.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Threading;
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Outputs
{
    public class AdditionalOutputs : NotifyPropertyChangedItem
    {
        private readonly ExternalOutputs _externalOutput;
        private readonly CanOpenPdoOutputs _canOpenPDOOutputs;
        private IDataCollection<FieldBusOutput> _items;

        public AdditionalOutputs(ExternalOutputs externalOutputs, CanOpenPdoOutputs canOpenPdoOutputs)
        {
            _externalOutput = externalOutputs;
            // Both sources are optional; a null source is skipped here and in every later check.
            _externalOutput?.Register(this);
            _canOpenPDOOutputs = canOpenPdoOutputs;
            _canOpenPDOOutputs?.Register(this);

            var sourceCollections = new List<INotifyCollectionChanged>();
            // If a source's Items does not implement INotifyCollectionChanged, the cast gives null
            // and the entry is skipped below, so that source triggers no refresh.
            sourceCollections.Add(externalOutputs?.Items as INotifyCollectionChanged);
            sourceCollections.Add(canOpenPdoOutputs?.Items as INotifyCollectionChanged);
            foreach (var item in sourceCollections)
            {
                if (item != null)
                {
                    // Each change starts its own thread, so the code raising the event does not
                    // wait for the Items lock. Several refreshes can then run at once, and the
                    // lock makes them run one after another.
                    item.CollectionChanged += (s, a) => new Thread(() => updateList()).Start(); 
                }
            }

            // An initial pass, so entries already covered by a source are dropped before any
            // change event arrives.
            updateList();
        }

        /// <summary>
        /// The collection is created on first access.
        /// </summary>
        public IDataCollection<FieldBusOutput> Items => _items ?? (_items = CollectionFactory.Create<FieldBusOutput>());

        public void Add(DeviceParameter deviceParameter)
        {
            lock (Items.SyncRoot)
            {
                AddInsideLock(deviceParameter);
            }
        }

        /// <summary>
        /// The caller must hold Items.SyncRoot. Nothing is added for null, for a parameter that is
        /// already the value parameter of an entry, or for one shown by any external or PDO output.
        /// </summary>
        private void AddInsideLock(DeviceParameter deviceParameter)
        {
            if (deviceParameter == null)
            {
                return;
            }

            foreach (var item in Items)
            {
                if (item.ValueDeviceParameter == deviceParameter)
                {
                    return;
                }
            }

            if (_externalOutput != null)
            {
                lock (_externalOutput.Items.SyncRoot)
                {
                    foreach (var item in _externalOutput.Items)
                    {
                        if (item.DisplayDeviceParameter == deviceParameter)
                        {
                            return;
                        }
                    }
                }
            }

            // The address-ordered insert sits inside this block, so when there are no PDO outputs,
            // Add inserts nothing.
            if (_canOpenPDOOutputs != null)
            {
                lock (_canOpenPDOOutputs.Items.SyncRoot)
                {
                    foreach (var item in _canOpenPDOOutputs.Items)
                    {
                        if (item.DisplayDeviceParameter == deviceParameter)
                        {
                            return;
                        }
                    }
                }

                // The insert position comes from a key of 4 hex digits for the index and 2 for the
                // subindex, e.g. index 0x2001 subindex 3 gives "200103", so Items stay ordered by
                // CANopen address. A missing address counts as 0. An 8 digit running number is
                // appended so entries at the same address keep their order and the new one goes last.
                var sortedList = new SortedList<string, FieldBusOutput>();
                Items.ToList().ForEach(x => { sortedList.Add(string.Format(CultureInfo.InvariantCulture, "{0:X4}{1:X2}{2:D8}", x.DisplayDeviceParameter.CanOpenAddress?.Index ?? 0, x.DisplayDeviceParameter.CanOpenAddress?.SubIndex ?? 0, sortedList.Count), x); });
                var addedOutput = new FieldBusOutput(FieldBusOutputType.CanOpenSdo, deviceParameter);
                var key = string.Format(CultureInfo.InvariantCulture, "{0:X4}{1:X2}{2:D8}", addedOutput.DisplayDeviceParameter.CanOpenAddress?.Index ?? 0, addedOutput.DisplayDeviceParameter.CanOpenAddress?.SubIndex ?? 0, sortedList.Count);
                sortedList.Add(key, addedOutput);
                // Keys for existing entries are built in their current order, so the new key's
                // sorted index is its position only if Items is already in address order. Example:
                // with entries at 0x2001/1 and 0x2003/0, a new 0x2002/5 key sorts between them and
                // is inserted at index 1.
                Items.Insert(sortedList.IndexOfKey(key), addedOutput);
            }
        }

        public void Remove(DeviceParameter deviceParameter)
        {
            lock (Items.SyncRoot)
            {
                RemoveInsideLock(deviceParameter);
            }
        }

        /// <summary>
        /// The caller must hold Items.SyncRoot. Only the first entry whose ValueDeviceParameter
        /// matches is removed. Returning at once also stops the foreach before it continues over
        /// the changed collection.
        /// </summary>
        private void RemoveInsideLock(DeviceParameter deviceParameter)
        {
            if (deviceParameter == null)
            {
                return;
            }

            foreach (var item in Items)
            {
                if (item.ValueDeviceParameter == deviceParameter)
                {
                    Items.Remove(item);
                    return;
                }
            }
        }

        /// <summary>
        /// Copies the source outputs while holding each source's own lock, so the later comparison
        /// works on a snapshot.
        /// </summary>
        private void updateList()
        {
            lock (Items.SyncRoot)
            {
                var sourceOutputs = new List<Output>();
                if (_externalOutput != null)
                {
                    lock (_externalOutput.Items.SyncRoot)
                    {
                        sourceOutputs.AddRange(_externalOutput.Items);
                    }
                }

                if (_canOpenPDOOutputs != null)
                {
                    lock (_canOpenPDOOutputs.Items.SyncRoot)
                    {
                        sourceOutputs.AddRange(_canOpenPDOOutputs.Items);
                    }
                }

                // ToList collects the matches before any removal, so Items is not changed while
                // the query is still enumerating it. Each match is passed to RemoveInsideLock,
                // which compares it against ValueDeviceParameter rather than
                // DisplayDeviceParameter.
                Items.Select(x => x.DisplayDeviceParameter).Where(x => sourceOutputs.Select(y => y.DisplayDeviceParameter).Contains(x)).ToList().ForEach(x => RemoveInsideLock(x));
            }
        }
    }
}
