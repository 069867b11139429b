namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings
{
    /// <summary>This class defines the gain signal conditioning handling</summary>
    public class GainSignalConditioning : SignalConditioning
    {
        #region construction

        /// <summary>Specific constructor</summary>
        /// <param name="uniqueId">Unique ID of the this conditioning</param>
        /// <param name="typeDeviceParameter">Related device parameter <see cref="NumericDeviceParameter"/> to retrieve/change the type</param>
        /// <param name="factorDeviceParameter">Related device parameter <see cref="NumericDeviceParameter"/> to retrieve/change the factor</param>
        public GainSignalConditioning(string uniqueId, NumericDeviceParameter typeDeviceParameter, NumericDeviceParameter factorDeviceParameter) : base(SignalConditioningType.Gain, uniqueId)
        {
            // A change to either parameter recomputes the flag.
            TypeDeviceParameter = typeDeviceParameter;
            if (typeDeviceParameter != null)
            {
                typeDeviceParameter.PropertyChanged += (s, a) =>
                    {
                        updateIsEffectiveFlag();
                    };
            }

            FactorDeviceParameter = factorDeviceParameter;
            if (factorDeviceParameter != null)
            {
                factorDeviceParameter.PropertyChanged += (s, a) =>
                    {
                        updateIsEffectiveFlag();
                    };
            }

            updateIsEffectiveFlag();
        }

        #endregion construction

        #region properties

        /// <summary>Gets the device parameter related to type</summary>
        public NumericDeviceParameter TypeDeviceParameter { get; private set; }
        /// <summary>Gets the device parameter related to factor</summary>
        public NumericDeviceParameter FactorDeviceParameter { get; private set; }

        #endregion properties

        #region private methods

        /// <summary>Method to update the <see cref="SignalConditioning.IsEffective"/> flag</summary>
        private void updateIsEffectiveFlag()
        {
            // With a type other than 0, the stage is effective only if the first fraction notation
            // of the factor shows a numerator that differs from its denominator. For example,
            // "3/2" is effective, "1/1" is not.
            if (TypeDeviceParameter != null && TypeDeviceParameter.NumericValue != 0)
            {
                if (FactorDeviceParameter != null)
                {
                    foreach (var valueNotation in FactorDeviceParameter.ValueNotations)
                    {
                        if (valueNotation is FractionValueNotation fractionValueNotation)
                        {
                            // The comparison is done on text, so "2/2" counts as unity but "2/1"
                            // does not. A string without "/" counts as not effective.
                            var fractionString = fractionValueNotation.ConvertToString(fractionValueNotation.DeviceParameter.ObjectValue);
                            if (fractionString.Contains("/") && fractionString.Split('/')[0].Trim() != fractionString.Split('/')[1].Trim())
                            {
                                IsEffective = true;
                                return;
                            }

                            // Only the first fraction notation is checked; any later ones are
                            // ignored.
                            break;  // iterate only the first fraction of value notation
                        }
                    }
                }
            }

            IsEffective = false;
        }

        #endregion private methods
    }
}
