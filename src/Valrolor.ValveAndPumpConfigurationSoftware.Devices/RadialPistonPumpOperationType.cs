/*
 * Negative values are master pumps, zero is a solo pump, and positive values number slave pumps 1
 * to 3.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public enum RadialPistonPumpOperationType
    {
        MasterPumpWithoutBusTermination = -2,
        MasterPumpWithBusTermination = -1,
        SoloPump = 0,
        SlavePump1 = 1,
        SlavePump2 = 2,
        SlavePump3 = 3
    }
}
