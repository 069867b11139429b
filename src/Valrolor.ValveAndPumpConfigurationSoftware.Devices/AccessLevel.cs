/*
 * Five access levels with explicit, unevenly spaced int values, not ordinal positions.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public enum AccessLevel : int
    {
        Level0 = 2,
        Level1 = 4,
        Level2 = 7,
        Level3 = 10,
        Level4 = 13
    }
}
