/*
 * Passes object index 0x5A00 and the caller's maximum byte size to the CANopen transmit base, with
 * no behaviour added on top.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects
{
    public class LocalCanOpenTransmitProcessDataObjects : CanOpenTransmitProcessDataObjectsBase
    {
        public LocalCanOpenTransmitProcessDataObjects(IDeviceModel deviceModel,
                                                      int maxByteSize) : base(deviceModel, 0x5A00, maxByteSize)
        {
        }
    }
}
