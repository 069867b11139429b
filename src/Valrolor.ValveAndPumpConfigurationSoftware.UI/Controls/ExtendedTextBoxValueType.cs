namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
	/// <summary>
	/// Specifies the extended text box value types.
	/// </summary>
	public enum ExtendedTextBoxValueType
	{
		/// <summary>
		/// No specific value type defined.
		/// </summary>
		None,

		/// <summary>
		/// Integer value.
		/// </summary>
		Integer,

		/// <summary>
		/// Hexadecimal value.
		/// </summary>
		Hex,

		/// <summary>
		/// Percentage value.
		/// </summary>
		Percentage,

		/// <summary>
		/// Double value.
		/// </summary>
		Double
	}
}
