namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine
{
    /// <summary>
    /// Stores the StateMachineControlWordSource from 0x61 in the viewmodel for the device observation.
    /// </summary>
    public enum StateMachineControlWordSource
    {
        /// <summary>
        /// Command interface is set to bus.
        /// </summary>
        Bus,

        /// <summary>
        /// Command interface is set to local.
        /// </summary>
        Local

    }
}
