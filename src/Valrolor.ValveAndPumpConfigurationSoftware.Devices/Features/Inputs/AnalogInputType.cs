/*
 * Classifies an analog input as absent, unspecified, current or voltage.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs
{
    public enum AnalogInputType
    {
        None,
        Unspecified,
        CurrentInput,
        VoltageInput,
    }
}
