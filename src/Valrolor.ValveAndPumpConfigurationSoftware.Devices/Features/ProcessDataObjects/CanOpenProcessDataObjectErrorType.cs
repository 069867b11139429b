/*
 * Lists CANopen process data object outcomes: no error, read error, write error.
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
