/*
 * Direction of a process data object: receive, the zero default, or transmit.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects
{
    public enum ProcessDataObjectType
    {
        ReceiveProcessDataObject,
        TransmitProcessDataObject
    }
}
