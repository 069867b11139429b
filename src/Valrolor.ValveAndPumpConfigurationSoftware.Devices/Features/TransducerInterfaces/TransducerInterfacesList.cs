/*
 * Keeps a collection of transducer interfaces sized to the device's maximum-interface-count
 * parameter. Whenever that parameter's Value changes, updateItems appends interfaces up to the
 * count and trims the tail beyond it. Trimmed interfaces are parked in a cache and reused before
 * new ones are constructed. Each interface's monitored parameters are merged into, or removed
 * from, the list's own monitor list. If the count parameter cannot be found, the list stays empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerInterfaces
{
    public class TransducerInterfacesList : NotifyChangeCollection<TransducerInterface>, IDeviceParameterMonitorItem
    {
        #region Fields

        private IntegerDataBlockDeviceParameter _transducerStructureParameter;
        private IntegerDeviceParameter _maxInterfaceNumberParameter;

        /// <summary>
        /// Interfaces removed by shrinking, kept so that growing again reuses the same objects with
        /// their subscriptions intact.
        /// </summary>
        private readonly List<TransducerInterface> _transducerInterfacesCache = new List<TransducerInterface>();

        private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();

        #endregion Fields

        #region Constructors

        public TransducerInterfacesList(IHydraulicDeviceModel deviceModel, Action changeAction) : base()
        {
            DeviceModel = deviceModel;

            // Without a count parameter no handler is attached and no interfaces are ever created.
            if (MaxInterfaceNumberParameter != null)
            {
                MaxInterfaceNumberParameter.PropertyChanged += (sender, args) =>
                    {
                        if (args.PropertyName == "Value") updateItems();
                    };

                updateItems();
            }

            ChangeAction = changeAction;
        }

        #endregion Constructors

        #region Properties

        public IntegerDataBlockDeviceParameter TransducerStructureParameter
        {
            get
            {
                if (_transducerStructureParameter == null)
                {
                    // Tries the "vlvtrdstc" name first, then "drvtrdstc";
                    // MaxInterfaceNumberParameter below follows the same fallback.
                    _transducerStructureParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("vlvtrdstc") as IntegerDataBlockDeviceParameter;
                }

                if (_transducerStructureParameter == null)
                {
                    _transducerStructureParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("drvtrdstc") as IntegerDataBlockDeviceParameter;
                }

                return _transducerStructureParameter;
            }
        }

        public IntegerDeviceParameter MaxInterfaceNumberParameter
        {
            get
            {
                if (_maxInterfaceNumberParameter == null)
                {
                    _maxInterfaceNumberParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("vlvtrdmax") as IntegerDeviceParameter;
                }

                if (_maxInterfaceNumberParameter == null)
                {
                    _maxInterfaceNumberParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("drvtrdmax") as IntegerDeviceParameter;
                }

                return _maxInterfaceNumberParameter;
            }
        }

        internal IHydraulicDeviceModel DeviceModel { get; private set; }

        #endregion Properties

        #region Methods

        private void updateItems()
        {
            // Locks the underlying item list so concurrent Value changes cannot interleave adding
            // and trimming.
            lock (Items)
            {
                //Add interfaces
                for (int i = 1; i <= MaxInterfaceNumberParameter.Value; i++)
                {
                    // Only positions past the current count get an item, e.g. with 2 items and a
                    // maximum of 4, items are added for i = 3 and 4.
                    if (i > Items.Count)
                    {
                        // Reused interfaces keep the Number they were built with. The tail is
                        // cached through Insert(0) and reuse takes index 0, so shrinking from 4 to
                        // 2 caches [3, 4], and growing again takes 3 and then 4, keeping numbers
                        // in position order.
                        if (_transducerInterfacesCache.Count > 0)
                        {
                            Add(_transducerInterfacesCache[0]);
                            _transducerInterfacesCache.RemoveAt(0);
                        }
                        else
                        {
                            Add(new TransducerInterface(i, DeviceModel));
                        }

                        // Copies the monitored parameters of the item just added, whether it was
                        // new or reused.
                        foreach (DeviceParameter item in ((IDeviceParameterMonitorItem)Items[Items.Count - 1]).DeviceParameterMonitorList)
                        {
                            _deviceParameterMonitorList.Add(item);
                        }
                    }
                }

                //Remove interfaces
                while (Items.Count > MaxInterfaceNumberParameter.Value)
                {
                    // The item's monitored parameters are dropped before it is cached and removed
                    // from the tail.
                    foreach (DeviceParameter item in ((IDeviceParameterMonitorItem)Items[Items.Count - 1]).DeviceParameterMonitorList)
                    {
                        _deviceParameterMonitorList.Remove(item);
                    }
                    _transducerInterfacesCache.Insert(0, Items[Items.Count - 1]);
                    RemoveAt(Items.Count - 1);
                }
            }
        }

        #endregion Methods

        #region IDeviceParameterMonitorItem members

        bool IDeviceParameterMonitorItem.IgnorePausedFlag { get { return false; } }

        IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList { get { return _deviceParameterMonitorList; } }

        #endregion IDeviceParameterMonitorItem members
    }
}
