namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
	/// <summary>
	/// Enumeration of supported controller calculation types.
	/// </summary>
	public enum ControllerCalculationType
	{
		/// <summary>
		/// Limit the controller output to the specified max value.
		/// </summary>
		Maximum,

		/// <summary>
		/// Limit the controller output to the specified min value.
		/// </summary>
		Minimum,

		/// <summary>
		/// The feedback will be multiplied by the multiply input.
		/// </summary>
		Multiplication,

		/// <summary>
		/// The feedback will be divided by the divide input.
		/// </summary>
		Division,

		/// <summary>
		/// The plus and minus input will be added or subtracted to the feedback.
		/// </summary>
		Summation
	}
}
