/*
 * States of the device state machine, NotReady being the zero default, with three fault-related
 * states.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine
{
    public enum StateMachineState
    {
        NotReady,
        Init,
        Disabled,
        Hold,
        Active,
        Fault,
        FaultHold,
        FaultReaction
    }
}
