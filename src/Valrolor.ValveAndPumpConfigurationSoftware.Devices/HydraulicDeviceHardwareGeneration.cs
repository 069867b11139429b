/*
 * Hardware generations of a hydraulic device; None, at zero, is the default.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public enum HydraulicDeviceHardwareGeneration
    {
        None,
        Div,
        Nvce,
        X15,
        Dcv4,
    }
}
