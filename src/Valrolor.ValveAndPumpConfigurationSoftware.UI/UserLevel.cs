namespace Valrolor.ValveAndPumpConfigurationSoftware.UI
{
	/// <summary>
	/// Enumeration of known software user levels
	/// </summary>
	public enum UserLevel
	{
		/// <summary>
		/// Default user level, for NON XML parameters
		/// </summary>
		Default,
		
		/// <summary>
		/// Valrolor user level, for XML parameters
		/// </summary>
		Valrolor,

		/// <summary>
		/// Teststand user level, for XML parameters
		/// </summary>
		Teststand,

		/// <summary>
		/// Firmware Developer user level, for XML parameters, and some other special ones
		/// </summary>
		FWDeveloper,

		/// <summary>
		/// Debug user level, for XML parameters, and some other special ones
		/// </summary>
		Debug,

		/// <summary>
		/// Developer user level, for XML parameters, and some other special ones
		/// </summary>
		Developer
	}
}
