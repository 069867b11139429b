/*
 * Gives the shared base the receive type, the fixed mapping index 0x1600 and a factory that builds
 * one EtherCAT object for each number.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects
{
    /// <summary>
    /// EtherCAT receive process data objects, mapping parameters from 0x1600.
    /// </summary>
    public class EtherCatReceiveProcessDataObjects : ProcessDataObjectsBase
    {
        /// <summary>
        /// Every object the factory creates shares this deviceModel and maxByteSize; only the
        /// number differs.
        /// </summary>
        public EtherCatReceiveProcessDataObjects(IDeviceModel deviceModel, int maxByteSize)
            : base(deviceModel, ProcessDataObjectType.ReceiveProcessDataObject, 0x1600, 512, number => new EtherCatProcessDataObject(deviceModel, ProcessDataObjectType.ReceiveProcessDataObject, number, maxByteSize))
        {
        }
    }
}
