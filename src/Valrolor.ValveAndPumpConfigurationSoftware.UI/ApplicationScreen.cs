namespace Valrolor.ValveAndPumpConfigurationSoftware.UI
{
	/// <summary>
	/// Enumeration of known software applications screen
	/// </summary>
	public enum ApplicationScreen
	{
		/// <summary>
		/// Application Start screen.
		/// </summary>
		StartScreen,

		/// <summary>
		/// The Application main screen, with all tabs.
		/// </summary>
		MainScreen,
	}
}
