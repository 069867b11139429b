namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects
{
    /// <summary>
    /// CANopen transmit process data objects with mapping parameters from baseIndex and communication
    /// parameters 0x200 below it.
    /// </summary>
    public abstract class CanOpenTransmitProcessDataObjectsBase : ProcessDataObjectsBase
    {
        protected CanOpenTransmitProcessDataObjectsBase(IDeviceModel deviceModel, ushort baseIndex, int maxByteSize)
            : base(deviceModel, ProcessDataObjectType.TransmitProcessDataObject, baseIndex, 512, number => new CanOpenProcessDataObject(deviceModel, baseIndex, ProcessDataObjectType.TransmitProcessDataObject, number, maxByteSize))
        {
        }
    }
}
