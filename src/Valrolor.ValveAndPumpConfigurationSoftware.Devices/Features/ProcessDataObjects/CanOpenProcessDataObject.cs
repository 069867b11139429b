/*
 * Represents one CANopen process data object on a device. It finds the PDO's communication and
 * mapping parameters in the device's parameter list and wraps each mapping entry in a
 * CanOpenProcessDataObjectMapping. Changes are written back through the device shell. IsValid
 * reads and toggles the top bit of the COB-ID parameter. MapApplicationObject follows the
 * remapping order: disable the PDO, set the mapped-object count to zero, write one mapping entry,
 * then restore the count and the validity. CommitError reads every involved parameter back from
 * the device.
 */
using telrotia.DataStorage;
using Valrolor.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects
{
    public class CanOpenProcessDataObject : NotifyPropertyChangedItem, IProcessDataObject
    {
        /// <summary>
        /// Read-only view over _mappings, created on first use of Mappings so callers cannot add or
        /// remove entries.
        /// </summary>
        private ReadOnlyCollection<CanOpenProcessDataObjectMapping> _mappingsReference;
        private Collection<CanOpenProcessDataObjectMapping> _mappings = new Collection<CanOpenProcessDataObjectMapping>();

        /// <summary>
        /// baseIndex is the mapping-parameter index of PDO 1. The communication parameters sit 512
        /// (0x200) indices below it, and PDO n is offset by n - 1. Example: baseIndex 0x1600 with
        /// number 3 gives communication index 0x1402 and mapping index 0x1602.
        /// </summary>
        public CanOpenProcessDataObject(IDeviceModel deviceModel, ushort baseIndex, ProcessDataObjectType type, int number, int maxByteSize)
        {
            if (deviceModel == null)
            {
                throw new ArgumentNullException("deviceModel");
            }

            // Number is 1-based; any value outside 1..512 throws before a lookup is made.
            if ((1 > number) || (512 < number))
            {
                throw new ArgumentException("Number must be in the range of 1..512", "number");
            }

            Type = type;
            Number = number;
            // A negative size is clamped to 0.
            MaxByteSize = Math.Max(0, maxByteSize);

            DeviceModel = deviceModel;

            // Each lookup uses as, so a parameter that is missing or of another type leaves the
            // property null, and every later use checks for null. Sub-indices 1, 2, 3, 5 and 6 are
            // looked up; 4 is not.
            CobIdDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find((ushort)(baseIndex - 512 + (number - 1)), (byte)1) as IntegerDeviceParameter;
            TransmissionTypeDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find((ushort)(baseIndex - 512 + (number - 1)), (byte)2) as IntegerDeviceParameter;
            InhibitTimeDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find((ushort)(baseIndex - 512 + (number - 1)), (byte)3) as IntegerDeviceParameter;
            EventTimerDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find((ushort)(baseIndex - 512 + (number - 1)), (byte)5) as IntegerDeviceParameter;
            SyncStartValueDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find((ushort)(baseIndex - 512 + (number - 1)), (byte)6) as IntegerDeviceParameter;
            // Sub-index 0 of the mapping index holds the count of mapped application objects.
            NumberOfMappedApplicationObjectsDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find((ushort)((baseIndex) + (number - 1)), (byte)0x00) as IntegerDeviceParameter;

            // Entries are collected from sub-index 1 upward and stop at the first missing one, so
            // at most 64 are kept and they are contiguous from sub-index 1.
            for (byte subIndex = 1; subIndex <= 64; subIndex++)
            {
                var mappingDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find((ushort)(baseIndex + (number - 1)), subIndex) as IntegerDeviceParameter;

                if (mappingDeviceParameter == null)
                {
                    break;
                }

                _mappings.Add(new CanOpenProcessDataObjectMapping(DeviceModel, mappingDeviceParameter));
            }

            // Only the COB-ID parameter is hooked, so IsValid notifications follow its Value and
            // no other parameter raises anything here.
            registerValueChangedEventForProperty(CobIdDeviceParameter, "IsValid");
        }

        #region Properties

        public bool IsValid
        {
            get
            {
                // Valid means the COB-ID parameter exists and bit 31 (0x80000000) is clear; a
                // missing parameter reads as invalid.
                return ((CobIdDeviceParameter != null) && ((CobIdDeviceParameter.Value & 0x80000000) != 0x80000000));
            }
            set
            {
                if (CobIdDeviceParameter != null)
                {
                    // false sets bit 31 and true clears it, keeping the other bits: 0x00000123
                    // becomes 0x80000123 when disabling. Without a COB-ID parameter the setter
                    // does nothing.
                    var newValue = ((value == false) ? CobIdDeviceParameter.Value | 0x80000000 : CobIdDeviceParameter.Value & ~0x80000000);

                    // The write lock is set with the new value before its bytes are written
                    // through the device shell; every write in this file uses this same pair.
                    CobIdDeviceParameter.SetWriteLock(newValue);
                    DeviceModel.DeviceShell.Write(CobIdDeviceParameter, CobIdDeviceParameter.ToByteArray(newValue));
                }
            }
        }

        public int Number { get; private set; }

        public ProcessDataObjectType Type { get; private set; }

        public int MaxByteSize { get; private set; }

        public IDeviceModel DeviceModel { get; private set; }

        public IntegerDeviceParameter CobIdDeviceParameter { get; private set; }

        public IntegerDeviceParameter TransmissionTypeDeviceParameter { get; private set; }

        public IntegerDeviceParameter InhibitTimeDeviceParameter { get; private set; }

        public IntegerDeviceParameter EventTimerDeviceParameter { get; private set; }

        public IntegerDeviceParameter SyncStartValueDeviceParameter { get; private set; }

        public IntegerDeviceParameter NumberOfMappedApplicationObjectsDeviceParameter { get; private set; }

        /// <summary>
        /// The wrapper is created once and reflects _mappings, which is filled only in the
        /// constructor.
        /// </summary>
        public ReadOnlyCollection<CanOpenProcessDataObjectMapping> Mappings
        {
            get
            {
                if (_mappingsReference == null)
                {
                    _mappingsReference = new ReadOnlyCollection<CanOpenProcessDataObjectMapping>(_mappings);
                }

                return _mappingsReference;
            }
        }

        IEnumerable<IProcessDataObjectMapping> IProcessDataObject.Mappings
        {
            get
            {
                // OfType exposes the concrete mappings as the interface type without building a
                // new list.
                return Mappings.OfType<IProcessDataObjectMapping>();
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Writes the count to sub-index 0 of the mapping index and does nothing when that
        /// parameter was not found.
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
            // The mapping must be one of this PDO's own entries; a mapping from another PDO
            // throws.
            if (Mappings.Contains(processDataObjectMapping) == false)
            {
                throw new ArgumentException("Invalid can open process data object mapping", "canOpenProcessDataObjectMapping");
            }

            // The current validity is captured before the remapping procedure disables the PDO, so
            // it can be restored afterward.
            var isValid = IsValid;

            // In remapping mode the PDO is disabled and its count set to 0 before the entry is
            // rewritten. Otherwise only the single mapping entry is written.
            if (obeyRemappingProcedure == true)
            {
                IsValid = false;

                ChangeNumberOfMappedApplicationObjects(0);
            }

            processDataObjectMapping.ApplicationObjectDeviceParameter = applicationObjectDeviceParameter;

            // An abort code on the entry's last download ends the call here. In remapping mode the
            // PDO then stays disabled with a count of 0.
            if ((processDataObjectMapping.MappingDeviceParameter.LastDownloadTransmission != null) &&
                (processDataObjectMapping.MappingDeviceParameter.LastDownloadTransmission.AbortCode != null))
            {
                // Write error occured

                return;
            }

            if (obeyRemappingProcedure == true)
            {
                // The new count covers the leading entries that resolve to a parameter: with
                // entries 1 and 2 mapped and entry 3 empty it is 2. The validity is then set back
                // to its captured value.
                ChangeNumberOfMappedApplicationObjects(countMappedApplicationObjects());

                IsValid = isValid;
            }
        }

        /// <summary>
        /// Reads back from the device every parameter this object can write, including each mapping
        /// entry, and skips those that were not found.
        /// </summary>
        public void CommitError()
        {
            if (CobIdDeviceParameter != null)
            {
                DeviceModel.DeviceShell.Read(CobIdDeviceParameter);
            }

            if (TransmissionTypeDeviceParameter != null)
            {
                DeviceModel.DeviceShell.Read(TransmissionTypeDeviceParameter);
            }

            if (InhibitTimeDeviceParameter != null)
            {
                DeviceModel.DeviceShell.Read(InhibitTimeDeviceParameter);
            }

            if (EventTimerDeviceParameter != null)
            {
                DeviceModel.DeviceShell.Read(EventTimerDeviceParameter);
            }

            if (SyncStartValueDeviceParameter != null)
            {
                DeviceModel.DeviceShell.Read(SyncStartValueDeviceParameter);
            }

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
        /// Re-raises a Value change on the given parameter as a change of propertyName on this
        /// object; a null parameter registers nothing.
        /// </summary>
        private void registerValueChangedEventForProperty(DeviceParameter deviceParameter, string propertyName)
        {
            if (deviceParameter != null)
            {
                deviceParameter.PropertyChanged += new PropertyChangedEventHandler((s, a) => { if (a.PropertyName == "Value") OnPropertyChanged(propertyName); });
            }
        }

        /// <summary>
        /// Counts from the first mapping and stops at the first one whose referenced parameter does
        /// not resolve, so a mapped entry after a gap is not counted.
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
