namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.NodeIdAndBitRateConfiguration
{
	/// <summary>
	/// The connection mode to the device.
	/// </summary>
	public enum ConnectionMode
	{
		/// <summary>
		/// Unknown communication mode.
		/// </summary>
		Unknown,

		/// <summary>
		/// Units connected by a serial connection.
		/// </summary>
		Local,

		/// <summary>
		/// Valve communication over CAN Open.
		/// </summary>
		CanOpen,

		/// <summary>
		/// Valve communication over Profibus, Sercos, ...
		/// </summary>
		NonCanOpen,

		/// <summary>
		/// Valve communication over CAN Open layer setting services.
		/// </summary>
		LSS
	}
}
