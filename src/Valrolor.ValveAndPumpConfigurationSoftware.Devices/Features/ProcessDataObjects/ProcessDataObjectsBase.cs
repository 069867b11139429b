using System;
using System.Collections;
using System.Collections.Generic;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects
{
    /// <summary>
    /// The process data objects of one type of a device: object number n (1-based) exists while the
    /// device has its mapping parameter at baseIndex + n - 1, subindex 0.
    /// </summary>
    public abstract class ProcessDataObjectsBase : IProcessDataObjects
    {
        private readonly List<IProcessDataObject> _processDataObjects = new List<IProcessDataObject>();

        protected ProcessDataObjectsBase(IDeviceModel deviceModel, ProcessDataObjectType type, ushort baseIndex, int maxNumber, Func<int, IProcessDataObject> createProcessDataObject)
        {
            if (deviceModel == null)
            {
                throw new ArgumentNullException("deviceModel");
            }

            Type = type;
            DeviceModel = deviceModel;

            for (var number = 1; (number <= maxNumber) && (DeviceModel.DeviceShell.DeviceParameterList.Find((ushort)(baseIndex + (number - 1)), (byte)0x00) != null); number++)
            {
                _processDataObjects.Add(createProcessDataObject(number));
            }

            // Reads Type and DeviceModel, so it is created last.
            MappableDeviceParameterList = new MappableDeviceParameterList(this);
        }

        public ProcessDataObjectType Type { get; private set; }

        public IDeviceModel DeviceModel { get; private set; }

        public MappableDeviceParameterList MappableDeviceParameterList { get; private set; }

        public Action<DeviceParameter> MappingAction { get; set; }

        public IEnumerator<IProcessDataObject> GetEnumerator()
        {
            return _processDataObjects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
