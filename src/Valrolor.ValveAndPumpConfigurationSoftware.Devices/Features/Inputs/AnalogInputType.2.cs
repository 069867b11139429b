/*
 * Kinds of analog input; None is the zero default and is distinct from Unspecified.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs
{
    public enum AnalogInputType
    {
        None,
        Unspecified,
        CurrentInput,
        VoltageInput
    }
}
