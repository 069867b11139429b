/*
 * Connection interfaces with explicit codes; zero, which is an unassigned field's default, means
 * Uninitialized.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public enum DeviceConnectionInterfaces
    {
        Uninitialized = 0x0000,

        LocalCAN = 0x0001,

        CANopen = 0x0002,

        EtherCAT = 0x0032,

        Virtual = 0xFF,
    }
}
