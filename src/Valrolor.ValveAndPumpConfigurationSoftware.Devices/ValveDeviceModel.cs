using System.Globalization;
using System.Threading;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    /// <summary>
    /// Represents a platform of a specified group of valve devices.
    /// </summary>
    public abstract class ValveDeviceModel : HydraulicDeviceModel
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of <see cref="ValveDeviceModel"/>.
        /// </summary>
        /// <param name="deviceShell"><see cref="IDeviceShell"/> of the valve device (e.g. fieldbus adapter).</param>
        protected ValveDeviceModel(IDeviceShell deviceShell)
            : base(deviceShell)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the stage type.
        /// </summary>
        public override StageType StageType
        {
            get
            {
                return DeviceCapabilityDeviceParameter != null && BitOperations.IsBitSet(DeviceCapabilityDeviceParameter.Value, 13)
                           ? StageType.DualStage
                           : StageType.SingleStage;
            }
        }

        /// <summary>
        /// Gets the <see cref="DeviceParameter"/> for configuring the control modes.
        /// </summary>
        public IntegerDeviceParameter ControlModeDeviceParameter { get; protected set; }

        /// <summary>
        /// Gets the <see cref="DeviceParameter"/> holding the device capabilities.
        /// </summary>
        protected IntegerDeviceParameter DeviceCapabilityDeviceParameter { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="ValveController"/> feature.
        /// </summary>
        public ValveController ValveController
        {
            get { return Controller as ValveController; }
            protected set { Controller = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns true if the specified parameters belong to a valve device.
        /// </summary>
        /// <param name="vendorId">OEM ID.</param>
        /// <param name="deviceProfileNumber">Device profile number (application type).</param>
        /// <param name="deviceCapability">Device capability bit set</param>
        /// <returns>True if the specified parameters belong to a valve device.</returns>
        protected static bool IsValve(long vendorId, long deviceProfileNumber, long deviceCapability)
        {
            return IsHydraulicDevice(vendorId, deviceProfileNumber) &&
                   !BitOperations.IsBitSet(deviceCapability, 12);
        }

        /// <summary>
        /// Initializes all supported features of the device.
        /// </summary>
        protected override void InitializeDeviceModelFeatures()
        {
            base.InitializeDeviceModelFeatures();
        }

        /// <summary>
        /// Gets a specified string from the resource file.
        /// </summary>
        /// <param name="key">The name of the string to find.</param>
        /// <param name="cultureInfo">The <see cref="CultureInfo" /> to use.If value is null,
        /// use the current user interface culture of the current thread.</param>
        /// <exception cref="T:System.Resources.MissingManifestResourceException">
        /// <paramref name="key" /> is marked as protected via the ResXFileRef.Text attribute meta-data of an
        ///     embedded resource.
        /// </exception>
        /// <returns>
        /// The value of resource, localized for the specified culture, or null
        ///     if key was not found.
        /// </returns>
        /// <exception cref="T:System.Resources.MissingManifestResourceException">
        /// The main assembly does not contain a Resources object.
        /// </exception>
        /// <exception cref="T:System.Resources.MissingSatelliteAssemblyException">
        /// The satellite assemblies for the specified culture were not found.
        /// </exception>
        /// <exception cref="T:System.InvalidOperationException">
        /// The resource contains another type than string or there is no resources at all for the specified
        ///     culture.
        /// </exception>
        public override string GetResourceString(string key, CultureInfo cultureInfo = null)
        {
            try
            {
                return ValveDeviceModelResources.ResourceManager.GetString(key, cultureInfo ?? Thread.CurrentThread.CurrentUICulture) ?? base.GetResourceString(key, cultureInfo);
            }
            catch
            {
                return base.GetResourceString(key, null);
            }
        }
        #endregion
    }
}
