namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
	/// <summary>
	/// The flow direction is used to indicate the reference direction.
	/// </summary>
	public enum ControllerReferenceDirection
	{
		/// <summary>
		/// The reference is suppose to be from left to right.
		/// </summary>
		LeftToRight,

		/// <summary>
		/// The reference is suppose to be from right to left.
		/// </summary>
		RightToLeft,

		/// <summary>
		/// The reference is suppose to be from top to bottom.
		/// </summary>
		TopToBottom,

		/// <summary>
		/// The reference is suppose to be from bottom to top.
		/// </summary>
		BottomToTop,
	}
}
