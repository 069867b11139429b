/*
 * Wraps one mapping entry of a CANopen PDO. The entry's integer value is resolved to the
 * application-object parameter it references, and a chosen parameter is encoded back into that
 * value and written through the device shell. Value changes on the entry are passed on as
 * notifications for both derived properties.
 */
using telrotia.DataStorage;
using Valrolor.Common;
using System;
using System.ComponentModel;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects
{
    public class CanOpenProcessDataObjectMapping : NotifyPropertyChangedItem, IProcessDataObjectMapping
    {
        private IDeviceModel DeviceModel { get; set; }

        public CanOpenProcessDataObjectMapping(IDeviceModel deviceModel, IntegerDeviceParameter mappingDeviceParameter)
        {
            if (deviceModel == null)
            {
                throw new ArgumentNullException("deviceModel");
            }

            if (mappingDeviceParameter == null)
            {
                throw new ArgumentNullException("mappingDeviceParameter");
            }

            DeviceModel = deviceModel;

            MappingDeviceParameter = mappingDeviceParameter;
            // ByteSize and ApplicationObjectDeviceParameter are both computed from the entry's
            // Value, so a Value change is announced as a change of both.
            MappingDeviceParameter.PropertyChanged += new PropertyChangedEventHandler((s, a) => { if (a.PropertyName == "Value") { OnPropertyChanged("ByteSize"); OnPropertyChanged("ApplicationObjectDeviceParameter"); } });
        }

        #region Properties

        public int ByteSize
        {
            // An entry that resolves to no parameter gives 0 from CalcByteSize, which is raised to
            // 1 here.
            get { return Math.Max(1, CalcByteSize(ApplicationObjectDeviceParameter)); }
        }

        public IntegerDeviceParameter MappingDeviceParameter { get; private set; }

        public DeviceParameter ApplicationObjectDeviceParameter
        {
            get
            {
              return DeviceParameter.CalcReferencedParameter(MappingDeviceParameter.Value, DeviceModel.DeviceShell);
            }
            set
            {
                // The chosen parameter is encoded into the entry value, which is write-locked and
                // then written as bytes.
                var newValue = DeviceParameter.CalcReferenceValue(value);

                MappingDeviceParameter.SetWriteLock(newValue);
                DeviceModel.DeviceShell.Write(MappingDeviceParameter, MappingDeviceParameter.ToByteArray(newValue));
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns 0 for null, the data type's byte count for an integer parameter, 4
        /// (sizeof(float)) for a double parameter, and 1 for any other type.
        /// </summary>
        public static int CalcByteSize(DeviceParameter deviceParameter)
        {
            if (deviceParameter == null)
            {
                return 0;
            }

            if (deviceParameter is IntegerDeviceParameter)
            {
                return (deviceParameter as IntegerDeviceParameter).DataType.GetNumberOfBytes();
            }

            if (deviceParameter is DoubleDeviceParameter)
            {
                return sizeof(float);
            }

            return 1;
        }

        #endregion
    }
}
