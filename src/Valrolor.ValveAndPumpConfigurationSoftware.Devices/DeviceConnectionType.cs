/*
 * Virtual, offline or online connection; Virtual, at zero, is the default.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public enum DeviceConnectionType
    {
        Virtual,
        Offline,
        Online
    }
}
