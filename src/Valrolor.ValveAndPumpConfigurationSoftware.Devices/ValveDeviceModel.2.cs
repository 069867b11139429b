/*
 * Base class for valve device models. It derives the stage type from bit 13 of the device
 * capability parameter and reports a single stage while that parameter is unset. IsValve treats a
 * hydraulic device as a valve when bit 12 of the capability value is clear. Resource strings come
 * from the valve resources first, then from the base model.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    using Valrolor.Common;
    using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller;
    using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Device;

    public abstract class ValveDeviceModel : HydraulicDeviceModel
    {
        protected ValveDeviceModel(IDeviceShell deviceShell) : base(deviceShell)
        {
        }

        public override StageType StageType
        {
            get
            {
                return DeviceCapabilityDeviceParameter != null && BitOperations.IsBitSet(DeviceCapabilityDeviceParameter.Value, 13) ? StageType.DualStage : StageType.SingleStage;
            }
        }

        public IntegerDeviceParameter ControlModeDeviceParameter { get; protected set; }

        protected IntegerDeviceParameter DeviceCapabilityDeviceParameter { get; set; }

        public ValveController ValveController
        {
            // This is null when Controller is not a ValveController.
            get { return this.Controller as ValveController; }
            protected set { this.Controller = value; }
        }

        protected static bool IsValve(long vendorId, long deviceProfileNumber, long deviceCapability)
        {
            return HydraulicDeviceModel.IsHydraulicDevice(vendorId, deviceProfileNumber) && !BitOperations.IsBitSet(deviceCapability, 12);
        }

        protected override void InitializeDeviceModelFeatures()
        {
            base.InitializeDeviceModelFeatures();
        }

        public override string GetResourceString(string key, System.Globalization.CultureInfo cultureInfo = null)
        {
            try
            {
                // The current UI culture is used when none is given. A key missing from the valve
                // resources falls back to the base with the caller's cultureInfo.
                return Properties.ValveDeviceModelResources.ResourceManager.GetString(key, cultureInfo ?? System.Threading.Thread.CurrentThread.CurrentUICulture) ?? base.GetResourceString(key, cultureInfo);
            }
            catch
            {
                // On any exception, the base lookup runs without a culture argument.
                return base.GetResourceString(key);
            }
        }
    }
}
