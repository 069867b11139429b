namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings
{
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// Class that implements the hybrid correction signal conditioning.
    /// </summary>
    public class HybridCorrectionSignalConditioning : SignalConditioning
    {
        /// <summary>
        /// The value of the constant pump flow.
        /// </summary>
        private IntegerDeviceParameter _constantPumpFlowValueCalcParameter;
        
        /// <summary>
        /// The value of the variable pump flow.
        /// </summary>
        private IntegerDeviceParameter _variablePumpFlowValueCalcParameter;

        /// <summary>
        /// The value of the constant pump flow.
        /// </summary>
        private int _constantPumpFlowValue;

        /// <summary>
        /// The value of the variable pump flow.
        /// </summary>
        private int _variablePumpFlowValue;

        /// <summary>
        /// Initializes a new instance of the HybridCorrectionSignalConditioning class.
        /// </summary>
        /// <param name="uniqueId">
        /// The unique identifier of the signal conditioning.
        /// </param>
        /// <param name="hybridFlowDeviceParameter">
        /// The device parameter containing the hybrid flow (parhybflw).
        /// </param>
        public HybridCorrectionSignalConditioning(string uniqueId, NumericDeviceParameter hybridFlowDeviceParameter)
            : base(SignalConditioningType.HybridCorrection, uniqueId)
        {
            this.HybridFlowDeviceParameter = hybridFlowDeviceParameter;
            if (hybridFlowDeviceParameter != null)
            {
                hybridFlowDeviceParameter.PropertyChanged += 
                    (s, a) =>
                        {
                            this.updateIsEffectiveFlag();
                        };
            }

            // Runs once after the handler is attached so the flag matches the parameter's value at
            // construction time, not only after its first change.
            this.updateIsEffectiveFlag();

            // The pump-flow parameters are looked up through the hybrid flow parameter's device
            // shell, so without it there is nothing to subscribe to and the backing fields are
            // used instead.
            if (hybridFlowDeviceParameter != null)
            {
                if (this.ConstantPumpFlowValueCalcParameter != null)
                {
                    this.ConstantPumpFlowValueCalcParameter.PropertyChanged +=
                        (s, a) =>
                        {
                            // Only a change of Value affects the derived percentage; other
                            // property notifications are ignored so bindings are not refreshed
                            // needlessly.
                            if (a.PropertyName == "Value")
                            {
                                this.OnPropertyChanged("ConstantPumpFlowValue");
                                this.OnPropertyChanged("ParhybflwInPercentage");
                                this.OnPropertyChanged("ParhybflwInPercentageAsString");
                            }
                        };
                }

                if (this.VariablePumpFlowValueCalcParameter != null)
                {
                    this.VariablePumpFlowValueCalcParameter.PropertyChanged +=
                        (s, a) =>
                        {
                            if (a.PropertyName == "Value")
                            {
                                this.OnPropertyChanged("VariablePumpFlowValue");
                                this.OnPropertyChanged("ParhybflwInPercentage");
                                this.OnPropertyChanged("ParhybflwInPercentageAsString");
                            }
                        };
                }
            }
        }

        /// <summary>
        /// Gets the device parameter containing the hybrid flow (parhybflw).
        /// </summary>
        public NumericDeviceParameter HybridFlowDeviceParameter
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the device parameter containing the constant pump flow (constant pump flow calc).
        /// </summary>
        public IntegerDeviceParameter ConstantPumpFlowValueCalcParameter
        {
            get
            {
                if (this._constantPumpFlowValueCalcParameter == null)
                {
                    // Resolved lazily and cached once found; while the lookup yields null it is
                    // retried on every access.
                    this._constantPumpFlowValueCalcParameter = this.HybridFlowDeviceParameter?.DeviceShell.DeviceParameterList.Find("pmpconflwclchlp") as IntegerDeviceParameter;
                }

                return this._constantPumpFlowValueCalcParameter;
            }
        } 

        /// <summary>
        /// Gets the device parameter containing the variable pump flow (variable pump flow calc).
        /// </summary>
        public IntegerDeviceParameter VariablePumpFlowValueCalcParameter
        {
            get
            {
                if (this._variablePumpFlowValueCalcParameter == null)
                {
                    this._variablePumpFlowValueCalcParameter = this.HybridFlowDeviceParameter?.DeviceShell.DeviceParameterList.Find("pmpvarflwclchlp") as IntegerDeviceParameter;
                }

                return this._variablePumpFlowValueCalcParameter;
            }
        }

        /// <summary>
        /// Gets or sets the value of the constant pump flow.
        /// </summary>
        public int ConstantPumpFlowValue
        {
            get
            {
                if (this.ConstantPumpFlowValueCalcParameter != null)
                {
                    // When the device parameter exists it is the single source of truth, and the
                    // backing field is ignored.
                    return (int)this.ConstantPumpFlowValueCalcParameter.Value;
                }

                return this._constantPumpFlowValue;
            }

            set
            {
                if (this.ConstantPumpFlowValueCalcParameter != null)
                {
                    // The value is locked before the write is sent, and no change event is raised
                    // here; the Value subscription made in the constructor raises it once the
                    // parameter changes.
                    this.ConstantPumpFlowValueCalcParameter.SetWriteLock((decimal)value);
                    this.ConstantPumpFlowValueCalcParameter.DeviceShell.Write(this.ConstantPumpFlowValueCalcParameter, this.ConstantPumpFlowValueCalcParameter.ToByteArray((long)value));
                }
                else
                {
                    // Without a device parameter the value lives only in this object, so the
                    // dependent properties must be notified by hand.
                    this._constantPumpFlowValue = value;
                    this.OnPropertyChanged("ConstantPumpFlowValue");
                    this.OnPropertyChanged("ParhybflwInPercentage");
                    this.OnPropertyChanged("ParhybflwInPercentageAsString");
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of the variable pump flow.
        /// </summary>
        public int VariablePumpFlowValue
        {
            get
            {
                if (this.VariablePumpFlowValueCalcParameter != null)
                {
                    return (int)this.VariablePumpFlowValueCalcParameter.Value;
                }

                return this._variablePumpFlowValue;
            }

            set
            {
                if (this.VariablePumpFlowValueCalcParameter != null)
                {
                    // Same order as the constant flow: lock the value, then write it to the
                    // device.
                    this.VariablePumpFlowValueCalcParameter.SetWriteLock((decimal)value);
                    this.VariablePumpFlowValueCalcParameter.DeviceShell.Write(this.VariablePumpFlowValueCalcParameter, this.VariablePumpFlowValueCalcParameter.ToByteArray((long)value));
                }
                else
                {
                    // Local fallback when no device parameter exists; the dependent properties are
                    // notified explicitly.
                    this._variablePumpFlowValue = value;
                    this.OnPropertyChanged("VariablePumpFlowValue");
                    this.OnPropertyChanged("ParhybflwInPercentage");
                    this.OnPropertyChanged("ParhybflwInPercentageAsString");
                }
            }
        }

        /// <summary>
        /// Gets the value of the parhybflw parameter in percentage.
        /// </summary>
        public decimal ParhybflwInPercentage
        {
            get
            {
                // A zero variable flow would divide by zero; a zero constant flow gives zero
                // anyway, so both short-circuit to 0.
                if (this.ConstantPumpFlowValue == 0 || this.VariablePumpFlowValue == 0)
                {
                    return decimal.Zero;
                }

                // The constant flow is expressed as a share of the variable flow, for example 30
                // and 120 give 100 * 30 / 120 = 25.
                return 100 * (decimal)this.ConstantPumpFlowValue / (decimal)this.VariablePumpFlowValue;
            }
        }

        /// <summary>
        /// Gets the value of the parhybflw parameter in percentage as string.
        /// </summary>
        public string ParhybflwInPercentageAsString
        {
            get
            {
                // Two decimals in the current UI culture, so 25 is shown as "25.00" in en-US and
                // "25,00" in de-DE.
                return string.Format(Valrolor.Common.LocalizationEnvironment.CurrentEnvironment.CurrentLocalizationCulture, "{0:F2}", this.ParhybflwInPercentage);
            }
        }

        /// <summary>
        /// Updates the hybrid flow using the current value of the constant and variable pump flow.
        /// </summary>
        public void UpdateHybridFlow()
        {
            if (this.HybridFlowDeviceParameter != null)
            {
                // The percentage notation converts a percentage into the parameter's raw value; if
                // it has none, nothing is written.
                PercentageValueNotation parhybflwPercentageValueNotation = this.HybridFlowDeviceParameter.ValueNotations.OfType<PercentageValueNotation>().FirstOrDefault();

                if (parhybflwPercentageValueNotation != null)
                {
                    if (this.HybridFlowDeviceParameter is IntegerDeviceParameter integerDeviceParameter)
                    {
                        // The percentage is formatted with the invariant culture so the parser
                        // always sees a period as decimal separator, whatever the UI culture.
                        decimal newHybridFlowValue = (decimal)parhybflwPercentageValueNotation.ParseString(this.ParhybflwInPercentage.ToString(CultureInfo.InvariantCulture));
                        integerDeviceParameter.SetWriteLock(newHybridFlowValue);
                        integerDeviceParameter.DeviceShell.Write(integerDeviceParameter, integerDeviceParameter.ToByteArray(newHybridFlowValue));
                    }
                    else if (this.HybridFlowDeviceParameter is DoubleDeviceParameter doubleDeviceParameter)
                    {
                        double newHybridFlowValue = (double)parhybflwPercentageValueNotation.ParseString(this.ParhybflwInPercentage.ToString(CultureInfo.InvariantCulture));
                        doubleDeviceParameter.SetWriteLock(newHybridFlowValue);
                        doubleDeviceParameter.DeviceShell.Write(doubleDeviceParameter, doubleDeviceParameter.ToByteArray(newHybridFlowValue));
                    }
                }
            }
        }
        
        /// <summary>
        /// Updates the "IsEffective" flag according to the current value of the DeviceParameters.
        /// </summary>
        private void updateIsEffectiveFlag()
        {
            // Any nonzero hybrid flow makes the correction effective; a missing parameter counts
            // as not effective.
            if (this.HybridFlowDeviceParameter != null && this.HybridFlowDeviceParameter.NumericValue != decimal.Zero)
            {
                this.IsEffective = true;
            }
            else
            {
                this.IsEffective = false;
            }
        }
    }
}
