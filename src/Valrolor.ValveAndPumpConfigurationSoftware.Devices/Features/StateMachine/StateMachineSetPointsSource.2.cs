/*
 * Possible origins of state-machine set points; Unknown is the zero default.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine
{
    public enum StateMachineSetPointsSource
    {
        Unknown,
        FieldBus,
        Local,
        HoldConfiguration,
    }
}
