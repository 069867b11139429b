/*
 * Where the state machine's control word comes from; Bus is the zero default.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine
{
    public enum StateMachineControlWordSource
    {
        Bus,
        Local
    }
}
