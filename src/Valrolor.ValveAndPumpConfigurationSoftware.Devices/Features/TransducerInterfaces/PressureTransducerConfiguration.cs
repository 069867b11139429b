using System.Globalization;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerInterfaces
{
	using Valrolor.Common;

	/// <summary>
	/// Represents the configuration for the pressure transducers for valrolor-digiflex devices.
	/// </summary>
	public class PressureTransducerConfiguration : NotifyPropertyChangedItem, ITransducerConfiguration
	{
		/// <summary>
		/// The device parameter which defines the physical pressure measured by the transducer at which 
		/// the transducer signal is minimal.
		/// </summary>
		private NumericDeviceParameter _minimumPressureParameter;

		/// <summary>
		/// The device parameter which defines the physical pressure measured by the transducer at which 
		/// the transducer signal is maximal.
		/// </summary>
		private NumericDeviceParameter _maximumPressureParameter;

		/// <summary>
		/// The device parameter which defines the actual transducer signal
		/// value at which the position value is minimal.
		/// </summary>
		private NumericDeviceParameter _minimumTransducerSignalParameter;

		/// <summary>
		/// The device parameter which defines the actual transducer signal
		/// value at which the position value is maximal.
		/// </summary>
		private NumericDeviceParameter _maximumTransducerSignalParameter;

		/// <summary>
		/// The device parameter which defines offset of the pressure measured by the transducer, e.g. 
		/// for differential pressure transducers, which measure a positiv and a negative pressure.
		/// </summary>
		private NumericDeviceParameter _pressureOffsetParameter;

		/// <summary>
		/// The device parameter which defines the calculation reference pressure value with which 
		/// the transducer signal is maximal.
		/// </summary>
		private NumericDeviceParameter _pressureReferenceValueParameter;

		/// <summary>
		/// The read-only calculation parameter used for calculating the max pressure sensor value.
		/// </summary>
		private IntegerDeviceParameter _maxPressureSensorValueCalcParameter;

		/// <summary>
		/// The read-only calculation parameter used for calculating the max system pressure value.
		/// </summary>
		private IntegerDeviceParameter _maxSystemPressureValueCalcParameter;

		/// <summary>
		/// The max  pressure sensor value in [bar]. This parameter is used, if the <see cref="_maxPressureSensorValueCalcParameter" />
		/// isn't set (null).
		/// </summary>
		private int _maxPressureSensorValue;

		/// <summary>
		/// The max system pressure value in [bar]. This parameter is used, if the <see cref="_maxSystemPressureValueCalcParameter" />
		/// isn't set (null).
		/// </summary>
		private int _maxSystemPressureValue;

		/// <summary>
		/// Initializes a new instance of the PressureTransducerConfiguration class.
		/// </summary>
		public PressureTransducerConfiguration(TransducerInterface transducerInterface)
		{
			// Unlike the other configurations, this reads the strongly typed resource, so the
			// lookup key is fixed at compile time.
			this.LocalizedDescription = new LocalizedString(() => Properties.Resources.PressureTransducerConfiguration_Description);

			// This must be set before the calculation parameters below are read, because their
			// lookups go through TransducerInterface.
			this.TransducerInterface = transducerInterface;

			// The subscription is made only if the parameter exists at construction. If it appears
			// later, changes to it raise no notifications for the derived properties. The handler
			// is never removed, so the device parameter keeps this instance referenced.
			if (this.MaxPressureSensorValueCalcParameter != null)
			{
				this.MaxPressureSensorValueCalcParameter.PropertyChanged += (s, a) =>
				{
					// Only Value changes matter here, because the sensor maximum and both
					// percentage properties derive from this value.
					if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
					{
						this.OnPropertyChanged(nameof(this.MaxPressureSensorValue));
						this.OnPropertyChanged(nameof(this.TrdprssigmaxInPercentage));
						this.OnPropertyChanged(nameof(this.TrdprssigmaxInPercentageAsString));
					} // End if.
				};
			} // End if.

			// Same rule as above for the system maximum: this is wired only if the parameter is
			// found now.
			if (this.MaxSystemPressureValueCalcParameter != null)
			{
				this.MaxSystemPressureValueCalcParameter.PropertyChanged += (s, a) =>
				{
					if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
					{
						this.OnPropertyChanged(nameof(this.MaxSystemPressureValue));
						this.OnPropertyChanged(nameof(this.TrdprssigmaxInPercentage));
						this.OnPropertyChanged(nameof(this.TrdprssigmaxInPercentageAsString));
					} // End if.
				};
			} // End if.
		} // End of the constructor PressureTransducerConfiguration.

		/// <summary>
		/// Gets the device parameter which defines the physical pressure measured by the transducer at which 
		/// the transducer signal is minimal.
		/// </summary>
		public NumericDeviceParameter MinimumPressureParameter
		{
			get
			{
				if (this._minimumPressureParameter == null)
				{
					// The "trdprs" name is preferred, and "drvtrdprs" is tried only if it is
					// missing. A null result is not cached, so both searches repeat on later gets.
					this._minimumPressureParameter = this.TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
						"trdprsmin_" + this.TransducerInterface.Number) as NumericDeviceParameter;
				} // End if.
				if (this._minimumPressureParameter == null)
				{
					this._minimumPressureParameter = this.TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
						"drvtrdprsmin_" + this.TransducerInterface.Number) as NumericDeviceParameter;
				} // End if.

				return this._minimumPressureParameter;
			} // End of the get.
		} // End of the property MinimumPressureParameter.

		/// <summary>
		/// Gets the device parameter which defines the physical pressure measured by the transducer at which 
		/// the transducer signal is maximal.
		/// </summary>
		public NumericDeviceParameter MaximumPressureParameter
		{
			get
			{
				if (this._maximumPressureParameter == null)
				{
					this._maximumPressureParameter = this.TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
						"trdprsmax_" + this.TransducerInterface.Number) as NumericDeviceParameter;
				} // End if.
				if (this._maximumPressureParameter == null)
				{
					this._maximumPressureParameter = this.TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
						"drvtrdprsmax_" + this.TransducerInterface.Number) as NumericDeviceParameter;
				} // End if.

				return this._maximumPressureParameter;
			} // End of the get.
		} // End of the property MaximumPressureParameter.

		/// <summary>
		/// Gets the device parameter which defines the actual transducer signal
		/// value at which the position value is minimal.
		/// </summary>
		public NumericDeviceParameter MinimumTransducerSignalParameter
		{
			get
			{
				if (this._minimumTransducerSignalParameter == null)
				{
					// The minimum signal uses the same two-step lookup, with the same precedence.
					this._minimumTransducerSignalParameter = this.TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
						"trdprssigmin_" + this.TransducerInterface.Number) as NumericDeviceParameter;
				} // End if.
				if (this._minimumTransducerSignalParameter == null)
				{
					this._minimumTransducerSignalParameter = this.TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
						"drvtrdprssigmin_" + this.TransducerInterface.Number) as NumericDeviceParameter;
				} // End if.

				return this._minimumTransducerSignalParameter;
			} // End of the get.
		} // End of the property MinimumTransducerSignalParameter.

		/// <summary>
		/// Gets the device parameter which defines the actual transducer signal
		/// value at which the position value is maximal.
		/// </summary>
		public NumericDeviceParameter MaximumTransducerSignalParameter
		{
			get
			{
				if (this._maximumTransducerSignalParameter == null)
				{
					// UpdateMaximumSignal writes to whichever of these two names is found first.
					this._maximumTransducerSignalParameter = this.TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
						"trdprssigmax_" + this.TransducerInterface.Number) as NumericDeviceParameter;
				} // End if.
				if (this._maximumTransducerSignalParameter == null)
				{
					this._maximumTransducerSignalParameter = this.TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
						"drvtrdprssigmax_" + this.TransducerInterface.Number) as NumericDeviceParameter;
				} // End if.

				return this._maximumTransducerSignalParameter;
			} // End of the get.
		} // End of the property MaximumTransducerSignalParameter.

		/// <summary>
		/// Gets the device parameter which defines offset of the pressure measured by the transducer, e.g. 
		/// for differential pressure transducers, which measure a positiv and a negative pressure.
		/// </summary>
		public NumericDeviceParameter PressureOffsetParameter
		{
			get
			{
				if (this._pressureOffsetParameter == null)
				{
					this._pressureOffsetParameter = this.TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
						"trdprsofs_" + this.TransducerInterface.Number) as NumericDeviceParameter;
				} // End if.
				if (this._pressureOffsetParameter == null)
				{
					this._pressureOffsetParameter = this.TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
						"drvtrdprsofs_" + this.TransducerInterface.Number) as NumericDeviceParameter;
				} // End if.

				return this._pressureOffsetParameter;
			} // End of the get.
		} // End of the property PressureOffsetParameter.

		/// <summary>
		/// Gets the device parameter which defines the calculation reference pressure value with which 
		/// the transducer signal is maximal.
		/// </summary>
		public NumericDeviceParameter PressureReferenceValueParameter
		{
			get
			{
				if (this._pressureReferenceValueParameter == null)
				{
					// There is only one lookup here, with no "drv" fallback. UpdateSystemPressure
					// does nothing when the key is absent.
					this._pressureReferenceValueParameter = this.TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
						"prsref_" + this.TransducerInterface.Number) as NumericDeviceParameter;
				} // End if.

				return this._pressureReferenceValueParameter;
			} // End of the get.
		} // End of the property PressureReferenceValueParameter.

		/// <summary>
		/// Gets the read-only calculation parameter used for calculating the max pressure sensor value.
		/// </summary>
		public IntegerDeviceParameter MaxPressureSensorValueCalcParameter
		{
			get
			{
				if (this._maxPressureSensorValueCalcParameter == null)
				{
					// This parameter is indexed from zero, so interface number 1 maps to
					// "prssnsmaxclchlp[0]". The other keys append the number unchanged.
					this._maxPressureSensorValueCalcParameter = this.TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
						"prssnsmaxclchlp[" + (this.TransducerInterface.Number - 1) + "]") as IntegerDeviceParameter;
				} // End if.

				return this._maxPressureSensorValueCalcParameter;
			} // End of the get.
		} // End of the property MaxPressureSensorValueCalcParameter.

		/// <summary>
		/// Gets the read-only calculation parameter used for calculating the max system pressure value.
		/// </summary>
		public IntegerDeviceParameter MaxSystemPressureValueCalcParameter
		{
			get
			{
				if (this._maxSystemPressureValueCalcParameter == null)
				{
					this._maxSystemPressureValueCalcParameter = this.TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
						"prssysmaxclchlp[" + (this.TransducerInterface.Number - 1) + "]") as IntegerDeviceParameter;
				} // End if.

				return this._maxSystemPressureValueCalcParameter;
			} // End of the get.
		} // End of the property MaxSystemPressureValueCalcParameter.

		/// <summary>
		/// Gets or sets max  pressure sensor value in [bar].
		/// </summary>
		public int MaxPressureSensorValue
		{
			get
			{
				// When the device parameter exists, it is the only source. The local field is then
				// ignored, and the cast to int drops any fraction.
				if (this.MaxPressureSensorValueCalcParameter != null)
				{
					return (int)this.MaxPressureSensorValueCalcParameter.Value;
				}
				else
				{
					return this._maxPressureSensorValue;
				} // End if.
			} // End of the get.
			set
			{
				if (this.MaxPressureSensorValueCalcParameter != null)
				{
					// The value is written to the device, and no change notification is raised
					// here. The UI updates when the parameter raises PropertyChanged for Value,
					// through the handler added in the constructor.
					this.MaxPressureSensorValueCalcParameter.SetWriteLock(value);
					this.MaxPressureSensorValueCalcParameter.DeviceShell.Write(
						this.MaxPressureSensorValueCalcParameter,
						this.MaxPressureSensorValueCalcParameter.ToByteArray(value));
				}
				else
				{
					// Without a device parameter, the value is kept only in memory, so the
					// notifications must be raised here by hand for bindings to refresh.
					this._maxPressureSensorValue = value;
					this.OnPropertyChanged(nameof(this.MaxPressureSensorValue));
					this.OnPropertyChanged(nameof(this.TrdprssigmaxInPercentage));
					this.OnPropertyChanged(nameof(this.TrdprssigmaxInPercentageAsString));
				} // End if.
			} // End of the set.
		} // End of the property MaxPressureSensorValue.

		/// <summary>
		/// Gets or sets max system pressure value in [bar].
		/// </summary>
		public int MaxSystemPressureValue
		{
			get
			{
				// The system maximum follows the same rule: the device value wins over the local
				// field whenever the parameter exists.
				if (this.MaxSystemPressureValueCalcParameter != null)
				{
					return (int)this.MaxSystemPressureValueCalcParameter.Value;
				}
				else
				{
					return this._maxSystemPressureValue;
				} // End if.
			} // End of the get.
			set
			{
				if (this.MaxSystemPressureValueCalcParameter != null)
				{
					// The write goes to the device. Notification depends on the parameter's Value
					// change reaching the constructor handler.
					this.MaxSystemPressureValueCalcParameter.SetWriteLock(value);
					this.MaxSystemPressureValueCalcParameter.DeviceShell.Write(
						this.MaxSystemPressureValueCalcParameter,
						this.MaxSystemPressureValueCalcParameter.ToByteArray(value));
				}
				else
				{
					// This local-only path must notify both percentage properties, because they
					// derive from this value.
					this._maxSystemPressureValue = value;
					this.OnPropertyChanged(nameof(this.MaxSystemPressureValue));
					this.OnPropertyChanged(nameof(this.TrdprssigmaxInPercentage));
					this.OnPropertyChanged(nameof(this.TrdprssigmaxInPercentageAsString));
				} // End if.
			} // End of the set.
		} // End of the property MaxSystemPressureValue.

		/// <summary>
		///  Gets the max system pressure value in [%] of the max sensor value .
		/// </summary>
		public decimal TrdprssigmaxInPercentage
		{
			get
			{
				// A zero on either side gives 0 rather than a DivideByZeroException. A zero system
				// maximum would give 0 anyway, but that case is returned early.
				if (this.MaxSystemPressureValue == 0 || this.MaxPressureSensorValue == 0)
				{
					return 0m;
				}
				else
				{
					// This uses decimal arithmetic; the 100m factor makes the division
					// non-integer. For example, a system maximum of 250 and a sensor maximum of
					// 400 give 62.5.
					return 100m * this.MaxSystemPressureValue / this.MaxPressureSensorValue;
				} // End if.
			} // End of the get.
		} // End of the property TrdprssigmaxInPercentage.

		/// <summary>
		///  Gets the max system pressure value in [%] of the max sensor value as a string.
		/// </summary>
		public string TrdprssigmaxInPercentageAsString
		{
			get
			{
				// This always shows two decimals in the UI culture, so 62.5 appears as "62.50", or
				// "62,50" under a comma culture.
				return string.Format(LocalizationEnvironment.CurrentEnvironment.CurrentLocalizationCulture, "{0:F2}", this.TrdprssigmaxInPercentage);
			} // End of the get.
		} // End of the property TrdprssigmaxInPercentageAsString.

		public IntegerDeviceParameter SsiEncoderBitSizeDeviceParameter
		{
			get
			{
				// Pressure transducers have no encoder bit size; this always returns null.
				return null;
			} // End of the get.
		} // End of the property SsiEncoderBitSizeDeviceParameter.

		/// <summary>
		/// Copies the max system pressure value to the calculation reference pressure value.
		/// </summary>
		public void UpdateSystemPressure()
		{
			// This does nothing when the reference parameter is missing or is neither an integer
			// nor a double parameter.
			if (this.PressureReferenceValueParameter != null)
			{
				var integerParameter = this.PressureReferenceValueParameter as IntegerDeviceParameter;
				if (integerParameter != null)
				{
					// The write lock is set before the write with the same value. The integer and
					// double branches write the same number in the matching type.
					integerParameter.SetWriteLock(this.MaxSystemPressureValue);
					integerParameter.DeviceShell.Write(
						integerParameter,
						integerParameter.ToByteArray(this.MaxSystemPressureValue));
				}
				else
				{
					var doubleParameter = this.PressureReferenceValueParameter as DoubleDeviceParameter;
					if (doubleParameter != null)
					{
						// The int system maximum is widened to double. This is exact for every int
						// value.
						doubleParameter.SetWriteLock(this.MaxSystemPressureValue);
						doubleParameter.DeviceShell.Write(
							doubleParameter,
							doubleParameter.ToByteArray((double)this.MaxSystemPressureValue));
					} // End if.
				} // End if.
			} // End if.
		} // End of the method UpdateSystemPressure.

		/// <summary>
		/// Updates TRDPRSSIGmax with percentage of max system pressure value.
		/// </summary>
		public void UpdateMaximumSignal()
		{
			// The write happens only when the maximum signal parameter exists and offers a
			// percentage notation. Otherwise the method returns silently.
			if (this.MaximumTransducerSignalParameter != null)
			{
				var percentageValueNotation = this.MaximumTransducerSignalParameter.ValueNotations.OfType<PercentageValueNotation>().FirstOrDefault();

				if (percentageValueNotation != null)
				{
					if (this.MaximumTransducerSignalParameter is IntegerDeviceParameter integerParameter)
					{
						// The percentage is formatted with the invariant culture, so ParseString
						// always receives a '.' decimal separator regardless of UI culture, for
						// example "62.5". The notation then turns that percentage into the
						// parameter's raw value.
						decimal decimalValue = (decimal)percentageValueNotation.ParseString(this.TrdprssigmaxInPercentage.ToString(CultureInfo.InvariantCulture));

						integerParameter.SetWriteLock(decimalValue);
						integerParameter.DeviceShell.Write(
							integerParameter,
							integerParameter.ToByteArray(decimalValue));
					}
					else
					{
						if (this.MaximumTransducerSignalParameter is DoubleDeviceParameter doubleParameter)
						{
							// This does the same conversion for a double parameter. The decimal
							// path above is used for integer parameters.
							double doubleValue = (double)percentageValueNotation.ParseString(this.TrdprssigmaxInPercentage.ToString(CultureInfo.InvariantCulture));

							doubleParameter.SetWriteLock(doubleValue);
							doubleParameter.DeviceShell.Write(
								doubleParameter,
								doubleParameter.ToByteArray(doubleValue));
						} // End if.
					} // End if.
				} // End if.
			} // End if.
		} // End of the method UpdateMaximumSignal.

		/// <summary>
		/// Gets the human readable and localizable description of the configuration.
		/// </summary>
		public LocalizedString LocalizedDescription { get; private set; }

		/// <summary>
		/// Gets the transducer interface instance which holds this configuration.
		/// </summary>
		public TransducerInterface TransducerInterface { get; private set; }

	} // End of the class PressureTransducerConfiguration.

}
