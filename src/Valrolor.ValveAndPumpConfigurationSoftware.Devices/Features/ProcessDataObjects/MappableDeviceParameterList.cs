/*
 * Keeps the set of device parameters that may be mapped into one kind of process data object,
 * receive or transmit, for a device. That choice is persisted in ApplicationDataStorage as records
 * of process data object type, device type name, and CANopen index and sub-index. On construction,
 * the list loads the records that match its type and device kind and drops those whose address no
 * longer resolves. When none remain, it seeds defaults by parameter short name, then fills Items
 * from the records that resolve. AddDeviceParameter and RemoveDeviceParameter update Items and the
 * stored records together. The device type names are fixed strings and form part of each stored
 * key.
 */
using Valrolor.Common;
using System;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects
{
    /// <summary>
    /// Class describing a list of mappable <see cref="DeviceParameter" />s for <see cref="ProcessDataObject" />s.
    /// </summary>
    public class MappableDeviceParameterList
    {
        #region Constructors

        /// <summary>
        /// Constructor for a list of mappable <see cref="DeviceParameter" />s for <see cref="ProcessDataObject" />s.
        /// </summary>
        /// <param name="processDataObjects"><see cref="ProcessDataObject" />s</param>
        public MappableDeviceParameterList(IProcessDataObjects processDataObjects)
        {
            // This must be assigned before initializeList runs, because initialization reads its
            // Type and DeviceModel.
            ProcessDataObjects = processDataObjects;

            // Items is populated here, so a new instance reflects storage immediately.
            initializeList();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Items list
        /// </summary>
        private IDataCollection<DeviceParameter> _items;
        public IDataCollection<DeviceParameter> Items
        {
            get
            {
                // The collection is created on first access, and initializeList fills it during
                // construction.
                return _items ?? (_items = CollectionFactory.Create<DeviceParameter>());
            }
        }
        /// <summary>
        /// <see cref="ProcessDataObject" />s
        /// </summary>
        private IProcessDataObjects ProcessDataObjects { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Adding a new <see cref="DeviceParameter" /> to the <see cref="Items" />, and the storage.
        /// </summary>
        /// <param name="deviceParameter">The <see cref="DeviceParameter" /> to add to the <see cref="Items" />.</param>
        public void AddDeviceParameter(DeviceParameter deviceParameter)
        {
            // A null parameter, or one without a CANopen address, is ignored, because the address
            // is needed to form the stored key.
            if ((deviceParameter != null) && (deviceParameter.CanOpenAddress != null))
            {
                MappableDeviceParameterItem item = new MappableDeviceParameterItem();
                item.ProcessDataObjectType = ProcessDataObjects.Type;
                // The device type comes from the parameter's own device model, not from
                // ProcessDataObjects.DeviceModel. A parameter of another device kind is therefore
                // stored under that kind and is not loaded back into this list.
                item.DeviceTypeName = getDeviceTypeName(deviceParameter.DeviceShell.DeviceModel);
                item.DeviceParameterIndex = deviceParameter.CanOpenAddress.Index;
                item.DeviceParameterSubIndex = deviceParameter.CanOpenAddress.SubIndex;
                // Save is called before the Items check, so it runs even when the parameter is
                // already listed.
                ApplicationDataStorage.Current.Save(item);

                // This check keeps each parameter in Items at most once.
                if (!Items.Contains(deviceParameter))
                {
                    Items.Add(deviceParameter);
                }
            }
        }
        /// <summary>
        /// Removes a <see cref="DeviceParameter" /> from the <see cref="Items" />, and the storage.
        /// </summary>
        /// <param name="deviceParameter">The <see cref="DeviceParameter" /> to remove from the <see cref="Items" />.</param>
        public void RemoveDeviceParameter(DeviceParameter deviceParameter)
        {
            // The same null and address checks apply as in AddDeviceParameter; failing input is
            // ignored.
            if ((deviceParameter != null) && (deviceParameter.CanOpenAddress != null))
            {
                // The record is rebuilt with the same fields AddDeviceParameter saves, to locate
                // the stored entry.
                MappableDeviceParameterItem item = new MappableDeviceParameterItem();
                item.ProcessDataObjectType = ProcessDataObjects.Type;
                item.DeviceTypeName = getDeviceTypeName(deviceParameter.DeviceShell.DeviceModel);
                item.DeviceParameterIndex = deviceParameter.CanOpenAddress.Index;
                item.DeviceParameterSubIndex = deviceParameter.CanOpenAddress.SubIndex;
                // The new item serves only to obtain a GenericObjectId for the lookup. It is then
                // replaced by the stored record, or by null if none is found.
                item = ApplicationDataStorage.Current.Find<MappableDeviceParameterItem>(item.GenericObjectId);

                // When no record is stored, nothing is deleted, but the parameter is still removed
                // from Items below.
                if (item != null)
                {
                    ApplicationDataStorage.Current.Delete(item);
                }

                if (Items.Contains(deviceParameter))
                {
                    Items.Remove(deviceParameter);
                }
            }
        }

        /// <summary>
        /// Initializes the <see cref="Items" />.
        /// </summary>
        private void initializeList()
        {
            // The list is scoped to this device kind and to ProcessDataObjects.Type.
            // ProcessDataObjects.DeviceModel must be set.
            string deviceTypeName = getDeviceTypeName(ProcessDataObjects.DeviceModel);
            // This loads every stored record of every type and device kind; filtering happens
            // below.
            var items = ApplicationDataStorage.Current.Select<MappableDeviceParameterItem>();

            // The loop runs over a copy, so removing entries from items inside it does not disturb
            // the enumeration.
            foreach (var item in new System.Collections.Generic.List<MappableDeviceParameterItem>(items))
            {
                // A record is kept only if both its process data object type and its device type
                // name match this list.
                if ((item.ProcessDataObjectType == ProcessDataObjects.Type) &&
                    (item.DeviceTypeName == deviceTypeName))
                {
                    // A matching record is dropped when its index and sub-index no longer name a
                    // parameter of this device.
                    if (ProcessDataObjects.DeviceModel.DeviceShell.DeviceParameterList.Find((ushort)item.DeviceParameterIndex, (byte)item.DeviceParameterSubIndex) == null)
                    {
                        // Removal only affects the items selection, which drives the count check
                        // and the final loop.
                        items.Remove(item);
                    }
                }
                else
                {
                    // Records for other process data object types or device kinds are removed, so
                    // the count below counts matching, resolvable records only.
                    items.Remove(item);
                }
            }

            // Defaults are seeded only when no matching record survived; even one surviving record
            // suppresses seeding.
            if (items.Count == 0)
            {
                // Pumps and pressure control valves each get three defaults per direction, and
                // axis control valves get five. Unknown and unsupported devices get none, so Items
                // stays empty for them.
                if (deviceTypeName == "RadialPistonPump")
                {
                    if (ProcessDataObjects.Type == ProcessDataObjectType.ReceiveProcessDataObject)
                    {
                        addDeviceParameter(ProcessDataObjects.DeviceModel, ProcessDataObjects.Type, deviceTypeName, "splset");
                        addDeviceParameter(ProcessDataObjects.DeviceModel, ProcessDataObjects.Type, deviceTypeName, "prsset");
                        addDeviceParameter(ProcessDataObjects.DeviceModel, ProcessDataObjects.Type, deviceTypeName, "ctlwrd");
                    }
                    else if (ProcessDataObjects.Type == ProcessDataObjectType.TransmitProcessDataObject)
                    {
                        addDeviceParameter(ProcessDataObjects.DeviceModel, ProcessDataObjects.Type, deviceTypeName, "splval");
                        addDeviceParameter(ProcessDataObjects.DeviceModel, ProcessDataObjects.Type, deviceTypeName, "prsval");
                        addDeviceParameter(ProcessDataObjects.DeviceModel, ProcessDataObjects.Type, deviceTypeName, "stswrd");
                    }
                }
                else if (deviceTypeName == "PressureControlValve")
                {
                    if (ProcessDataObjects.Type == ProcessDataObjectType.ReceiveProcessDataObject)
                    {
                        addDeviceParameter(ProcessDataObjects.DeviceModel, ProcessDataObjects.Type, deviceTypeName, "splset");
                        addDeviceParameter(ProcessDataObjects.DeviceModel, ProcessDataObjects.Type, deviceTypeName, "prsset");
                        addDeviceParameter(ProcessDataObjects.DeviceModel, ProcessDataObjects.Type, deviceTypeName, "ctlwrd");
                    }
                    else if (ProcessDataObjects.Type == ProcessDataObjectType.TransmitProcessDataObject)
                    {
                        addDeviceParameter(ProcessDataObjects.DeviceModel, ProcessDataObjects.Type, deviceTypeName, "splval");
                        addDeviceParameter(ProcessDataObjects.DeviceModel, ProcessDataObjects.Type, deviceTypeName, "prsval");
                        addDeviceParameter(ProcessDataObjects.DeviceModel, ProcessDataObjects.Type, deviceTypeName, "stswrd");
                    }
                }
                else if (deviceTypeName == "AxisControlValve")
                {
                    // Axis control valves add position and velocity entries to the shared set.
                    if (ProcessDataObjects.Type == ProcessDataObjectType.ReceiveProcessDataObject)
                    {
                        addDeviceParameter(ProcessDataObjects.DeviceModel, ProcessDataObjects.Type, deviceTypeName, "splset");
                        addDeviceParameter(ProcessDataObjects.DeviceModel, ProcessDataObjects.Type, deviceTypeName, "prsset");
                        addDeviceParameter(ProcessDataObjects.DeviceModel, ProcessDataObjects.Type, deviceTypeName, "posset");
                        addDeviceParameter(ProcessDataObjects.DeviceModel, ProcessDataObjects.Type, deviceTypeName, "velset");
                        addDeviceParameter(ProcessDataObjects.DeviceModel, ProcessDataObjects.Type, deviceTypeName, "ctlwrd");
                    }
                    else if (ProcessDataObjects.Type == ProcessDataObjectType.TransmitProcessDataObject)
                    {
                        addDeviceParameter(ProcessDataObjects.DeviceModel, ProcessDataObjects.Type, deviceTypeName, "splval");
                        addDeviceParameter(ProcessDataObjects.DeviceModel, ProcessDataObjects.Type, deviceTypeName, "prsval");
                        addDeviceParameter(ProcessDataObjects.DeviceModel, ProcessDataObjects.Type, deviceTypeName, "posval");
                        addDeviceParameter(ProcessDataObjects.DeviceModel, ProcessDataObjects.Type, deviceTypeName, "velval");
                        addDeviceParameter(ProcessDataObjects.DeviceModel, ProcessDataObjects.Type, deviceTypeName, "stswrd");
                    }
                }

                // This re-reads storage to pick up the records just saved. The selection is
                // unfiltered again, so the loop below must re-apply the type and device match.
                items = ApplicationDataStorage.Current.Select<MappableDeviceParameterItem>();
            }

            // Items is filled from the surviving or freshly seeded records.
            foreach (var item in items)
            {
                if ((item.ProcessDataObjectType == ProcessDataObjects.Type) &&
                    (item.DeviceTypeName == deviceTypeName))
                {
                    // The address is resolved again because, after seeding, items holds a new,
                    // unfiltered selection.
                    DeviceParameter parameter = ProcessDataObjects.DeviceModel.DeviceShell.DeviceParameterList.Find((ushort)item.DeviceParameterIndex, (byte)item.DeviceParameterSubIndex);

                    // Records whose address does not resolve are skipped without error.
                    if (parameter != null)
                    {
                        if (!Items.Contains(parameter))
                        {
                            // This goes through the public AddDeviceParameter, which saves the
                            // record again and takes the device type name from the parameter's own
                            // model.
                            AddDeviceParameter(parameter);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Gets the device type name.
        /// </summary>
        /// <param name="deviceModel">A <see cref="IDeviceModel" /></param>
        /// <returns>the name of the device type.</returns>
        private string getDeviceTypeName(IDeviceModel deviceModel)
        {
            // This name is returned for null and for any model kind not matched below.
            string deviceTypeName = "UnknownDevice";

            // The order settles models implementing several interfaces: a pump wins over an axis
            // control valve, which wins over a digital control valve.
            if (deviceModel is IRadialPistonPumpDeviceModel)
            {
                deviceTypeName = "RadialPistonPump";
            }
            else if (deviceModel is IAxisControlValveDeviceModel)
            {
                deviceTypeName = "AxisControlValve";
            }
            else if (deviceModel is IDigitalControlValveDeviceModel)
            {
                // Digital control valve models are stored under "PressureControlValve". Because
                // these strings are compared with stored records, changing one leaves earlier
                // records unmatched, and defaults are seeded afresh.
                deviceTypeName = "PressureControlValve";
            }
            else if (deviceModel is UnsupportedDeviceModel)
            {
                // Unsupported models get their own name, but initializeList seeds no defaults for
                // it.
                deviceTypeName = "Unsupported";
            }

            return deviceTypeName;
        }
        /// <summary>
        /// Adds the <see cref="DeviceParameter"/> to the storage.
        /// </summary>
        /// <param name="deviceModel">A <see cref="IDeviceModel" /></param>
        /// <param name="processDataObjectType">The <see cref="ProcessDataObjectType"/></param>
        /// <param name="deviceTypeName">The name of the device type.</param>
        /// <param name="shortName">The short name of the <see cref="DeviceParameterInformation"/></param>
        private void addDeviceParameter(IDeviceModel deviceModel, ProcessDataObjectType processDataObjectType, string deviceTypeName, string shortName)
        {
            // The parameter is looked up by short name. If the device lacks it, no record is
            // written and the device simply gets one default fewer.
            DeviceParameter parameter = deviceModel.DeviceShell.DeviceParameterList.Find(shortName);

            if (parameter != null)
            {
                MappableDeviceParameterItem item = new MappableDeviceParameterItem();
                item.ProcessDataObjectType = processDataObjectType;
                item.DeviceTypeName = deviceTypeName;
                item.DeviceParameterIndex = parameter.CanOpenAddress.Index;
                item.DeviceParameterSubIndex = parameter.CanOpenAddress.SubIndex;
                // Only storage is written here. Items is filled afterwards from the reselected
                // records in initializeList.
                ApplicationDataStorage.Current.Save(item);
            }
        }

        #endregion
    }
}
