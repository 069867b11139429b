/*
 * Represents one EtherCAT process data object. The constructor chooses mapping index 0x1600 or
 * 0x1A00 by Type, offsets it by Number - 1 and wraps each mapping entry in an
 * EtherCatProcessDataObjectMapping. No communication parameters are looked up, so validity is
 * fixed. MapApplicationObject writes one mapping entry; in remapping mode it sets the
 * mapped-object count to zero first and rewrites it afterward. CommitError reads the count and
 * every entry back from the device.
 */
using Valrolor.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects
{
    public class EtherCatProcessDataObject : NotifyPropertyChangedItem, IProcessDataObject
    {
        private ReadOnlyCollection<EtherCatProcessDataObjectMapping> _mappingsReference;
        private Collection<EtherCatProcessDataObjectMapping> _mappings = new Collection<EtherCatProcessDataObjectMapping>();

        public EtherCatProcessDataObject(IDeviceModel deviceModel, ProcessDataObjectType type, int number, int maxByteSize)
        {
            if (deviceModel == null)
            {
                throw new ArgumentNullException("deviceModel");
            }

            // Number is 1-based and limited to 1..512.
            if ((1 > number) || (512 < number))
            {
                throw new ArgumentException("Number must be in the range of 1..512", "number");
            }

            Type = type;
            Number = number;
            // A negative size is clamped to 0.
            MaxByteSize = Math.Max(0, maxByteSize);

            DeviceModel = deviceModel;

            // Receive objects use 0x1600 and transmit objects use 0x1A00. Any other Type value
            // leaves the count parameter null and adds no mappings. Example: transmit number 2
            // reads index 0x1A01.
            switch (Type)
            {
                case ProcessDataObjectType.ReceiveProcessDataObject:
                    NumberOfMappedApplicationObjectsDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find((ushort)(0x1600 + (number - 1)), (byte)0x00) as IntegerDeviceParameter;

                    // Entries are taken from sub-index 1 up to 64 and stop at the first missing
                    // one, so the list is contiguous.
                    for (byte subIndex = 1; subIndex <= 64; subIndex++)
                    {
                        var mappingDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find((ushort)(0x1600 + (number - 1)), subIndex) as IntegerDeviceParameter;

                        if (mappingDeviceParameter == null)
                        {
                            break;
                        }

                        _mappings.Add(new EtherCatProcessDataObjectMapping(DeviceModel, mappingDeviceParameter));
                    }
                    break;
                case ProcessDataObjectType.TransmitProcessDataObject:
                    NumberOfMappedApplicationObjectsDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find((ushort)(0x1A00 + (number - 1)), (byte)0x00) as IntegerDeviceParameter;

                    for (byte subIndex = 1; subIndex <= 64; subIndex++)
                    {
                        var mappingDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find((ushort)(0x1A00 + (number - 1)), subIndex) as IntegerDeviceParameter;

                        if (mappingDeviceParameter == null)
                        {
                            break;
                        }

                        _mappings.Add(new EtherCatProcessDataObjectMapping(DeviceModel, mappingDeviceParameter));
                    }
                    break;
            }
        }

        #region Properties

        public int Number { get; private set; }

        public ProcessDataObjectType Type { get; private set; }

        public int MaxByteSize { get; private set; }

        /// <summary>
        /// Always true, and the setter ignores its value; there is no COB-ID parameter here to
        /// carry a validity bit.
        /// </summary>
        public bool IsValid { get { return true; } set { } }

        public IDeviceModel DeviceModel { get; private set; }

        public IntegerDeviceParameter NumberOfMappedApplicationObjectsDeviceParameter { get; private set; }

        /// <summary>
        /// Read-only view created once over _mappings, which is filled only in the constructor.
        /// </summary>
        public ReadOnlyCollection<EtherCatProcessDataObjectMapping> Mappings
        {
            get
            {
                if (_mappingsReference == null)
                {
                    _mappingsReference = new ReadOnlyCollection<EtherCatProcessDataObjectMapping>(_mappings);
                }

                return _mappingsReference;
            }
        }

        IEnumerable<IProcessDataObjectMapping> IProcessDataObject.Mappings
        {
            get
            {
                return Mappings.OfType<IProcessDataObjectMapping>();
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Writes the count to sub-index 0 and does nothing when that parameter was not found.
        /// </summary>
        public void ChangeNumberOfMappedApplicationObjects(int numberOfMappedApplicationObjects)
        {
            if (NumberOfMappedApplicationObjectsDeviceParameter != null)
            {
                NumberOfMappedApplicationObjectsDeviceParameter.SetWriteLock(numberOfMappedApplicationObjects);
                DeviceModel.DeviceShell.Write(NumberOfMappedApplicationObjectsDeviceParameter, NumberOfMappedApplicationObjectsDeviceParameter.ToByteArray(numberOfMappedApplicationObjects));
            }
        }

        public void MapApplicationObject(DeviceParameter applicationObjectDeviceParameter, IProcessDataObjectMapping processDataObjectMapping, bool obeyRemappingProcedure)
        {
            // Only this object's own mapping entries are accepted; any other mapping throws.
            if (Mappings.Contains(processDataObjectMapping) == false)
            {
                throw new ArgumentException("Invalid ether cat process data object mapping", "etherCatProcessDataObjectMapping");
            }

            // Remapping mode only sets the count to 0 before the write; no validity is toggled
            // here.
            if (obeyRemappingProcedure == true)
            {
                ChangeNumberOfMappedApplicationObjects(0);
            }

            processDataObjectMapping.ApplicationObjectDeviceParameter = applicationObjectDeviceParameter;

            // If the entry's last download carries an abort code, the call returns, and in
            // remapping mode the count stays 0.
            if ((processDataObjectMapping.MappingDeviceParameter.LastDownloadTransmission != null) &&
                (processDataObjectMapping.MappingDeviceParameter.LastDownloadTransmission.AbortCode != null))
            {
                // Write error occured

                return;
            }

            if (obeyRemappingProcedure == true)
            {
                // The count is rewritten as the number of leading entries that resolve: 2 when
                // entries 1 and 2 are mapped and entry 3 is empty.
                ChangeNumberOfMappedApplicationObjects(countMappedApplicationObjects());
            }
        }

        /// <summary>
        /// Reads the count and every mapping entry back through the device shell, skipping a count
        /// parameter that was not found.
        /// </summary>
        public void CommitError()
        {
            if (NumberOfMappedApplicationObjectsDeviceParameter != null)
            {
                DeviceModel.DeviceShell.Read(NumberOfMappedApplicationObjectsDeviceParameter);
            }

            foreach (var canOpenProcessDataObjectMapping in Mappings)
            {
                if (canOpenProcessDataObjectMapping.MappingDeviceParameter != null)
                {
                    DeviceModel.DeviceShell.Read(canOpenProcessDataObjectMapping.MappingDeviceParameter);
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Re-raises a Value change on the given parameter as a change of propertyName; a null
        /// parameter registers nothing.
        /// </summary>
        private void registerValueChangedEventForProperty(DeviceParameter deviceParameter, string propertyName)
        {
            if (deviceParameter != null)
            {
                deviceParameter.PropertyChanged += new PropertyChangedEventHandler((s, a) => { if (a.PropertyName == "Value") OnPropertyChanged(propertyName); });
            }
        }

        /// <summary>
        /// Stops at the first entry whose referenced parameter does not resolve, so entries after a
        /// gap are not counted.
        /// </summary>
        private int countMappedApplicationObjects()
        {
            var count = 0;

            foreach (var canOpenProcessDataObjectMapping in Mappings)
            {
                if (canOpenProcessDataObjectMapping.ApplicationObjectDeviceParameter == null)
                {
                    break;
                }

                count++;
            }

            return count;
        }

        #endregion
    }
}
