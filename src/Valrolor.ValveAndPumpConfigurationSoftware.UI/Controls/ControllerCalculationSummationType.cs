namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
	/// <summary>
	/// Enumeration of supported controller calculation summation types.
	/// </summary>
	public enum ControllerCalculationSummationType
	{
		/// <summary>
		/// None of the inputs will be added/subtracted
		/// </summary>
		None = 0,

		/// <summary>
		/// The minus input will be subtracted from the feedback
		/// </summary>
		Minus,

		/// <summary>
		/// The plus input will be added to the feedback
		/// </summary>
		Plus
	}
}
