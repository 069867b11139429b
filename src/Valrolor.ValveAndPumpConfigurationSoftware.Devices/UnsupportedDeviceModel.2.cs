/*
 * Device model whose initialization runs only from the Available or FailedInitialize state: it
 * calls the base initialization, then sets progress to 100 and the state to Initialized.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    using Valrolor.ValveAndPumpConfigurationSoftware.Services;

    public class UnsupportedDeviceModel : DeviceModel
    {
        public UnsupportedDeviceModel(IDeviceShell deviceShell) : base(deviceShell)
        {
        }

        public override void Initialize(AccessLevel accessLevel)
        {
            if (this.State != DeviceModelState.Available && this.State != DeviceModelState.FailedInitialize)
            {
                return;
            }

            base.Initialize(accessLevel);

            this.InitializationProgress = 100m;

            this.State = DeviceModelState.Initialized;
        }
    }
}
