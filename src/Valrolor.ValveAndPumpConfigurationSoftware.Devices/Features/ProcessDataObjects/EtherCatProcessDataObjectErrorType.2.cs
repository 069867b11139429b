/*
 * Error kinds for an EtherCAT process data object; None is the zero default.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects
{
    public enum EtherCatProcessDataObjectErrorType
    {
        None,
        ReadError,
        WriteError
    }
}
