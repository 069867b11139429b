/*
 * Device stage types; SingleStage, at zero, is the default.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public enum StageType
    {
        SingleStage = 0,
        DualStage = 1,
        PilotStage = 2
    }
}
