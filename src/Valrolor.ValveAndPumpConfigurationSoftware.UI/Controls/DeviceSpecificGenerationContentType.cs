namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
	/// <summary>
	/// Enumerates the device generation specific content type
	/// </summary>
	public enum DeviceSpecificGenerationContentType
	{
		/// <summary>
		/// No device specific content.
		/// </summary>
		None = 0,

		/// <summary>
		/// Device specific DIV content.
		/// </summary>
		/// <remarks>
		/// DIV means: <see cref="DeviceGeneration"/>.Dcv4 and <see cref="CompositeModelBuilder"/>.DcvIv
		/// </remarks>
		Div,

		/// <summary>
		/// Device specific NVCE content.
		/// </summary>
		/// <remarks>
		/// NVCE means: <see cref="DeviceGeneration"/>.NeuDcv4
		/// </remarks>
		Nvce,

		/// <summary>
		/// Device specific X-15 content.
		/// </summary>
		/// <remarks>
		/// X-15 means: <see cref="DeviceGeneration"/>.Dcv4 and NOT <see cref="CompositeModelBuilder"/>.DcvIv
		/// </remarks>
		X15,

		/// <summary>
		/// Device specific DCV4 content.
		/// </summary>
		/// <remarks>
		/// DCV4 means: <see cref="DeviceGeneration"/>.Dcv4
		/// </remarks>
		DCV4
	}
}
