/*
 * Error kinds for a CANopen process data object; None is the zero default.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects
{
    public enum CanOpenProcessDataObjectErrorType
    {
        None,
        ReadError,
        WriteError
    }
}
