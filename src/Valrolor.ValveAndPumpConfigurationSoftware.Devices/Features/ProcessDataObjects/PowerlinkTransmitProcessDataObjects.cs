namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects
{
    /// <summary>
    /// The one Powerlink transmit process data object, mapping parameters at 0x1A00.
    /// </summary>
    public class PowerlinkTransmitProcessDataObjects : ProcessDataObjectsBase
    {
        public PowerlinkTransmitProcessDataObjects(IDeviceModel deviceModel, int maxByteSize)
            : base(deviceModel, ProcessDataObjectType.TransmitProcessDataObject, 0x1A00, 1, number => new PowerlinkProcessDataObject(deviceModel, ProcessDataObjectType.TransmitProcessDataObject, maxByteSize))
        {
        }
    }
}
