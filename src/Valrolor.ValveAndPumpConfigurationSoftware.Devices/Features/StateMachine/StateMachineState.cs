namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine
{
    /// <summary>
    /// This class contains all states for the state machine which currently exists on the devices.
    /// </summary>
    public enum StateMachineState
    {
        /// <summary>
        /// Not ready.
        /// </summary>
        NotReady = 0x00,

        /// <summary>
        /// Init.
        /// </summary>
        Init = 0x01,

        /// <summary>
        /// Disabled.
        /// </summary>
        Disabled = 0x02,

        /// <summary>
        /// Hold.
        /// </summary>
        Hold = 0x03,

        /// <summary>
        /// Active.
        /// </summary>
        Active = 0x04,

        /// <summary>
        /// Fault.
        /// </summary>
        Fault = 0x05,

        /// <summary>
        /// FaultHold.
        /// </summary>
        FaultHold = 0x06,

        /// <summary>
        /// FaultReaction.
        /// </summary>
        FaultReaction = 0x07
    }
}
