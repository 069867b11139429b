namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects
{
    /// <summary>
    /// The one Powerlink receive process data object, mapping parameters at 0x1600.
    /// </summary>
    public class PowerlinkReceiveProcessDataObjects : ProcessDataObjectsBase
    {
        public PowerlinkReceiveProcessDataObjects(IDeviceModel deviceModel, int maxByteSize)
            : base(deviceModel, ProcessDataObjectType.ReceiveProcessDataObject, 0x1600, 1, number => new PowerlinkProcessDataObject(deviceModel, ProcessDataObjectType.ReceiveProcessDataObject, maxByteSize))
        {
        }
    }
}
