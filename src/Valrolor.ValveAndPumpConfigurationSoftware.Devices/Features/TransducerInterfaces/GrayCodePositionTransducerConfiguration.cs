using System.Text;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerInterfaces
{
	using Valrolor.Common;

	/// <summary>
	/// Represents the configuration for the binary gray code position transducers for valrolor-internal devices.
	/// </summary>
	public class GrayCodePositionTransducerConfiguration : NotifyPropertyChangedItem, ITransducerConfiguration
	{
		/// <summary>
		/// The device parameter which stores the resolution on position value of the transducer.
		/// </summary>
		private NumericDeviceParameter _positionResolutionParameter;

		/// <summary>
		/// The device parameter which stores the offset of the position.
		/// </summary>
		private NumericDeviceParameter _positionOffsetParameter;

		/// <summary>
		/// The device parameter which stores the bitsize of the encoder.
		/// </summary>
		private NumericDeviceParameter _ssiEncoderBitSizeDeviceParameter;

		/// <summary>
		/// Initializes a new instance of the <see cref="GrayCodePositionTransducerConfiguration" />
		/// class.
		/// </summary>
		public GrayCodePositionTransducerConfiguration(TransducerInterface transducerInterface)
		{
			// The description is resolved lazily, so it follows the culture active when it is
			// read.
			this.LocalizedDescription = new LocalizedString(() => Properties.Resources.ResourceManager.GetString(
				"GrayCodePositionTransducerConfiguration_Description"));

			this.TransducerInterface = transducerInterface;
		} // End of the constructor GrayCodePositionTransducerConfiguration.

		/// <summary>
		/// Gets the device parameter which stores the resolution on position value of the transducer.
		/// </summary>
		public NumericDeviceParameter PositionResolutionParameter
		{
			get
			{
				// This uses the same "drvtrdres_" key as the incremental and SSI configurations,
				// so these configurations read the same device parameter for a given interface
				// number.
				if (this._positionResolutionParameter == null)
				{
					// A null result is not cached, so a missing parameter causes a new search on
					// every access.
					this._positionResolutionParameter = this.TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
						"drvtrdres_" + this.TransducerInterface.Number) as NumericDeviceParameter;
				} // End if.

				return this._positionResolutionParameter;
			} // End of the get.
		} // End of the property PositionResolutionParameter.

		/// <summary>
		/// Gets the device parameter which stores the offset of the position.
		/// </summary>
		public NumericDeviceParameter PositionOffsetParameter
		{
			get
			{
				if (this._positionOffsetParameter == null)
				{
					this._positionOffsetParameter = this.TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
						"drvtrdofs_" + this.TransducerInterface.Number) as NumericDeviceParameter;
				} // End if.

				return this._positionOffsetParameter;
			} // End of the get.
		} // End of the property PositionOffsetParameter.

		/// <summary>
		/// Gets the device parameter which stores the bitsize of the encoder.
		/// </summary>
		public NumericDeviceParameter SsiEncoderBitSizeDeviceParameter
		{
			get
			{
				// Unlike the analog, general, incremental and pressure configurations, this one
				// looks up a real bit size parameter, under the key "drvtrdbitsiz_" plus the
				// interface number.
				if (this._ssiEncoderBitSizeDeviceParameter == null)
				{
					this._ssiEncoderBitSizeDeviceParameter = this.TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
						"drvtrdbitsiz_" + this.TransducerInterface.Number) as NumericDeviceParameter;
				} // End if.

				return this._ssiEncoderBitSizeDeviceParameter;
			} // End of the get.
		} // End of the property SsiEncoderBitSizeDeviceParameter.

		/// <summary>
		/// Gets the human readable and localizable description of the configuration.
		/// </summary>
		public LocalizedString LocalizedDescription { get; private set; }

		/// <summary>
		/// Gets the transducer interface instance which holds this configuration.
		/// </summary>
		public TransducerInterface TransducerInterface { get; private set; }

	} // End of the class GrayCodePositionTransducerConfiguration.

}
