namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings
{
    /// <summary>
    /// Class that implements the Limit signal conditioning.
    /// </summary>
    public class LimitSignalConditioning : SignalConditioning
    {
        /// <summary>
        /// Initializes a new instance of the LimitSignalConditioning class.
        /// </summary>
        /// <param name="uniqueId">
        /// The unique identifier of the signal conditioning.
        /// </param>
        /// <param name="upperLimitDeviceParameter">
        /// The device parameter containing the upper limit.
        /// </param>
        /// <param name="lowerLimitDeviceParameter">
        /// The device parameter containing the lower limit.
        /// </param>
        public LimitSignalConditioning(string uniqueId, NumericDeviceParameter upperLimitDeviceParameter, NumericDeviceParameter lowerLimitDeviceParameter)
            : base(SignalConditioningType.Limit, uniqueId)
        {
            this.UpperLimitDeviceParameter = upperLimitDeviceParameter;
            if (upperLimitDeviceParameter != null)
            {
                upperLimitDeviceParameter.PropertyChanged +=
                    (s, a) =>
                        {
                            // Only Value changes matter; the limits it is compared against are
                            // read again on every evaluation.
                            if (a.PropertyName == "Value")
                            {
                                this.updateIsEffectiveFlag();
                            }
                        };
            }

            this.LowerLimitDeviceParameter = lowerLimitDeviceParameter;
            if (lowerLimitDeviceParameter != null)
            {
                lowerLimitDeviceParameter.PropertyChanged +=
                    (s, a) =>
                        {
                            if (a.PropertyName == "Value")
                            {
                                this.updateIsEffectiveFlag();
                            }
                        };
            }

            // Evaluated once at construction so the flag is correct before any change arrives.
            this.updateIsEffectiveFlag();
        }

        /// <summary>
        /// Gets the device parameter containing the upper limit.
        /// </summary>
        public NumericDeviceParameter UpperLimitDeviceParameter
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the device parameter containing the lower limit.
        /// </summary>
        public NumericDeviceParameter LowerLimitDeviceParameter
        {
            get;
            private set;
        }

        /// <summary>
        /// Updates the "IsEffective" flag according to the current value of the DeviceParameters.
        /// </summary>
        private void updateIsEffectiveFlag()
        {
            // A limit left at its range bound does not restrict anything. The upper limit is
            // effective below its maximum, the lower limit above its minimum, and either one alone
            // is enough.
            if (this.UpperLimitDeviceParameter != null && this.UpperLimitDeviceParameter.NumericValue != this.UpperLimitDeviceParameter.NumericMaxValue)
            {
                this.IsEffective = true;
            }
            else if (this.LowerLimitDeviceParameter != null && this.LowerLimitDeviceParameter.NumericValue != this.LowerLimitDeviceParameter.NumericMinValue)
            {
                this.IsEffective = true;
            }
            else
            {
                // Reached when both limits are absent or sit at their bounds.
                this.IsEffective = false;
            }
        }
    }
}
