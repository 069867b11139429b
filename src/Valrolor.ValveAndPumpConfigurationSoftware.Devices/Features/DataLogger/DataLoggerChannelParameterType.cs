/*
 * Lists the numeric encodings a data logger channel parameter can use, signed, unsigned and real
 * of several widths, plus None as the zero default.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DataLogger
{
    public enum DataLoggerChannelParameterType
    {
        None,
        Integer8,
        Integer16,
        Integer24,
        Integer32,
        Integer64,
        Unsigned8,
        Unsigned16,
        Unsigned24,
        Unsigned32,
        Unsigned64,
        Real32,
        Real64
    }
}
