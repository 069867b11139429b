using Valrolor.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;


namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CustomDeviceParameterList
{
    /// <summary>
    /// Watch list of device parameters that the device parameter monitor polls; each parameter
    /// appears at most once in both the item list and the monitor list.
    /// </summary>
    public class CustomDeviceParameterList : NotifyChangeCollection<CustomDeviceParameterListItem>, IDeviceParameterMonitorItem, IDisposable
    {
        private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();

        public CustomDeviceParameterList(Action changeAction)
            : base(null)
        {
            // The handler is removed only in Dispose, so the monitor singleton keeps this list
            // alive until then.
            DeviceParameterMonitor.Current.PropertyChanged += onDeviceParameterMonitorPropertyChanged;

            ChangeAction = changeAction;
        }

        private void onDeviceParameterMonitorPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // The global single-update flag is read in updateMonitorList, so every item is
            // re-evaluated when it or the paused state changes.
            if (args.PropertyName == "IsPaused" || args.PropertyName == "IsSingleUpdateRequested")
            {
                // ToList takes a snapshot so the items can be walked while handlers raised from
                // them run.
                Items.ToList().ForEach(x => updateMonitorList(x));
            }
        }

        public bool KeepAllUpToDate
        {
            get
            {
                // All returns true on an empty list, so the "all" checkbox reads as checked with
                // no items.
                return Items.All(x => x.KeepUpToDate);
            }
            set
            {
                // Each item setter also raises KeepAllUpToDate on this list; the extra
                // notification here covers items whose value did not change.
                Items.ToList().ForEach(x => x.KeepUpToDate = value);

                OnPropertyChanged<CustomDeviceParameterList>(x => x.KeepAllUpToDate);
            }
        }
        public bool AllIsSingleUpdateRequested
        {
            get
            {
                return Items.All(x => x.IsSingleUpdateRequested);
            }
            set
            {
                Items.ToList().ForEach(x => x.IsSingleUpdateRequested = value);

                OnPropertyChanged<CustomDeviceParameterList>(x => x.AllIsSingleUpdateRequested);
            }
        }

        public void Add(DeviceParameter deviceParameter)
        {
            // If the device parameter exists and is not already in the list then add it.
            if (deviceParameter != null)
            {
                // Parameters are matched by reference, so a duplicate is ignored without notice.
                foreach (var item in Items)
                {
                    // If there is already an item in the list with the same parameter then return out.
                    if (item.DeviceParameter == deviceParameter)
                    {
                        return;
                    }
                }

                var listItem = new CustomDeviceParameterListItem(this, deviceParameter);
                // The handler is attached before KeepUpToDate is set so the monitor list is
                // updated by that change as well.
                listItem.PropertyChanged += customDeviceParameterListItem_PropertyChanged;
                listItem.KeepUpToDate = true;

                // Called explicitly as well, in case the handler did not run or the item state
                // needs to be re-evaluated.
                updateMonitorList(listItem);

                Add(listItem);
            }
        }

        public void Remove(DeviceParameter deviceParameter)
        {
            if (deviceParameter != null)
            {
                foreach (var item in Items)
                {
                    if (item.DeviceParameter == deviceParameter)
                    {
                        item.PropertyChanged -= customDeviceParameterListItem_PropertyChanged;

                        // Setting this while the handler is detached leaves the monitor list
                        // unchanged, so the parameter is removed from it directly below.
                        item.KeepUpToDate = false;
                        if (_deviceParameterMonitorList.Contains(item.DeviceParameter))
                        {
                            _deviceParameterMonitorList.Remove(item.DeviceParameter);
                        }

                        // Returning straight after Remove avoids continuing to enumerate a
                        // collection that was just modified.
                        Remove(item);

                        return;
                    }
                }
            }
        }

        public void ClearList()
        {
            // A snapshot is needed because Remove modifies Items; Clear then runs on a list that
            // is already empty.
            Items.ToList().ForEach(x => Remove(x.DeviceParameter));

            Clear();
        }

        internal void RaiseKeepAllUpToDatePropertyChangedEvent()
        {
            OnPropertyChanged<CustomDeviceParameterList>(x => x.KeepAllUpToDate);
        }

        internal void RaiseAllIsSingleUpdateRequestedPropertyChangedEvent()
        {
            OnPropertyChanged<CustomDeviceParameterList>(x => x.AllIsSingleUpdateRequested);
        }

        private void customDeviceParameterListItem_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "KeepUpToDate" || args.PropertyName == "IsSingleUpdateRequested")
            {
                updateMonitorList(sender as CustomDeviceParameterListItem);
            }
        }

        /// <summary>
        /// A parameter stays monitored while any of its flags or the global single-update flag is
        /// set; the Contains checks keep the list free of duplicates.
        /// </summary>
        private void updateMonitorList(CustomDeviceParameterListItem item)
        {
            // The device parameter should be in the monitor list if it is marked as keep up to date.
            // Or if it is marked for a single update or the global single update flag is true.
            if ((item.KeepUpToDate || item.IsSingleUpdateRequested) ||
                 DeviceParameterMonitor.Current.IsSingleUpdateRequested)
            {
                // Not in list, then add to list.
                if (!_deviceParameterMonitorList.Contains(item.DeviceParameter))
                {
                    _deviceParameterMonitorList.Add(item.DeviceParameter);
                }
            }
            else
            {
                // Is in list, then remove from list.
                if (_deviceParameterMonitorList.Contains(item.DeviceParameter))
                {
                    _deviceParameterMonitorList.Remove(item.DeviceParameter);
                }
            }
        }

        #region IDeviceParameterMonitorItem Members

        /// <summary>
        /// Returning true keeps this list polled even while the monitor is paused.
        /// </summary>
        bool IDeviceParameterMonitorItem.IgnorePausedFlag
        {
            get
            {
                // Indicates that the device parameters in this list should be updated all of the time regardless of the paused state of the device parameter monitor.
                return true;
            }
        }

        IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList
        {
            get
            {
                // Get a list of all of the items requested for a single update.
                var updatedList = Items.Where(x => x.IsSingleUpdateRequested && _deviceParameterMonitorList.Contains(x.DeviceParameter)).ToList();

                // If no single update is requested then just return the entire device parameter monitor list.
                if (updatedList.Count == 0)
                {
                    // The live list is returned rather than a copy, since no flags are changed
                    // here.
                    return _deviceParameterMonitorList;
                }

                // Copy the entire device parameter monitor list and uncheck all of the single update items.
                var monitorList = new List<DeviceParameter>(_deviceParameterMonitorList);
                // Each single update is consumed by this read, so a requested parameter is polled
                // once and not again until requested.
                Items.Where(x => updatedList.Contains(x)).ToList().ForEach(x => x.IsSingleUpdateRequested = false);

                return monitorList;
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Becomes true after the first Dispose call, which makes later calls do nothing.
        /// </summary>
        public bool IsDisposed { get; private set; }

        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    // Dispose (and un-manage) property items as needed.
                    DeviceParameterMonitor.Current.PropertyChanged -= onDeviceParameterMonitorPropertyChanged;
                }

                IsDisposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }

        #endregion
    }
}
