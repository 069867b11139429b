namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings
{
    /// <summary>This class defines the dead band signal conditioning handling</summary>
    public class DeadBandSignalConditioning : SignalConditioning
    {
        #region construction

        /// <summary>Specific constructor</summary>
        /// <param name="uniqueId">Unique ID of the this conditioning</param>
        /// <param name="typeDeviceParameter">Related device parameter <see cref="NumericDeviceParameter"/> to retrieve/change the set-point conditioning type</param>
        /// <param name="aSideDeviceParameter">Related device parameter <see cref="NumericDeviceParameter"/> to retrieve/change the A-side passthrough</param>
        /// <param name="bSideDeviceParameter">Related device parameter <see cref="NumericDeviceParameter"/> to retrieve/change the B-side passthrough</param>
        /// <param name="thresholdDeviceParameter">Related device parameter <see cref="NumericDeviceParameter"/> to retrieve/change the threshold</param>
        public DeadBandSignalConditioning(string uniqueId, NumericDeviceParameter typeDeviceParameter, NumericDeviceParameter aSideDeviceParameter, NumericDeviceParameter bSideDeviceParameter, NumericDeviceParameter thresholdDeviceParameter) : base(SignalConditioningType.DeadBand, uniqueId)
        {
            // A change to any of the four parameters recomputes the flag.
            TypeDeviceParameter = typeDeviceParameter;
            if (typeDeviceParameter != null)
            {
                typeDeviceParameter.PropertyChanged += (s, a) =>
                    {
                        updateIsEffectiveFlag();
                    };
            }

            ASideDeviceParameter = aSideDeviceParameter;
            if (aSideDeviceParameter != null)
            {
                aSideDeviceParameter.PropertyChanged += (s, a) =>
                    {
                        updateIsEffectiveFlag();
                    };
            }

            BSideDeviceParameter = bSideDeviceParameter;
            if (bSideDeviceParameter != null)
            {
                bSideDeviceParameter.PropertyChanged += (s, a) =>
                    {
                        updateIsEffectiveFlag();
                    };
            }

            ThresholdDeviceParameter = thresholdDeviceParameter;
            if (thresholdDeviceParameter != null)
            {
                thresholdDeviceParameter.PropertyChanged += (s, a) =>
                    {
                        updateIsEffectiveFlag();
                    };
            }

            // The first evaluation happens here, after all four parameters are assigned, so the
            // check sees every one of them.
            updateIsEffectiveFlag();
        }

        #endregion construction

        #region properties

        /// <summary>Gets the device parameter related to type</summary>
        public NumericDeviceParameter TypeDeviceParameter { get; private set; }
        /// <summary>Gets the device parameter related to A-side passthrough</summary>
        public NumericDeviceParameter ASideDeviceParameter { get; private set; }
        /// <summary>Gets the device parameter related to B-side passthrough</summary>
        public NumericDeviceParameter BSideDeviceParameter { get; private set; }
        /// <summary>Gets the device parameter related to threshold</summary>
        public NumericDeviceParameter ThresholdDeviceParameter { get; private set; }

        #endregion properties

        #region private methods

        /// <summary>Method to update the <see cref="SignalConditioning.IsEffective"/> flag</summary>
        private void updateIsEffectiveFlag()
        {
            // Empty device parameter or 0 -> not available
            if (TypeDeviceParameter != null && TypeDeviceParameter.NumericValue != 0)
            {
                if (ASideDeviceParameter != null && ASideDeviceParameter.NumericValue != 0)
                {
                    IsEffective = true;
                    return;
                }
                if (BSideDeviceParameter != null && BSideDeviceParameter.NumericValue != 0)
                {
                    IsEffective = true;
                    return;
                }
                if (ThresholdDeviceParameter != null && ThresholdDeviceParameter.NumericValue != 0)
                {
                    IsEffective = true;
                    return;
                }
            }

            IsEffective = false;
        }

        #endregion private methods
    }
}
