namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ParameterList
{
	/// <summary>
	/// The context defines which data items are visible in the parameter list.
	/// </summary>
	public enum ParameterListContext
	{
		/// <summary>
		/// Default context which displays all device parameters.
		/// </summary>
		Default,

		/// <summary>
		/// Context which displays the custom device parameter configured in the device profile.
		/// </summary>
		CustomDeviceParameter,

		/// <summary>
		/// Context which displays the data logger trigger device parameter.
		/// </summary>
		DataLoggerTrigger,

		/// <summary>
		/// Context which displays the data logger logging channel 1 device parameter.
		/// </summary>
		DataLoggerChannel1,

		/// <summary>
		/// Context which displays the data logger logging channel 2 device parameter.
		/// </summary>
		DataLoggerChannel2,

		/// <summary>
		/// Context which displays the data logger logging channel 3 device parameter.
		/// </summary>
		DataLoggerChannel3,

		/// <summary>
		/// Context which displays the data logger logging channel 4 device parameter.
		/// </summary>
		DataLoggerChannel4,

		/// <summary>
		/// Context which displays the CanOpen RPDO parameter configuration.
		/// </summary>
		CanOpenRpdoConfiguration,

		/// <summary>
		/// Context which displays the CanOpen RPDO parameter configuration.
		/// </summary>
		/// <remarks>
		/// This context does not show the 'IO Configuration' enum parameter and is to be used to configure local OEM configurations.
		/// </remarks>
		LocalCanOpenRpdoConfiguration,

		/// <summary>
		/// Context which displays the EtherCat RPDO parameter configuration.
		/// </summary>
		EtherCatRpdoConfiguration,

		/// <summary>
		/// Context which displays the Powerlink RPDO parameter configuration.
		/// </summary>
		PowerlinkRpdoConfiguration,

		/// <summary>
		/// Context which displays the CanOpen TPDO parameter configuration.
		/// </summary>
		CanOpenTpdoConfiguration,

		/// <summary>
		/// Context which displays the CanOpen TPDO parameter configuration.
		/// </summary>
		/// <remarks>
		/// This context does not show the 'IO Configuration' enum parameter and is to be used to configure local OEM configurations.
		/// </remarks>
		LocalCanOpenTpdoConfiguration,

		/// <summary>
		/// Context which displays the EtherCat TPDO parameter configuration.
		/// </summary>
		EtherCatTpdoConfiguration,

		/// <summary>
		/// Context which displays the Powerlink TPDO parameter configuration.
		/// </summary>
		PowerlinkTpdoConfiguration
	}
}
