/*
 * Phases of a data logger's work; NotStarted is the zero default value.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DataLogger
{
    public enum DataLoggerState
    {
        NotStarted,
        Recording,
        ReadingData,
        Analyzing
    }
}
