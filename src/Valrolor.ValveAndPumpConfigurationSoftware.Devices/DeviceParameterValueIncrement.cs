/*
 * Step sizes ordered largest first, so the implicit values 0 to 6 rise as each step shrinks
 * tenfold.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public enum DeviceParameterValueIncrement
    {
        I1000,          // 1000
        I100,           // 100
        I10,            // 10
        I1,             // 1
        D1,             // 0.1
        D01,            // 0.01
        D001,           // 0.001
    }
}
