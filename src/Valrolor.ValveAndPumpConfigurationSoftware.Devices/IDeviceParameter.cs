/*
 * Minimal parameter contract: the shell that a parameter belongs to.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public interface IDeviceParameter
    {
        IDeviceShell DeviceShell { get; }
    }
}
