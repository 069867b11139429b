/*
 * Builds a process data object from the device parameter list. The object's type selects index
 * 0x1600 or 0x1A00; subindex 0 is taken as the count parameter and subindexes 1 and up as mapping
 * entries. MapApplicationObject writes one entry through its mapping wrapper. When the remapping
 * procedure is requested, it first writes a count of zero. Only if the entry's download was not
 * aborted does it then write the number of consecutively filled entries from the start.
 * CommitError re-reads the count and every entry from the device, and Number stays fixed at 1.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Valrolor.Common;
using Valrolor.FieldBusCommunication.CanOpen;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects
{
    public class PowerlinkProcessDataObject : NotifyPropertyChangedItem, IProcessDataObject
    {
        /// <summary>
        /// Filled only by the constructor, in ascending subindex order.
        /// countMappedApplicationObjects relies on that order to count leading entries.
        /// </summary>
        private Collection<PowerlinkProcessDataObjectMapping> _mappings = new Collection<PowerlinkProcessDataObjectMapping>();
        /// <summary>
        /// Created on first access and then reused, so every caller gets the same read-only view
        /// over _mappings.
        /// </summary>
        private ReadOnlyCollection<PowerlinkProcessDataObjectMapping> _mappingsReference;

        public PowerlinkProcessDataObject(IDeviceModel deviceModel,
                                          ProcessDataObjectType type,
                                          int maxByteSize)
        {
            // parameter check
            if (deviceModel == null)
            {
                // Only deviceModel is checked. Any other type value skips both switch cases and
                // leaves Mappings empty and the count parameter null.
                throw new ArgumentNullException("deviceModel");
            }


            Type = type;
            Number = 1;
            // Negative sizes are clamped, so -5 becomes 0.
            MaxByteSize = Math.Max(0, maxByteSize);

            DeviceModel = deviceModel;

            switch (Type)
            {
                case ProcessDataObjectType.ReceiveProcessDataObject:
                    // get device parameters
                    NumberOfMappedApplicationObjectsDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find(0x1600, 0x00) as IntegerDeviceParameter;
                    // The scan stops at the first subindex with no integer parameter, whether it
                    // is missing or of another type. For example, with subindexes 1 to 4 present
                    // and 5 missing, four entries are collected even if subindex 6 exists.
                    for (int subIndex = 1; subIndex <= 0xFF; subIndex++)
                    {
                        var mappingDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find(0x1600, (byte)subIndex) as IntegerDeviceParameter;
                        if (mappingDeviceParameter == null)
                        {
                            break;
                        }
                        _mappings.Add(new PowerlinkProcessDataObjectMapping(DeviceModel, mappingDeviceParameter));
                    }
                    break;

                case ProcessDataObjectType.TransmitProcessDataObject:
                    // get device parameters
                    NumberOfMappedApplicationObjectsDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find(0x1A00, 0x00) as IntegerDeviceParameter;
                    for (int subIndex = 1; subIndex <= 0xFF; subIndex++)
                    {
                        var mappingDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find(0x1A00, (byte)subIndex) as IntegerDeviceParameter;
                        if (mappingDeviceParameter == null)
                        {
                            break;
                        }
                        _mappings.Add(new PowerlinkProcessDataObjectMapping(DeviceModel, mappingDeviceParameter));
                    }
                    break;
            }
        }


        public ProcessDataObjectType Type { get; private set; }
        public int Number { get; private set; }
        public int MaxByteSize { get; private set; }
        /// <summary>
        /// Always reports true, and assignments to it are discarded.
        /// </summary>
        public bool IsValid { get { return true; } set { } }

        public IDeviceModel DeviceModel { get; private set; }
        public IntegerDeviceParameter NumberOfMappedApplicationObjectsDeviceParameter { get; private set; }

        public ReadOnlyCollection<PowerlinkProcessDataObjectMapping> Mappings
        {
            get
            {
                if (_mappingsReference == null)
                {
                    _mappingsReference = new ReadOnlyCollection<PowerlinkProcessDataObjectMapping>(_mappings);
                }

                return _mappingsReference;
            }
        }


        /// <summary>
        /// Does nothing when the count parameter was not found. The write lock is set to the new
        /// value before the value is written to the device.
        /// </summary>
        public void ChangeNumberOfMappedApplicationObjects(int numberOfMappedApplicationObjects)
        {
            // change value of NumberOfMappedApplicationObjectsDeviceParameter
            if (NumberOfMappedApplicationObjectsDeviceParameter != null)
            {
                NumberOfMappedApplicationObjectsDeviceParameter.SetWriteLock(numberOfMappedApplicationObjects);
                DeviceModel.DeviceShell.Write(NumberOfMappedApplicationObjectsDeviceParameter,
                                              NumberOfMappedApplicationObjectsDeviceParameter.ToByteArray(numberOfMappedApplicationObjects));
            }
        }

        /// <summary>
        /// Only wrappers held in this object's own Mappings are accepted; a mapping taken from
        /// another object throws ArgumentException.
        /// </summary>
        public void MapApplicationObject(DeviceParameter applicationObjectDeviceParameter,
                                         IProcessDataObjectMapping processDataObjectMapping,
                                         bool obeyRemappingProcedure)
        {
            // parameter check
            if (!Mappings.Contains(processDataObjectMapping))
            {
                throw new ArgumentException("Invalid powerlink process data object mapping", "powerlinkProcessDataObjectMapping");
            }

            // set the number of mapped application objects to zero
            if (obeyRemappingProcedure)
            {
                // The count drops to zero before the entry changes, so the entry is altered while
                // the count reads zero.
                ChangeNumberOfMappedApplicationObjects(0);
            }

            // map application object
            processDataObjectMapping.ApplicationObjectDeviceParameter = applicationObjectDeviceParameter;

            // stop if the mapping download was aborted
            if ((processDataObjectMapping.MappingDeviceParameter.LastDownloadTransmission != null)
                && (processDataObjectMapping.MappingDeviceParameter.LastDownloadTransmission.AbortCode != null))
            {
                // Returning here skips the final count write, so under the remapping procedure the
                // count is left at zero after an aborted download.
                return;
            }

            // set the number of mapped application objects to the number of succesively mapped objects
            if (obeyRemappingProcedure)
            {
                // Only leading filled entries are counted. For example, with entries 1 and 2 set,
                // entry 3 empty and entry 4 set, the count written is 2.
                ChangeNumberOfMappedApplicationObjects(countMappedApplicationObjects());
            }
        }

        /// <summary>
        /// Re-reads the count and each mapping parameter from the device so the local values match
        /// what the device holds. A missing count parameter is skipped.
        /// </summary>
        public void CommitError()
        {
            // read number of mapped application objects
            if (NumberOfMappedApplicationObjectsDeviceParameter != null)
            {
                DeviceModel.DeviceShell.Read(NumberOfMappedApplicationObjectsDeviceParameter);
            }

            // read mappings
            foreach (var mapping in Mappings)
            {
                if (mapping.MappingDeviceParameter != null)
                {
                    DeviceModel.DeviceShell.Read(mapping.MappingDeviceParameter);
                }
            }
        }


        /// <summary>
        /// Forwards changes of the parameter's Value property as a PropertyChanged notification
        /// under the given name; a null parameter registers nothing.
        /// </summary>
        private void registerValueChangedEventForProperty(DeviceParameter deviceParameter,
                                                          string propertyName)
        {
            if (deviceParameter != null)
            {
                deviceParameter.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == "Value")
                    {
                        OnPropertyChanged(propertyName);
                    }
                };
            }
        }

        /// <summary>
        /// Each ApplicationObjectDeviceParameter read decodes the stored mapping value and looks it
        /// up in the device shell again. Counting stops at the first entry that resolves to no
        /// parameter.
        /// </summary>
        private int countMappedApplicationObjects()
        {
            var numberOfMappedApplicationObjects = 0;

            foreach (var mapping in Mappings)
            {
                if (mapping.ApplicationObjectDeviceParameter == null)
                {
                    break;
                }
                numberOfMappedApplicationObjects++;
            }

            return numberOfMappedApplicationObjects;
        }


        /// <summary>
        /// Exposes the same entries, in the same order, as a sequence of the interface type.
        /// </summary>
        IEnumerable<IProcessDataObjectMapping> IProcessDataObject.Mappings
        {
            get { return Mappings.OfType<IProcessDataObjectMapping>(); }
        }
    }
}
