/*
 * Profile versions; None comes after the numbered ones, so V1_5 is the zero default.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public enum VdmaProfileVersion
    {
        V1_5,
        V1_6,
        V1_7,
        None,
        FluidPowerDevice
    }
}
