namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.AddDevice
{
	/// <summary>
	/// Enumeration of configuration steps
	/// </summary>
	public enum ConfigurationStep
	{
		/// <summary>
		/// The device model selection step.
		/// </summary>
		SelectDeviceType = 1,

		/// <summary>
		/// The device configuration step.
		/// </summary>
		DeviceConfiguration = 2,

		/// <summary>
		/// The valve options configuration step.
		/// </summary>
		ConfigureValveOptions = 3,

		/// <summary>
		/// The device identification step.
		/// </summary>
		DeviceIdentification = 4,
	}
}
