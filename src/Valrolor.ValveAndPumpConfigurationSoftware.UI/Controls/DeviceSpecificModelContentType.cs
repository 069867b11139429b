namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
	/// <summary>
	/// Enumerates the device model specific content type
	/// </summary>
	public enum DeviceSpecificModelContentType
	{
		/// <summary>
		/// No device specific content.
		/// </summary>
		None = 0,

		/// <summary>
		/// Device specific axis control valve content.
		/// </summary>
		AxisControlValve,

		/// <summary>
		/// Device specific digital control valve content.
		/// </summary>
		DigitalControlValve,

		/// <summary>
		/// Device specific radial-piston pump content.
		/// </summary>
		RadialPistonPump
	}
}
