using System.Text;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerInterfaces
{
	using Valrolor.Common;

	/// <summary>
	/// Represents the configuration for the analog position transducers for valrolor-internal devices.
	/// </summary>
	public class AnalogPositionTransducerConfiguration : NotifyPropertyChangedItem, ITransducerConfiguration
	{
		/// <summary>
		/// The device parameter which defines the position value at which 
		/// the transducer signal is minimal.
		/// </summary>
		private NumericDeviceParameter _minimumReferenceParameter;

		/// <summary>
		/// The device parameter which defines the position value at which 
		/// the transducer signal is maximal.
		/// </summary>
		private NumericDeviceParameter _maximumReferenceParameter;

		/// <summary>
		/// The device parameter which defines the actual transducer signal
		/// value at which the position value is minimal.
		/// </summary>
		private NumericDeviceParameter _minimumInterfaceParameter;

		/// <summary>
		/// The device parameter which defines the actual transducer signal
		/// value at which the position value is maximal.
		/// </summary>
		private NumericDeviceParameter _maximumInterfaceParameter;

		/// <summary>
		/// Initializes a new instance of the AnalogPositionTransducerConfiguration class.
		/// </summary>
		public AnalogPositionTransducerConfiguration(TransducerInterface transducerInterface)
		{
			// The description is resolved through a delegate, so the text follows the culture that
			// is active when it is read, not the one active at construction.
			this.LocalizedDescription = new LocalizedString(() => Properties.Resources.ResourceManager.GetString(
				"AnalogPositionTransducerConfiguration_Description"));

			this.TransducerInterface = transducerInterface;
		} // End of the constructor AnalogPositionTransducerConfiguration.

		/// <summary>
		/// Gets the device parameter which defines the position value at which 
		/// the transducer signal is minimal.
		/// </summary>
		public NumericDeviceParameter MinimumReferenceParameter
		{
			get
			{
				// The lookup result is cached only when it is non-null; if the device has no such
				// parameter, every get searches the parameter list again and returns null.
				if (this._minimumReferenceParameter == null)
				{
					// The key is built from the interface number, so interface 2 looks up
					// "drvtrdminitf_2".
					this._minimumReferenceParameter = this.TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
						"drvtrdminitf_" + this.TransducerInterface.Number) as NumericDeviceParameter;
				} // End if.

				return this._minimumReferenceParameter;
			} // End of the get.
		} // End of the property MinimumReferenceParameter.

		/// <summary>
		/// Gets the device parameter which defines the position value at which 
		/// the transducer signal is maximal.
		/// </summary>
		public NumericDeviceParameter MaximumReferenceParameter
		{
			get
			{
				if (this._maximumReferenceParameter == null)
				{
					// Same caching rule as above: a missing parameter is searched for again on
					// each access.
					this._maximumReferenceParameter = this.TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
						"drvtrdmaxitf_" + this.TransducerInterface.Number) as NumericDeviceParameter;
				} // End if.

				return this._maximumReferenceParameter;
			} // End of the get.
		} // End of the property MaximumReferenceParameter.

		/// <summary>
		/// Gets the device parameter which defines the actual transducer signal
		/// value at which the position value is minimal.
		/// </summary>
		public NumericDeviceParameter MinimumInterfaceParameter
		{
			get
			{
				if (this._minimumInterfaceParameter == null)
				{
					// The parameter name is resolved per interface number, so each interface of
					// the same device gets its own parameter.
					this._minimumInterfaceParameter = this.TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
						"drvtrdminref_" + this.TransducerInterface.Number) as NumericDeviceParameter;
				} // End if.

				return this._minimumInterfaceParameter;
			} // End of the get.
		} // End of the property MinimumInterfaceParameter.

		/// <summary>
		/// Gets the device parameter which defines the actual transducer signal
		/// value at which the position value is maximal.
		/// </summary>
		public NumericDeviceParameter MaximumInterfaceParameter
		{
			get
			{
				if (this._maximumInterfaceParameter == null)
				{
					this._maximumInterfaceParameter = this.TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
						"drvtrdmaxref_" + this.TransducerInterface.Number) as NumericDeviceParameter;
				} // End if.

				return this._maximumInterfaceParameter;
			} // End of the get.
		} // End of the property MaximumInterfaceParameter.


		/// <summary>
		/// Analog transducers have no encoder bit size, so this always returns null; callers must
		/// handle null for this configuration.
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

	} // End of the class AnalogPositionTransducerConfiguration.

}
