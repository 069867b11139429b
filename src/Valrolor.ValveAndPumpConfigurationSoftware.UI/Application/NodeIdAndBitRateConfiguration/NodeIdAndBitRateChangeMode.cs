namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.NodeIdAndBitRateConfiguration
{
	/// <summary>
	/// The mode to change node id and bit rate.
	/// </summary>
	public enum NodeIdAndBitRateChangeMode
	{
		/// <summary>
		/// Set node id and bit rate by lss.
		/// </summary>
		LSS,

		/// <summary>
		/// Set node id and bit rate value.
		/// </summary>
		Local,

		/// <summary>
		/// Set node id and bit rate over CAN.
		/// </summary>
		CanOpen,

		/// <summary>
		/// Set node id and bit rate over Profibus.
		/// </summary>
		Profibus
	}
}
