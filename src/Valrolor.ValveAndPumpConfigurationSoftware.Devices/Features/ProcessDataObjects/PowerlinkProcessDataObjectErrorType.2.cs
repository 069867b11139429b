/*
 * Error kinds for a Powerlink process data object; None is the zero default.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects
{
    public enum PowerlinkProcessDataObjectErrorType
    {
        None,
        ReadError,
        WriteError
    }
}
