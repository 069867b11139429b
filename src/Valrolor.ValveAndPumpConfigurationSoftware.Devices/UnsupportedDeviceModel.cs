using Valrolor.ValveAndPumpConfigurationSoftware.Services;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    /// <summary>
    /// Unsupported Device Model.
    /// </summary>
    public class UnsupportedDeviceModel : DeviceModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnsupportedDeviceModel"/> class.
        /// </summary>
        /// <param name="deviceShell">The device shell.</param>
        public UnsupportedDeviceModel(IDeviceShell deviceShell)
            :base(deviceShell)
        {
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <param name="accessLevel">The access level.</param>
        public override void Initialize(AccessLevel accessLevel)
        {
            // Initialization runs only from Uninitialized or FailedInitialize. A later call after
            // success does nothing, and a failed attempt can be retried.
            if (State != DeviceModelState.Uninitialized && State != DeviceModelState.FailedInitialize)
                return;

            base.Initialize(accessLevel);
            // Nothing device-specific is loaded, so progress jumps straight to 100 once base
            // initialization returns.
            InitializationProgress = 100;
            State = DeviceModelState.Initialized;
        }
    }
}
