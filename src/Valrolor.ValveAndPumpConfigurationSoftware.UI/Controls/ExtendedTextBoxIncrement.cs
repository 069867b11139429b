namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
	/// <summary>
	/// Specifies the extended text box value increment types.
	/// </summary>
	public enum ExtendedTextBoxIncrement
	{
		/// <summary>
		/// The value will be incremented by 1000.
		/// </summary>
		I1000,

		/// <summary>
		/// The value will be incremented by 100.
		/// </summary>
		I100,

		/// <summary>
		/// The value will be incremented by 10.
		/// </summary>
		I10,

		/// <summary>
		/// The value will be incremented by 1.
		/// </summary>
		I1,

		/// <summary>
		/// The value will be incremented by 0.1.
		/// </summary>
		D1,

		/// <summary>
		/// The value will be incremented by 0.01.
		/// </summary>
		D01,

		/// <summary>
		/// The value will be incremented by 0.001.
		/// </summary>
		D001
	}
}
