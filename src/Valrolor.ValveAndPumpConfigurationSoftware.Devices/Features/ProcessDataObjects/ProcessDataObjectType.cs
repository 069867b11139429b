/*
 * Distinguishes receive from transmit process data objects, as returned by the Type properties.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects
{
    public enum ProcessDataObjectType
    {
        ReceiveProcessDataObject, TransmitProcessDataObject
    }
}
