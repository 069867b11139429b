namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects
{
    /// <summary>
    /// CANopen receive process data objects with mapping parameters from baseIndex and communication
    /// parameters 0x200 below it.
    /// </summary>
    public abstract class CanOpenReceiveProcessDataObjectsBase : ProcessDataObjectsBase
    {
        protected CanOpenReceiveProcessDataObjectsBase(IDeviceModel deviceModel, ushort baseIndex, int maxByteSize)
            : base(deviceModel, ProcessDataObjectType.ReceiveProcessDataObject, baseIndex, 512, number => new CanOpenProcessDataObject(deviceModel, baseIndex, ProcessDataObjectType.ReceiveProcessDataObject, number, maxByteSize))
        {
        }
    }
}
