/*
 * Base for one 6-bit slice of an options group. SubIndex n places it on global bits 6n to 6n+5,
 * and GetOptionsGroupEntry returns the underlying entry that belongs to a given parameter manager,
 * or null.
 */
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations
{
    public abstract class OptionsGroupEntryBase : NotifyPropertyChangedItem
    {
        #region Properties

        public int SubIndex { get; }

        public OptionsGroupBase OptionsGroup { get; }

        #endregion

        #region Methods

        public abstract OptionsGroupEntry GetOptionsGroupEntry(OptionsParameterManager parameterManager);

        protected OptionsGroupEntryBase(int subIndex, OptionsGroupBase optionsGroup)
        {
            SubIndex = subIndex;
            OptionsGroup = optionsGroup;
        }

        #endregion
    }
}
