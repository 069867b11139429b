using System.Text;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerInterfaces
{
	using Valrolor.Common;

	/// <summary>
	/// Represents the configuration for the incremental position transducers for valrolor-internal devices.
	/// </summary>
	public class IncrementalPositionTransducerConfiguration : NotifyPropertyChangedItem, ITransducerConfiguration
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
		/// Initializes a new instance of the <see cref="IncrementalPositionTransducerConfiguration" />
		/// class.
		/// </summary>
		public IncrementalPositionTransducerConfiguration(TransducerInterface transducerInterface)
		{
			// The description is resolved lazily, so it follows the culture active when it is
			// read.
			this.LocalizedDescription = new LocalizedString(() => Properties.Resources.ResourceManager.GetString(
				"IncrementalPositionTransducerConfiguration_Description"));

			this.TransducerInterface = transducerInterface;
		} // End of the constructor

		/// <summary>
		/// Gets the device parameter which stores the resolution on position value of the transducer.
		/// </summary>
		public NumericDeviceParameter PositionResolutionParameter
		{
			get
			{
				// The key matches the gray code and SSI configurations, so switching between these
				// configurations keeps the same device parameter.
				if (this._positionResolutionParameter == null)
				{
					this._positionResolutionParameter = this.TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
						"drvtrdres_" + this.TransducerInterface.Number) as NumericDeviceParameter;
				} // End if.

				return this._positionResolutionParameter;
			} // End of the get.
		} // End of the property PositionResolutionParameter

		/// <summary>
		/// Gets the device parameter which stores the offset of the position.
		/// </summary>
		public NumericDeviceParameter PositionOffsetParameter
		{
			get
			{
				if (this._positionOffsetParameter == null)
				{
					// A null result is not cached; each get repeats the search until the parameter
					// exists.
					this._positionOffsetParameter = this.TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
						"drvtrdofs_" + this.TransducerInterface.Number) as NumericDeviceParameter;
				} // End if.

				return this._positionOffsetParameter;
			} // End of the get.
		} // End of the property PositionOffsetParameter

		/// <summary>
		/// Incremental transducers have no encoder bit size; this always returns null.
		/// </summary>
		public IntegerDeviceParameter SsiEncoderBitSizeDeviceParameter
		{
			get
			{
				return null;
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

	} // End of the class IncrementalPositionTransducerConfiguration.

}
