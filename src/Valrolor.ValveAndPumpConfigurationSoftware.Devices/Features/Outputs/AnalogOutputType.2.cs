/*
 * Kinds of analog output; None is the zero default and is distinct from Unspecified.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Outputs
{
    public enum AnalogOutputType
    {
        None,
        Unspecified,
        CurrentOutput,
        VoltageOutput
    }
}
