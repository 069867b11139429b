using System.Text;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerInterfaces
{
	using Valrolor.Common;

	/// <summary>
	/// Represents the configuration for the binary SSI position transducers for valrolor-internal devices.
	/// </summary>
	public class SsiBinaryPositionTransducerConfiguration : NotifyPropertyChangedItem, ITransducerConfiguration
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
		/// Initializes a new instance of the <see cref="SsiBinaryPositionTransducerConfiguration" />
		/// class.
		/// </summary>
		public SsiBinaryPositionTransducerConfiguration(TransducerInterface transducerInterface)
		{
			// The description is resolved lazily, so it follows the culture active when it is
			// read.
			this.LocalizedDescription = new LocalizedString(() => Properties.Resources.ResourceManager.GetString(
				"SsiBinaryPositionTransducerConfiguration_Description"));

			this.TransducerInterface = transducerInterface;
		} // End of the constructor SsiBinaryPositionTransducerConfiguration.

		/// <summary>
		/// Gets the device parameter which stores the resolution on position value of the transducer.
		/// </summary>
		public NumericDeviceParameter PositionResolutionParameter
		{
			get
			{
				// This shares the "drvtrdres_" key with the gray code and incremental
				// configurations. A null result is not cached.
				if (this._positionResolutionParameter == null)
				{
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
					// The offset lookup repeats on each get until the parameter is found.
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
				// Like the gray code configuration, this resolves a real bit size parameter. Null
				// means the device does not expose "drvtrdbitsiz_" for this interface.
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

	} // End of the class SsiBinaryPositionTransducerConfiguration.

}
