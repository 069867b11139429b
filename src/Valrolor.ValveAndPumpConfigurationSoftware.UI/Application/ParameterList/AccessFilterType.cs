namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ParameterList
{
	/// <summary>
	/// The type used to filter the data items based on the read/write access.
	/// </summary>
	public enum AccessFilterType
	{
		/// <summary>
		/// All data items
		/// </summary>
		All,

		/// <summary>
		/// Read and write access
		/// </summary>
		ReadableAndWritable,

		/// <summary>
		/// Read only access
		/// </summary>
		ReadOnly,

		/// <summary>
		/// Write only access
		/// </summary>
		WriteOnly,
	}
}
