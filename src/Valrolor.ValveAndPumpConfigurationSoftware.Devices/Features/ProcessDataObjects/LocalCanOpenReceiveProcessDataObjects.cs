/*
 * Passes object index 0x5600 and the caller's maximum byte size to the CANopen receive base, with
 * no behaviour added on top.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects
{
    public class LocalCanOpenReceiveProcessDataObjects : CanOpenReceiveProcessDataObjectsBase
    {
        public LocalCanOpenReceiveProcessDataObjects(IDeviceModel deviceModel,
                                                     int maxByteSize) : base(deviceModel, 0x5600, maxByteSize)
        {
        }
    }
}
