namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.AddDevice
{
	/// <summary>
	/// Enumeration of supported device types
	/// </summary>
	public enum DeviceType
	{
		/// <summary>
		/// Digital control valves
		/// </summary>
		DigitalControlValve,

		/// <summary>
		/// Axis control valves like X-15
		/// </summary>
		AxisControlValve,

		/// <summary>
		/// Radial-Piston pumps
		/// </summary>
		RadialPistonPump
	}
}
