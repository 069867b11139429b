namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ParameterList
{
	/// <summary>
	/// Columns that can be selected to sort the parameter list.
	/// </summary>
	public enum SortColumn
	{
		/// <summary>
		/// Sorts the parameters by CanOpen address.
		/// </summary>
		CanOpenAddress,

		/// <summary>
		/// Sorts the parameters by ProfibusDP address.
		/// </summary>
		ProfibusAddress,

		/// <summary>
		/// Sorts the parameters by Sercos address.
		/// </summary>
		SercosAddress,

		/// <summary>
		/// Sorts the parameters by short name.
		/// </summary>
		ShortName,

		/// <summary>
		/// Sorts the parameters by parameter name.
		/// </summary>
		ParameterName,

		/// <summary>
		/// Sorts the parameters by download XML index.
		/// </summary>
		FirmwareXmlIndex,

		/// <summary>
		/// Sorts the parameters by object code.
		/// </summary>
		ObjectCode,
	}
}
