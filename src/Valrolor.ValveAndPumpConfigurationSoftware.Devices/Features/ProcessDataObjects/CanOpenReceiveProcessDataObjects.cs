/*
 * Receive-side CANopen PDO set; the base receives 0x1600 as its base index plus the model and size
 * limit.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects
{
    public class CanOpenReceiveProcessDataObjects : CanOpenReceiveProcessDataObjectsBase
    {
        public CanOpenReceiveProcessDataObjects(IDeviceModel deviceModel, int maxByteSize)
            : base(deviceModel, (ushort)0x1600, maxByteSize)
        {
        }
    }
}
