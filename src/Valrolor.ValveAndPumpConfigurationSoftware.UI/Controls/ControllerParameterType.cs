using System;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
	/// <summary>
	/// Enumeration of supported controller parameter types.
	/// </summary>
	public enum ControllerParameterType
	{
		/// <summary>
		/// None parameter is configured.
		/// </summary>
		None = 0,

		/// <summary>
		/// Gain type.
		/// </summary>
		Gain,

		/// <summary>
		/// Gain curve type.
		/// </summary>
		GainCurve,

		/// <summary>
		/// In out type.
		/// </summary>
		InOut,

		/// <summary>
		/// Limit type.
		/// </summary>
		Limit,

		/// <summary>
		/// Negative ramp type.
		/// </summary>
		NegRamp,

		/// <summary>
		/// Positive negative ramp type.
		/// </summary>
		PosNegRamp,

		/// <summary>
		/// Positive ramp type.
		/// </summary>
		PosRamp,

		/// <summary>
		/// Ramp type.
		/// </summary>
		Ramp,

		/// <summary>
		/// Min max range type.
		/// </summary>
		Range,

		/// <summary>
		/// Min max window type.
		/// </summary>
		Window,


		/// <summary>
		/// Headline.
		/// </summary>
		/// <remarks>
		/// Head is only for GenWeb, and means a line which includes only a description (no parameter).
		/// </remarks>
		Headline,
	}
}
