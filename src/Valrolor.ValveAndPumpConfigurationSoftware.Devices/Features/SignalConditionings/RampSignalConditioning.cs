namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings
{
    using System.Linq;

    /// <summary>
    /// Ramp signal conditioning model.
    /// </summary>
    public class RampSignalConditioning : SignalConditioning
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RampSignalConditioning"/> class.
        /// </summary>
        /// <param name="uniqueId">Unique id.</param>
        /// <param name="typeDeviceParameter">Type device parameter.</param>
        /// <param name="accelerationValueDeviceParameter">Acceleration value device parameter.</param>
        /// <param name="accelerationPrefixDeviceParameter">Acceleration prefix device parameter.</param>
        /// <param name="decelerationValueDeviceParameter">Deceleration value device parameter.</param>
        /// <param name="decelerationPrefixDeviceParameter">Deceleration prefix device parameter.</param>
        /// <param name="positiveAccelerationValueDeviceParameter">Positive acceleration value device parameter.</param>
        /// <param name="positiveAccelerationPrefixDeviceParameter">Positive acceleration prefix device parameter.</param>
        /// <param name="positiveDecelerationValueDeviceParameter">Positive deceleration value device parameter.</param>
        /// <param name="positiveDecelerationPrefixDeviceParameter">Positive deceleration prefix device parameter.</param>
        /// <param name="negativeAccelerationValueDeviceParameter">Negative acceleration value device parameter.</param>
        /// <param name="negativeAccelerationPrefixDeviceParameter">Negative acceleration prefix device parameter.</param>
        /// <param name="negativeDecelerationValueDeviceParameter">Negative deceleration value device parameter.</param>
        /// <param name="negativeDecelerationPrefixDeviceParameter">Negative deceleration prefix device parameter.</param>
        public RampSignalConditioning(string uniqueId, NumericDeviceParameter typeDeviceParameter, NumericDeviceParameter accelerationValueDeviceParameter, NumericDeviceParameter accelerationPrefixDeviceParameter, NumericDeviceParameter decelerationValueDeviceParameter, NumericDeviceParameter decelerationPrefixDeviceParameter, NumericDeviceParameter positiveAccelerationValueDeviceParameter, NumericDeviceParameter positiveAccelerationPrefixDeviceParameter, NumericDeviceParameter positiveDecelerationValueDeviceParameter, NumericDeviceParameter positiveDecelerationPrefixDeviceParameter, NumericDeviceParameter negativeAccelerationValueDeviceParameter, NumericDeviceParameter negativeAccelerationPrefixDeviceParameter, NumericDeviceParameter negativeDecelerationValueDeviceParameter, NumericDeviceParameter negativeDecelerationPrefixDeviceParameter)
            : base(SignalConditioningType.Ramp, uniqueId)
        {
            TypeDeviceParameter = typeDeviceParameter;
            AccelerationValueDeviceParameter = accelerationValueDeviceParameter;
            AccelerationPrefixDeviceParameter = accelerationPrefixDeviceParameter;
            DecelerationValueDeviceParameter = decelerationValueDeviceParameter;
            DecelerationPrefixDeviceParameter = decelerationPrefixDeviceParameter;
            PositiveAccelerationValueDeviceParameter = positiveAccelerationValueDeviceParameter;
            PositiveAccelerationPrefixDeviceParameter = positiveAccelerationPrefixDeviceParameter;
            PositiveDecelerationValueDeviceParameter = positiveDecelerationValueDeviceParameter;
            PositiveDecelerationPrefixDeviceParameter = positiveDecelerationPrefixDeviceParameter;
            NegativeAccelerationValueDeviceParameter = negativeAccelerationValueDeviceParameter;
            NegativeAccelerationPrefixDeviceParameter = negativeAccelerationPrefixDeviceParameter;
            NegativeDecelerationValueDeviceParameter = negativeDecelerationValueDeviceParameter;
            NegativeDecelerationPrefixDeviceParameter = negativeDecelerationPrefixDeviceParameter;

            // Only the type and the value parameters are watched. Prefix parameters never change
            // IsEffective, so they are left out.
            var allNumericDeviceParameter = new[]
            {
                typeDeviceParameter,
                accelerationValueDeviceParameter,
                decelerationValueDeviceParameter,
                positiveAccelerationValueDeviceParameter,
                positiveDecelerationValueDeviceParameter,
                negativeAccelerationValueDeviceParameter,
                negativeDecelerationValueDeviceParameter,
            }
            .Where(x => x != null)
            .ToList();
            foreach (var deviceParameter in allNumericDeviceParameter)
            {
                // The handler reacts to every property change, not only value changes, and
                // re-evaluates the whole flag each time.
                deviceParameter.PropertyChanged += (s, a) => updateIsEffectiveFlag();
            }

            // Sets the initial flag from the current values, because no change event has fired
            // yet.
            updateIsEffectiveFlag();
        }


        /// <summary>
        /// Gets the type device parameter.
        /// </summary>
        public NumericDeviceParameter TypeDeviceParameter { get; private set; }

        /// <summary>
        /// Gets the acceleration value device parameter.
        /// </summary>
        public NumericDeviceParameter AccelerationValueDeviceParameter { get; private set; }

        /// <summary>
        /// Gets the acceleration prefix device parameter.
        /// </summary>
        public NumericDeviceParameter AccelerationPrefixDeviceParameter { get; private set; }

        /// <summary>
        /// Gets the deceleration value device parameter.
        /// </summary>
        public NumericDeviceParameter DecelerationValueDeviceParameter { get; private set; }

        /// <summary>
        /// Gets the deceleration prefix device parameter.
        /// </summary>
        public NumericDeviceParameter DecelerationPrefixDeviceParameter { get; private set; }

        /// <summary>
        /// Gets the positive acceleration value device parameter.
        /// </summary>
        public NumericDeviceParameter PositiveAccelerationValueDeviceParameter { get; private set; }

        /// <summary>
        /// Gets the positive acceleration prefix device parameter.
        /// </summary>
        public NumericDeviceParameter PositiveAccelerationPrefixDeviceParameter { get; private set; }

        /// <summary>
        /// Gets the positive deceleration value device parameter.
        /// </summary>
        public NumericDeviceParameter PositiveDecelerationValueDeviceParameter { get; private set; }

        /// <summary>
        /// Gets the positive deceleration prefix device parameter.
        /// </summary>
        public NumericDeviceParameter PositiveDecelerationPrefixDeviceParameter { get; private set; }

        /// <summary>
        /// Gets the negative acceleration value device parameter.
        /// </summary>
        public NumericDeviceParameter NegativeAccelerationValueDeviceParameter { get; private set; }

        /// <summary>
        /// Gets the negative acceleration prefix device parameter.
        /// </summary>
        public NumericDeviceParameter NegativeAccelerationPrefixDeviceParameter { get; private set; }

        /// <summary>
        /// Gets the negative deceleration value device parameter.
        /// </summary>
        public NumericDeviceParameter NegativeDecelerationValueDeviceParameter { get; private set; }

        /// <summary>
        /// Gets the negative deceleration prefix device parameter.
        /// </summary>
        public NumericDeviceParameter NegativeDecelerationPrefixDeviceParameter { get; private set; }

        #region private methods
        /// <summary>
        /// Type 1 needs a non-zero acceleration. Type 2 needs a non-zero acceleration or
        /// deceleration. Type 3 needs any non-zero signed rate. Any other type, or a null type
        /// parameter, gives false. A null value parameter compares as "!= 0" being true, so a
        /// missing rate counts as non-zero. Example: type 2, acceleration 0, deceleration 5 gives
        /// true. Type 2 with both at 0 gives false.
        /// </summary>
        private void updateIsEffectiveFlag()
        {
            if (TypeDeviceParameter?.NumericValue == 1/*symmetric*/ && AccelerationValueDeviceParameter?.NumericValue != 0)
            {
                IsEffective = true;
            }
            else if (TypeDeviceParameter?.NumericValue == 2/*parameters*/
                && (AccelerationValueDeviceParameter?.NumericValue != 0
                    || DecelerationValueDeviceParameter?.NumericValue != 0))
            {
                IsEffective = true;
            }
            else if (TypeDeviceParameter?.NumericValue == 3/*asymmetric*/
                && (PositiveAccelerationValueDeviceParameter?.NumericValue != 0
                    || PositiveDecelerationValueDeviceParameter?.NumericValue != 0
                    || NegativeAccelerationValueDeviceParameter?.NumericValue != 0
                    || NegativeDecelerationValueDeviceParameter?.NumericValue != 0))
            {
                IsEffective = true;
            }
            else
            {
                IsEffective = false;
            }
        }
        #endregion ~private methods
    }
}
