namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings
{
    using System;
    using System.Linq;

    /// <summary>
    /// Class that implements the Offset and Scale signal conditioning.
    /// </summary>
    public class OffsetAndScaleSignalConditioning : SignalConditioning
    {
        /// <summary>
        /// Initializes a new instance of the OffsetAndScaleSignalConditioning class.
        /// </summary>
        /// <param name="uniqueId">
        /// The unique identifier of the signal conditioning.
        /// </param>
        /// <param name="offsetDeviceParameter">
        /// The device parameter containing the offset.
        /// </param>
        /// <param name="factorDeviceParameter">
        /// The device parameter containing the factor (scale).
        /// </param>
        public OffsetAndScaleSignalConditioning(string uniqueId, NumericDeviceParameter offsetDeviceParameter, NumericDeviceParameter factorDeviceParameter)
            : base(SignalConditioningType.OffsetAndScale, uniqueId)
        {
            this.OffsetDeviceParameter = offsetDeviceParameter;
            if (offsetDeviceParameter != null)
            {
                offsetDeviceParameter.PropertyChanged +=
                    (s, a) =>
                        {
                            // Any property change of either parameter triggers re-evaluation.
                            this.updateIsEffectiveFlag();
                        };
            }

            this.FactorDeviceParameter = factorDeviceParameter;
            if (factorDeviceParameter != null)
            {
                factorDeviceParameter.PropertyChanged +=
                    (s, a) =>
                        {
                            this.updateIsEffectiveFlag();
                        };
            }

            // Initial evaluation so the flag reflects the values present at construction.
            this.updateIsEffectiveFlag();
        }

        /// <summary>
        /// Gets the device parameter containing the offset.
        /// </summary>
        public NumericDeviceParameter OffsetDeviceParameter
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the device parameter containing the factor (scale).
        /// </summary>
        public NumericDeviceParameter FactorDeviceParameter
        {
            get;
            private set;
        }

        /// <summary>
        /// Updates the "IsEffective" flag according to the current value of the DeviceParameters.
        /// </summary>
        private void updateIsEffectiveFlag()
        {
            // A nonzero offset is enough to make the feature effective, whatever the factor is.
            if (this.OffsetDeviceParameter != null && this.OffsetDeviceParameter.NumericValue != decimal.Zero)
            {
                this.IsEffective = true;
                return;
            }

            if (this.FactorDeviceParameter != null)
            {
                // The factor is judged by its fraction notation rather than its numeric value, so
                // only the text form of numerator and denominator is compared.
                foreach (var factorValueNotation in this.FactorDeviceParameter.ValueNotations)
                {
                    if (factorValueNotation is FractionValueNotation factorFractionValueNotation)
                    {
                        string factorFractionValueAsString = factorFractionValueNotation.ConvertToString(factorFractionValueNotation.DeviceParameter.ObjectValue);

                        // A factor such as "3 / 2" has different sides and changes the signal,
                        // while "4/4" does not. A string without "/" is treated as no effect.
                        if (factorFractionValueAsString.Contains("/") && factorFractionValueAsString.Split('/')[0].Trim() != factorFractionValueAsString.Split('/')[1].Trim())
                        {
                            this.IsEffective = true;
                            return;
                        }

                        // Only the first fraction notation is considered; any later ones are
                        // ignored.
                        break;
                    }
                }

                // if this point was reached, the OffsetDeviceParameter has a value of 0 and the FactorDeviceParameter has the same Numerator and Denominator (so it has no effect)
                this.IsEffective = false;
                return;
            }

            // if this.FactorDeviceParameter is null, the "IsEffective" flag shall be set to false
            this.IsEffective = false;
        }
    }
}
