namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings
{
    using System;

    /// <summary>
    /// Class that implements the Leakage Compensation signal conditioning.
    /// </summary>
    public class LeakageCompensationSignalConditioning : SignalConditioning
    {
        /// <summary>
        /// Initializes a new instance of the LeakageCompensationSignalConditioning class.
        /// </summary>
        /// <param name="uniqueId">
        /// The unique identifier of the signal conditioning.
        /// </param>
        /// <param name="factorDeviceParameter">
        /// The device parameter containing the factor.
        /// </param>
        public LeakageCompensationSignalConditioning(string uniqueId, DoubleDeviceParameter factorDeviceParameter)
            : base(SignalConditioningType.LeakageCompensation, uniqueId)
        {
            this.FactorDeviceParameter = factorDeviceParameter;
            if (factorDeviceParameter != null)
            {
                // Every property change re-evaluates the flag, not only changes of Value.
                factorDeviceParameter.PropertyChanged +=
                    (s, a) =>
                        {
                            this.updateIsEffectiveFlag();
                        };
            }

            // Sets the initial state from the value present at construction.
            this.updateIsEffectiveFlag();
        }

        /// <summary>
        /// Gets the device parameter containing the factor.
        /// </summary>
        public DoubleDeviceParameter FactorDeviceParameter
        {
            get;
            private set;
        }

        /// <summary>
        /// Updates the "IsEffective" flag according to the current value of the DeviceParameters.
        /// </summary>
        private void updateIsEffectiveFlag()
        {
            // Anything above double.Epsilon counts as nonzero, so only an exact 0 (or -0) makes
            // the compensation ineffective.
            if (this.FactorDeviceParameter != null && Math.Abs(this.FactorDeviceParameter.Value) > double.Epsilon)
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
