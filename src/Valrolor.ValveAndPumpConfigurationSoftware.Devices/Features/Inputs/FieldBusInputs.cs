/*
 * Gathers the inputs of several input sources into one sorted list of field bus inputs, and keeps
 * the list of device parameters a monitor service should read. The constructor stores the sources,
 * picks a localized header from the device's field bus type, subscribes to each source's
 * collection changes, and builds the list once. Every later change in a source rebuilds the list
 * on a new thread. Rebuilding and reading the monitor list both lock the SyncRoot of Items, so a
 * reader gets either the old list or the new one.
 */
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Globalization;
using System;
using System.Collections.Specialized;

using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs
{
    /// <summary>
    /// FieldBus inputs of the device.
    /// </summary>
    public class FieldBusInputs : NotifyPropertyChangedItem,
        IDeviceParameterMonitorItem
    {
        #region Member Fields

        /// <summary>
        /// Input sources that are read by updateList. External and internal inputs are never added
        /// to Items; they only filter the referenced inputs.
        /// </summary>
        private readonly ExternalInputs _externalInputs;

        private readonly InternalInputs _internalInputs;

        private readonly CanOpenPdoInputs _canOpenPDOInputs;

        private readonly CanOpenPdoInputs _localCanOpenPDOInputs;

        private readonly ReferencedInputs _referencedInputs;

        private readonly AdditionalInputs _additionalInputs;

        /// <summary>
        /// Used to look up the control interface parameter in the device's parameter list on every
        /// rebuild.
        /// </summary>
        private readonly IDeviceModel _deviceModel;

        /// <summary>
        /// Created on first access through Items; its SyncRoot is the lock that guards this class's
        /// shared state.
        /// </summary>
        private IDataCollection<FieldBusInput> _items;

        /// <summary>
        /// Guarded by Items.SyncRoot; rebuilt in full by updateList and handed out only as a copy.
        /// </summary>
        private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();

        #endregion

        #region Construction
        /// <summary>
        /// Constructs an instance of <see cref="FieldBusInputs"/> with its
        /// device component.
        /// </summary>
        /// <param name="deviceModel"><see cref="IDeviceModel"/>.</param>
        /// <param name="externalInputs">Available <see cref="ExternalInputs"/>.</param>
        /// <param name="internalInputs">Available <see cref="InternalInputs"/>.</param>
        /// <param name="canOpenPdoInputs">Available <see cref="CanOpenPdoInputs"/>.</param>
        /// <param name="localCanOpenPdoInputs">Available local <see cref="CanOpenPdoInputs"/>.</param>
        /// <param name="referencedInputs">Available <see cref="_referencedInputs"/>.</param>
        /// <param name="additionalInputs">Available <see cref="AdditionalInputs"/>.</param>
        public FieldBusInputs(IDeviceModel deviceModel, 
            ExternalInputs externalInputs, 
            InternalInputs internalInputs,
            CanOpenPdoInputs canOpenPdoInputs,
            CanOpenPdoInputs localCanOpenPdoInputs, 
            ReferencedInputs referencedInputs, 
            AdditionalInputs additionalInputs)
        {
            _deviceModel = deviceModel;
            _externalInputs = externalInputs;
            _internalInputs = internalInputs;
            _canOpenPDOInputs = canOpenPdoInputs;
            _localCanOpenPDOInputs = localCanOpenPdoInputs;
            _referencedInputs = referencedInputs;
            _additionalInputs = additionalInputs;

            // Setup LocalizedDescription
            string resourceString = string.Empty;
            // Only the resource key name is stored here, so the header text is looked up again
            // each time LocalizedDescription is read.
            switch (deviceModel.DeviceShell.FieldBusType)
            {
                case FieldBusType.CanOpen:
                    resourceString = nameof(Resources.CanOpen);
                    break;
                case FieldBusType.EtherCat:
                    resourceString = nameof(Resources.EtherCat);
                    break;
                case FieldBusType.Profibus:
                    resourceString = nameof(Resources.Profibus);
                    break;
                case FieldBusType.Varan:
                    resourceString = nameof(Resources.Varan);
                    break;
                case FieldBusType.Sercos:
                    resourceString = nameof(Resources.Sercos);
                    break;
                case FieldBusType.Powerlink:
                    resourceString = nameof(Resources.Powerlink);
                    break;
                case FieldBusType.Profinet:
                    resourceString = nameof(Resources.Profinet);
                    break;
            }

            // Looking the key up inside the delegate gives the text for the culture in effect when
            // the string is read, not the one at construction.
            LocalizedDescription = new LocalizedString(() =>
            {
                return Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs.Properties.Resources.ResourceManager.GetString(resourceString);
            });

            // A collection that does not implement INotifyCollectionChanged gives null here and is
            // skipped by the loop below, so changes to it do not trigger a rebuild.
            List<INotifyCollectionChanged> collectionsToDetectChange = new List<INotifyCollectionChanged>();
            collectionsToDetectChange.Add(externalInputs.Items as INotifyCollectionChanged);
            collectionsToDetectChange.Add(internalInputs.Items as INotifyCollectionChanged);
            collectionsToDetectChange.Add(canOpenPdoInputs.Items as INotifyCollectionChanged);
            collectionsToDetectChange.Add(localCanOpenPdoInputs.Items as INotifyCollectionChanged);
            collectionsToDetectChange.Add(referencedInputs.Items as INotifyCollectionChanged);
            collectionsToDetectChange.Add(additionalInputs.Items as INotifyCollectionChanged);

            foreach(var col in collectionsToDetectChange)
            {
                if (col != null)
                {
                    col.CollectionChanged += (s, a) => {
                        // The handler starts a new thread and returns without waiting. Several
                        // rebuilds can therefore be pending at once; the lock in updateList makes
                        // them run one at a time, and each one rebuilds from the sources' state
                        // when it runs.
                        new Thread(() => updateList()).Start();
                    };
                }
            }

            // Runs synchronously, so Items and the monitor list are filled before the constructor
            // returns.
            updateList();
        }

        /// <summary>
        /// Rebuilds the sorted input list and the monitor list from the current content of the
        /// sources. The lock on Items.SyncRoot is taken first, then each source's SyncRoot; for
        /// referenced inputs the external and internal locks are nested inside the referenced one.
        /// Any other code that takes these locks together has to take them in the same order.
        /// </summary>
        private void updateList()
        {
            // The monitor list is cleared and refilled inside this lock, and the monitor service
            // receives a copy taken under this lock.
            lock(Items.SyncRoot)
            {
                // The monitor list is cleared on every call and refilled with the control
                // interface parameter and the per-input parameters.
                _deviceParameterMonitorList.Clear();

                // The control interface parameter, if present as an IntegerDeviceParameter, is
                // always the first entry of the monitor list.
                IntegerDeviceParameter controlInterface = _deviceModel.DeviceShell.DeviceParameterList.Find("actcomitf") as IntegerDeviceParameter;
                if (controlInterface is not null)
                {
                    _deviceParameterMonitorList.Add(controlInterface);
                }


                // Inputs are keyed by CANopen address, so an address already taken by an earlier
                // source is not added again. The sources are read in this order: PDO inputs, local
                // PDO inputs, referenced inputs, additional inputs. The first source that uses an
                // address keeps it.
                SortedList<string, FieldBusInput> sortedInputs = new SortedList<string, FieldBusInput>();

                if (_canOpenPDOInputs is not null)
                {
                    lock (_canOpenPDOInputs.Items.SyncRoot)
                    {
                        foreach (var fbInput in _canOpenPDOInputs.Items)
                        {
                            // Key is the index as four uppercase hex digits followed by the
                            // subindex as two. Example: index 8192 and subindex 3 give "2000" +
                            // "03" = "200003". The fixed width makes keys of different addresses
                            // the same length.
                            var key = string.Format(CultureInfo.InvariantCulture, "{0:X4}", fbInput.ValueDeviceParameter.CanOpenAddress.Index) 
                                + string.Format(CultureInfo.InvariantCulture, "{0:X2}", fbInput.ValueDeviceParameter.CanOpenAddress.SubIndex);

                            if (!sortedInputs.ContainsKey(key))
                            {
                                sortedInputs.Add(key, fbInput);
                            }
                        }
                    }
                }

                if (_localCanOpenPDOInputs is not null)
                {
                    lock (_localCanOpenPDOInputs.Items.SyncRoot)
                    {
                        foreach (var fbInput in _localCanOpenPDOInputs.Items)
                        {
                            var key = string.Format(CultureInfo.InvariantCulture, "{0:X4}", fbInput.ValueDeviceParameter.CanOpenAddress.Index)
                                + string.Format(CultureInfo.InvariantCulture, "{0:X2}", fbInput.ValueDeviceParameter.CanOpenAddress.SubIndex);

                            // A local PDO input whose address is already used by a PDO input is
                            // dropped here.
                            if (!sortedInputs.ContainsKey(key))
                            {
                                sortedInputs.Add(key, fbInput);
                            }
                        }
                    }
                }

                if (_referencedInputs is not null)
                {
                    lock (_referencedInputs.Items.SyncRoot)
                    {
                        foreach (var fbInput in _referencedInputs.Items)
                        {
                            // A referenced input is left out when its ValueDeviceParameter is the
                            // same object as that of any external or internal input. The
                            // comparison is by reference, so equal values in two separate
                            // parameter objects do not count as a match.
                            bool found = false;
                            if (_externalInputs is not null)
                            {
                                lock (_externalInputs.Items.SyncRoot)
                                {
                                    foreach (var input in _externalInputs.Items)
                                    {
                                        if (input.ValueDeviceParameter == fbInput.ValueDeviceParameter)
                                        {
                                            found = true;
                                            break;
                                        }
                                    }
                                }
                            }


                            if (!found && _internalInputs is not null)
                            {
                                lock (_internalInputs.Items.SyncRoot)
                                {
                                    foreach (var input in _internalInputs.Items)
                                    {
                                        if (input.ValueDeviceParameter == fbInput.ValueDeviceParameter)
                                        {
                                            found = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            // Only referenced inputs not found in the external or internal inputs
                            // reach the address check.
                            if (!found)
                            {
                                var key = string.Format(CultureInfo.InvariantCulture, "{0:X4}", fbInput.ValueDeviceParameter.CanOpenAddress.Index)
                                    + string.Format(CultureInfo.InvariantCulture, "{0:X2}", fbInput.ValueDeviceParameter.CanOpenAddress.SubIndex);

                                if (!sortedInputs.ContainsKey(key))
                                {
                                    sortedInputs.Add(key, fbInput);
                                }
                            }                            
                        }
                    }
                }

                if (_additionalInputs is not null)
                {
                    lock (_additionalInputs.Items.SyncRoot)
                    {
                        foreach (var fbInput in _additionalInputs.Items)
                        {
                            var key = string.Format(CultureInfo.InvariantCulture, "{0:X4}", fbInput.ValueDeviceParameter.CanOpenAddress.Index)
                                + string.Format(CultureInfo.InvariantCulture, "{0:X2}", fbInput.ValueDeviceParameter.CanOpenAddress.SubIndex);

                            if (!sortedInputs.ContainsKey(key))
                            {
                                sortedInputs.Add(key, fbInput);
                            }
                        }
                    }
                }


                // Checks whether an input in the new set is missing from Items.
                bool missingItem = false;
                foreach (var item in sortedInputs)
                {
                    if (!Items.Contains(item.Value))
                    {
                        missingItem = true;
                        break;
                    }
                }

                // Checks whether Items still holds an input that is no longer in the new set. Both
                // checks compare by reference.
                bool oldItem = false;
                foreach (var item in Items)
                {
                    bool found = false;
                    foreach (var x in sortedInputs)
                    {
                        if (item == x.Value)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        oldItem = true;
                        break;
                    }
                }

                // Items is reset only when its membership changes. Example: if a rebuild finds the
                // same three inputs, Items is left as is and its subscribers see no change. The
                // new content is in key order.
                if (missingItem || oldItem)
                {
                    Items.Reset(sortedInputs.Values);
                }

                // Each input's value parameter follows the control interface parameter, in the
                // same key order as Items.
                sortedInputs.ToList().ForEach(x => {
                    _deviceParameterMonitorList.Add(x.Value.ValueDeviceParameter);
                });
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the localized description which can be displayed as header of the list in the UI.
        /// </summary>
        public LocalizedString LocalizedDescription { get; private set; }

        /// <summary>
        /// Gets whether the ignore paused flag is used or not in <see cref="IDeviceParameterMonitorService"/>.
        /// This means that the parameter values are always updated even if the device model is busy.
        /// </summary>
        bool IDeviceParameterMonitorItem.IgnorePausedFlag
        {
            // Returns false, so by the meaning given above, this item does not ask for updates
            // while the device model is busy.
            get { return false; }
        }

        /// <summary>
        /// Gets the list of device parameter.
        /// That list of device parameters is defining which parameters are monitored
        /// and read from device to update the device model.
        /// </summary>
        IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList
        {
            get
            {
                // Taking the same lock as updateList means a caller never sees a list that is only
                // partly refilled. The copy can be used outside the lock, and a later rebuild does
                // not change it.
                lock (Items.SyncRoot)
                {
                    return new List<DeviceParameter>(_deviceParameterMonitorList);
                }
            }
        }

        /// <summary>
        /// Gets the field bus input list.
        /// </summary>
        public IDataCollection<FieldBusInput> Items
        {
            // CollectionFactory creates the collection on first access, at the latest through the
            // updateList call in the constructor.
            get { return _items ?? (_items = CollectionFactory.Create<FieldBusInput>()); }
        }
        #endregion
    }
}
