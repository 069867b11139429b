namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
	/// <summary>
	/// The device parameter control layout.
	/// </summary>
	public enum DeviceParameterControlLayout
	{
		/// <summary>
		/// The default standard layout.
		/// </summary>
		Standard,

		/// <summary>
		/// The small layout.
		/// </summary>
		Small
	}
}
