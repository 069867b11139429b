/*
 * Wraps the one underlying entry of a 6-bit slice in a single-manager group. It answers lookups
 * and forwards device parameter changes only when the given parameter manager is the one the entry
 * was built with.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations
{
    public class SingleOptionsGroupEntry : OptionsGroupEntryBase
    {
        #region Properties

        public OptionsGroupEntry OptionsGroupEntry { get; }

        #endregion

        #region Methods

        public override OptionsGroupEntry GetOptionsGroupEntry(OptionsParameterManager parameterManager)
        {
            // Any other manager gets null.
            return OptionsGroupEntry?.OptionsParameterManager == parameterManager ? OptionsGroupEntry : null;
        }

        internal void HandleDeviceParameterValueChange(IntegerDeviceParameter changedDeviceParameter, OptionsParameterManager optionsParameterManager)
        {
            if (OptionsGroupEntry.OptionsParameterManager == optionsParameterManager)
            {
                OptionsGroupEntry.HandleDeviceParameterValueChange(changedDeviceParameter);
            }
        }

        public SingleOptionsGroupEntry(int subIndex, SingleOptionsGroup optionsGroup, OptionsParameterManager parameterManager) : base(subIndex, optionsGroup)
        {
            // The slice's sub-index is shared with the underlying entry, so both refer to the same
            // six bits.
            OptionsGroupEntry = new OptionsGroupEntry(subIndex, this, parameterManager);
        }

        #endregion
    }
}
