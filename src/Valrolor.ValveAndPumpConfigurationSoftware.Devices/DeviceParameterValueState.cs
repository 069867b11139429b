/*
 * Parameter value states; InitialValue, at zero, is the default.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public enum DeviceParameterValueState
    {
        InitialValue,
        RevisionedValue,
        ChangedValue
    }
}
