namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.NodeIdAndBitRateConfiguration
{
	/// <summary>
	/// The fieldbus adapter type is used to set the node id and bit rate of a device connected to a local or wide fieldbus master.
	/// </summary>
	public enum FieldBusAdapterType
	{
		/// <summary>
		/// Unknown fieldbus adapter type
		/// </summary>
		Unknown,

		/// <summary>
		/// Fieldbus master connected to a local serial connection.
		/// </summary>
		Local,

		/// <summary>
		/// Fieldbus master connected to network (e.g. Profibus).
		/// </summary>
		Wide
	}
}
