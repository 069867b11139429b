using System.Text;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerInterfaces
{
	using Valrolor.Common;

	/// <summary>
	/// Configuration for general transducers. Each setting is looked up under a "trdgen" key first
	/// and a "drvtrdgen" key second, so either naming scheme on the device is accepted.
	/// </summary>
	public class GeneralTransducerConfiguration : NotifyPropertyChangedItem, ITransducerConfiguration
	{
		private NumericDeviceParameter _minimumParameter;
		private NumericDeviceParameter _maximumParameter;
		private NumericDeviceParameter _signalMinimumParameter;
		private NumericDeviceParameter _signalMaximumParameter;
		private NumericDeviceParameter _offsetParameter;

		public GeneralTransducerConfiguration(TransducerInterface transducerInterface)
		{
			// The description is resolved lazily through the delegate, so it follows the culture
			// active when it is read.
			this.LocalizedDescription = 
				new LocalizedString(() => Properties.Resources.ResourceManager.GetString("GeneralTransducerConfiguration_Description"));

			this.TransducerInterface = transducerInterface;
		}

		public NumericDeviceParameter MinimumParameter
		{
			get
			{
				// The first lookup uses the "trdgen" name; a hit here is cached and the second
				// lookup is skipped on later calls.
				if (this._minimumParameter == null)
				{
					this._minimumParameter = this.TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
						"trdgenmin_" + this.TransducerInterface.Number) as NumericDeviceParameter;
				}
				// Fallback for devices that name the parameter with the "drv" prefix. If neither
				// name exists, the field stays null and both lookups run again on the next get.
				if (this._minimumParameter == null)
				{
					this._minimumParameter = this.TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
						"drvtrdgenmin_" + this.TransducerInterface.Number) as NumericDeviceParameter;
				} // End if.

				return this._minimumParameter;
			} // End of the get.
		} // End of the property MinimumParameter.

		public NumericDeviceParameter MaximumParameter
		{
			get
			{
				if (this._maximumParameter == null)
				{
					this._maximumParameter = this.TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
						"trdgenmax_" + this.TransducerInterface.Number) as NumericDeviceParameter;
				}
				// Same two-step lookup as MinimumParameter; swapping the order would change which
				// parameter wins on a device that exposes both names.
				if (this._maximumParameter == null)
				{
					this._maximumParameter = this.TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
						"drvtrdgenmax_" + this.TransducerInterface.Number) as NumericDeviceParameter;
				} // End if.

				return this._maximumParameter;
			} // End of the get.
		} // End of the property MaximumParameter.

		public NumericDeviceParameter SignalMinimumParameter
		{
			get
			{
				if (this._signalMinimumParameter == null)
				{
					this._signalMinimumParameter = this.TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
						"trdgensigmin_" + this.TransducerInterface.Number) as NumericDeviceParameter;
				}
				// The fallback runs only when the "trdgensigmin" name is not found or is not a
				// NumericDeviceParameter.
				if (this._signalMinimumParameter == null)
				{
					this._signalMinimumParameter = this.TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
						"drvtrdgensigmin_" + this.TransducerInterface.Number) as NumericDeviceParameter;
				} // End if.

				return this._signalMinimumParameter;
			} // End of the get.
		} // End of the property SignalMinimumParameter.

		public NumericDeviceParameter SignalMaximumParameter
		{
			get
			{
				if (this._signalMaximumParameter == null)
				{
					this._signalMaximumParameter = this.TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
						"trdgensigmax_" + this.TransducerInterface.Number) as NumericDeviceParameter;
				}
				if (this._signalMaximumParameter == null)
				{
					this._signalMaximumParameter = this.TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
						"drvtrdgensigmax_" + this.TransducerInterface.Number) as NumericDeviceParameter;
				} // End if.

				return this._signalMaximumParameter;
			} // End of the get.
		} // End of the property SignalMaximumParameter.

		public NumericDeviceParameter OffsetParameter
		{
			get
			{
				if (this._offsetParameter == null)
				{
					this._offsetParameter = this.TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
						"trdgenofs_" + this.TransducerInterface.Number) as NumericDeviceParameter;
				}
				// The offset uses the same precedence rule: the "trdgenofs" name first, then the
				// "drvtrdgenofs" name.
				if (this._offsetParameter == null)
				{
					this._offsetParameter = this.TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
						"drvtrdgenofs_" + this.TransducerInterface.Number) as NumericDeviceParameter;
				} // End if.

				return this._offsetParameter;
			} // End of the get.
		} // End of the property OffsetParameter.

		/// <summary>
		/// General transducers have no encoder bit size; this always returns null.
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

	} // End of the class GeneralTransducerConfiguration.

}
