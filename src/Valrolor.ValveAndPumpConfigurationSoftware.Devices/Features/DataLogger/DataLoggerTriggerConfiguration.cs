namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DataLogger
{
    using Valrolor.Common;

    /// <summary>
    /// Configuration of the movapuco's data logger trigger.
    /// </summary>
    public class DataLoggerTriggerConfiguration : NotifyPropertyChangedItem
    {
        private readonly IDeviceModel _deviceModel;

        private int _triggerPositionInMilliseconds;

        private DeviceParameter? _triggerDeviceParameter;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataLoggerTriggerConfiguration"/> class.
        /// </summary>
        /// <param name="deviceModel">Device model.</param>
        public DataLoggerTriggerConfiguration(IDeviceModel deviceModel)
        {
            this._deviceModel = deviceModel;

            // "trglvl" is the raw integer level. Its decimal form is mirrored into the synthetic
            // parameter, which the UI edits in analog notations.
            this.LevelDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("trglvl") as IntegerDeviceParameter;

            if (this.LevelDeviceParameter != null)
            {
                // This handler only runs after the synthetic parameter has been assigned further
                // down, so the null-forgiving access holds at run time.
                this.LevelDeviceParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == "DecimalValue")
                    {
                        this.SyntheticLevelDeviceParameter!.Value = this.LevelDeviceParameter.DecimalValue;
                    }
                };
            }

            this.SyntheticLevelDeviceParameter = new SyntheticDecimalParameter(deviceModel.DeviceShell, string.Empty);
            // This assumes "trglvl" exists in the parameter list. If the lookup failed, this line
            // throws.
            this.SyntheticLevelDeviceParameter.Value = this.LevelDeviceParameter!.DecimalValue;
            // The shadow link connects edits on the synthetic level back to the real device
            // parameter.
            this.SyntheticLevelDeviceParameter.DeviceParameter.ShadowDeviceParameter = this.LevelDeviceParameter;

            this.ReferenceDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("trgpar") as IntegerDeviceParameter;

            if (this.ReferenceDeviceParameter != null)
            {
                // Whenever the device reports a new reference value, the trigger source and the
                // level's notation context are resolved again.
                this.ReferenceDeviceParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == "Value")
                    {
                        this.updateTriggerDeviceParameter();
                    }
                };

                // An initial resolve is needed because no change event arrives for the value that
                // is already loaded.
                this.updateTriggerDeviceParameter();
            }

            this.TypeDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("trgtyp") as IntegerDeviceParameter;
            this.CouplingDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("trgcpl") as IntegerDeviceParameter;
            this.SlopeDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("trgslp") as IntegerDeviceParameter;
            this.PositionDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("trgpos") as IntegerDeviceParameter;
        }

        /// <summary>
        /// Gets the delay of the position of the trigger in milliseconds in regards to the overall requested sample window.
        /// </summary>
        public int TriggerPositionInMilliseconds
        {
            get
            {
                return this._triggerPositionInMilliseconds;
            }

            set
            {
                if (value != this._triggerPositionInMilliseconds)
                {
                    this._triggerPositionInMilliseconds = value;

                    this.OnPropertyChanged<DataLoggerTriggerConfiguration>(x => x.TriggerPositionInMilliseconds);
                }
            }
        }

        /// <summary>
        /// Gets the device parameter of the configured trigger.
        /// </summary>
        public DeviceParameter? TriggerDeviceParameter
        {
            get
            {
                return this._triggerDeviceParameter;
            }

            private set
            {
                if (value != this._triggerDeviceParameter)
                {
                    this._triggerDeviceParameter = value;

                    this.OnPropertyChanged<DataLoggerTriggerConfiguration>(x => x.TriggerDeviceParameter);
                }
            }
        }

        /// <summary>
        /// Gets the integer device parameter with the backing value of the trigger reference.
        /// </summary>
        public IntegerDeviceParameter? ReferenceDeviceParameter { get; private set; }

        /// <summary>
        /// Gets the integer device parameter with the backing value of the type.
        /// </summary>
        public IntegerDeviceParameter? TypeDeviceParameter { get; private set; }

        /// <summary>
        /// Gets the integer device parameter with the backing value of the level.
        /// This parameter is only used if the configured device parameter is analog.
        /// </summary>
        public IntegerDeviceParameter? LevelDeviceParameter { get; private set; }

        /// <summary>
        /// Gets the decimal device parameter with the synthetic value of the level.
        /// This parameter is only used if the configured device parameter is analog.
        /// </summary>
        public SyntheticDecimalParameter? SyntheticLevelDeviceParameter { get; private set; }

        /// <summary>
        /// Gets the integer device parameter with the backing value of the coupling.
        /// This parameter is only used if the configured device parameter is analog.
        /// </summary>
        public IntegerDeviceParameter? CouplingDeviceParameter { get; private set; }

        /// <summary>
        /// Gets the integer device parameter with the backing value of the slope.
        /// This parameter is only used if the configured device parameter is digital.
        /// </summary>
        public IntegerDeviceParameter? SlopeDeviceParameter { get; private set; }

        /// <summary>
        /// Gets the integer device parameter with the backing value of the position.
        /// This parameter is only used if the configured device parameter is digital.
        /// </summary>
        public IntegerDeviceParameter? PositionDeviceParameter { get; private set; }

        /// <summary>
        /// Applies a selected trigger parameter to the movapuco.
        /// </summary>
        /// <param name="triggerDeviceParameter">Device parameter that shall become the affected parameter of the triggered data logging.</param>
        public void ChangeTriggerDeviceParameter(DeviceParameter triggerDeviceParameter)
        {
            if (this.ReferenceDeviceParameter != null)
            {
                int numericValue = DeviceParameter.CalcReferenceValue(triggerDeviceParameter);

                // The value is write-locked before writing so that the pending value is held while
                // the device write completes.
                this.ReferenceDeviceParameter.SetWriteLock(numericValue);

                this._deviceModel.DeviceShell.Write(
                    this.ReferenceDeviceParameter,
                    this.ReferenceDeviceParameter.ToByteArray(numericValue),
                    true, true, true, true, true,
                    null, null, null,
                    null, false, true);
            }
        }

        /// <summary>
        /// Updates the reference information after the underlying device parameter of the trigger has changed.
        /// </summary>
        private void updateTriggerDeviceParameter()
        {
            if (this.ReferenceDeviceParameter != null)
            {
                DeviceParameter? deviceParameter = DeviceParameter.CalcReferencedParameter((long)this.ReferenceDeviceParameter.NumericValue, this._deviceModel.DeviceShell);

                // The level parameter is only reconfigured when the referenced parameter actually
                // changes. This keeps a level the user has already entered from being reset on
                // repeated notifications.
                if (deviceParameter != this.TriggerDeviceParameter)
                {
                    this.TriggerDeviceParameter = deviceParameter;

                    if (this.TriggerDeviceParameter != null)
                    {
                        // The internal name is derived from the trigger source, which makes the
                        // synthetic level specific to that parameter.
                        string internalName = $"movapuco_trglvl_{this.TriggerDeviceParameter.InternalName}";

                        // The current numeric level is kept while the unit and scaling are taken
                        // over from the new trigger source.
                        this.SyntheticLevelDeviceParameter!.UpdateBy(
                            this.TriggerDeviceParameter,
                            internalName,
                            this.SyntheticLevelDeviceParameter.DeviceParameter.NumericValue,
                            typeof(RawValueNotation),
                            typeof(HexValueNotation),
                            typeof(PercentageValueNotation),
                            typeof(FractionPercentageValueNotation),
                            typeof(AnalogValueNotation));
                    }
                }
            }
        }
    }
}
