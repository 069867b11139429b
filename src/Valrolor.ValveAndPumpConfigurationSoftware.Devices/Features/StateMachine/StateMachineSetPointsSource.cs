using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine
{
    /// <summary>
    /// Stores the StateMachineSetPointsSource from 0x70 in the runtime status model for the device observation.
    /// </summary>
    public enum StateMachineSetPointsSource
    {
        /// <summary>
        /// The setpoint source is not defined, because no status has been received
        /// </summary>
        Unknown,
        /// <summary>
        /// The command interface is set to FieldBus, setpoints comes from FieldBus to the device.
        /// </summary>
        FieldBus,
        /// <summary>
        /// The command interface is set to Local, setpoints from local source like internal generator in logic board or LVDT sensor for the device.
        /// </summary>
        Local,
        /// <summary>
        /// The device is in hold configuration and connected to teststand, setpoints are overwritten from logic board, synchronized with active configuration.
        /// </summary>
        HoldConfiguration
    }
}
