/*
 * Gives the shared base the transmit type, the fixed mapping index 0x1A00 and a factory that
 * builds one EtherCAT object for each number.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects
{
    /// <summary>
    /// EtherCAT transmit process data objects, mapping parameters from 0x1A00.
    /// </summary>
    public class EtherCatTransmitProcessDataObjects : ProcessDataObjectsBase
    {
        /// <summary>
        /// Every object the factory creates shares this deviceModel and maxByteSize; only the
        /// number differs.
        /// </summary>
        public EtherCatTransmitProcessDataObjects(IDeviceModel deviceModel, int maxByteSize)
            : base(deviceModel, ProcessDataObjectType.TransmitProcessDataObject, 0x1A00, 512, number => new EtherCatProcessDataObject(deviceModel, ProcessDataObjectType.TransmitProcessDataObject, number, maxByteSize))
        {
        }
    }
}
