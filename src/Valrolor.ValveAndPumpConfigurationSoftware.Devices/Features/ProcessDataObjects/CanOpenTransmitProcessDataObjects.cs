/*
 * Transmit-side CANopen PDO set; the base receives 0x1A00 as its base index plus the model and
 * size limit.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects
{
    public class CanOpenTransmitProcessDataObjects : CanOpenTransmitProcessDataObjectsBase
    {
        public CanOpenTransmitProcessDataObjects(IDeviceModel deviceModel, int maxByteSize)
            : base(deviceModel, (ushort)0x1A00, maxByteSize)
        {
        }
    }
}
