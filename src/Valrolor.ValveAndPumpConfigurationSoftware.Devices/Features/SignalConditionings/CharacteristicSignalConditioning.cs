namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings
{
    /// <summary>This class defines the characteristic signal conditioning handling</summary>
    public class CharacteristicSignalConditioning : SignalConditioning
    {
        #region construction

        /// <summary>Specific constructor</summary>
        /// <param name="uniqueId">Unique ID of the this conditioning</param>
        /// <param name="typeDeviceParameter">Related device parameter <see cref="NumericDeviceParameter"/> to retrieve/change the type</param>
        /// <param name="characteristicTableDeviceParameter">Related characteristic table <see cref="IntegerDataBlockDeviceParameter"/> to retrieve/change the characteristic</param>
        public CharacteristicSignalConditioning(string uniqueId, NumericDeviceParameter typeDeviceParameter, IntegerDataBlockDeviceParameter characteristicTableDeviceParameter) : base(SignalConditioningType.Characteristic, uniqueId)
        {
            // Each parameter change recomputes the flag, so IsEffective follows the device values
            // live.
            TypeDeviceParameter = typeDeviceParameter;
            if (typeDeviceParameter != null)
            {
                typeDeviceParameter.PropertyChanged += (s, a) =>
                    {
                        updateIsEffectiveFlag();
                    };
            }

            CharacteristicTableDeviceParameter = characteristicTableDeviceParameter;
            if (characteristicTableDeviceParameter != null)
            {
                characteristicTableDeviceParameter.PropertyChanged += (s, a) =>
                    {
                        updateIsEffectiveFlag();
                    };
            }

            // The flag is set once at construction so that it is right before any parameter
            // changes.
            updateIsEffectiveFlag();
        }

        #endregion construction

        #region properties

        /// <summary>Gets the device parameter related to type</summary>
        public NumericDeviceParameter TypeDeviceParameter { get; private set; }
        /// <summary>Gets the device parameter related to characteristic</summary>
        public IntegerDataBlockDeviceParameter CharacteristicTableDeviceParameter { get; private set; }

        #endregion properties

        #region private methods

        /// <summary>Method to update the <see cref="SignalConditioning.IsEffective"/> flag</summary>
        private void updateIsEffectiveFlag()
        {
            // Empty device parameter or 0 -> not available
            if (TypeDeviceParameter != null && TypeDeviceParameter.NumericValue != 0)
            {
                IsEffective = true;
                return;
            }

            IsEffective = false;
        }

        #endregion private methods
    }
}
