using System;

namespace Valrolor.FieldBusCommunication
{
    /// <summary>
    /// Base of a device found on a field bus interface; the derived device keeps the first and the
    /// last transmission it took part in.
    /// </summary>
    public abstract class FieldBusDevice : IFieldBusDevice
    {
        protected FieldBusDevice(int address, IFieldBusInterface fieldBusInterface)
        {
            Address = address;
            FieldBusInterface = fieldBusInterface;
        }

        public int Address { get; private set; }

        public DateTime LastCommunicationTimeStamp { get; set; }

        public IFieldBusInterface FieldBusInterface { get; private set; }

        IFieldBusTransmission IFieldBusDevice.InitialTransmission => GetInitialTransmission();

        IFieldBusTransmission IFieldBusDevice.LastTransmission => GetLastTransmission();

        protected abstract IFieldBusTransmission GetInitialTransmission();

        protected abstract IFieldBusTransmission GetLastTransmission();
    }
}
