/*
 * Classifies an analog output as absent, unspecified, current or voltage.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Outputs
{
    public enum AnalogOutputType
    {
        None,
        Unspecified,
        CurrentOutput,
        VoltageOutput,
    }
}
