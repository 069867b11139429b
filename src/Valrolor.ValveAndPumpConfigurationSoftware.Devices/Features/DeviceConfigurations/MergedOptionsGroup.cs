/*
 * Models an options group whose four 6-bit entries each exist twice, once for the valve options
 * parameters and once for the model options parameters. GetEntries picks one side per parameter
 * manager for editing. GetActiveEntries and UpdateConfigurationEntryValue use whichever side each
 * merged entry has made active.
 */
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations
{
    public class MergedOptionsGroup : OptionsGroupBase
    {
        #region Properties

        public IEnumerable<MergedOptionsGroupEntry> Entries { get; }

        /// <summary>
        /// The group counts as configured as soon as any of the eight underlying entries has a
        /// device parameter.
        /// </summary>
        public override bool IsConfigured => Entries.Any(y => y.ValveOptionsGroupEntry?.DeviceParameter != null || y.ModelOptionsGroupEntry?.DeviceParameter != null);

        #endregion

        #region Methods

        public override IEnumerable<OptionsGroupEntry> GetEntries(OptionsParameterManager parameterManager)
        {
            return Entries.Select(x => x.GetOptionsGroupEntry(parameterManager)).Where(x => x != null).ToList();
        }

        public override IEnumerable<OptionsGroupEntry> GetActiveEntries()
        {
            return Entries.Select(x => x.ActiveOptionsGroupEntry).Where(x => x != null).ToList();
        }

        public MergedOptionsGroup(int groupNumber, IDeviceConfiguration deviceConfiguration, OptionsParameterManager parameterManager) : base(groupNumber, deviceConfiguration, parameterManager)
        {
            AreOptionsAvailable = parameterManager.RevisionDeviceParameter != null;

            Entries = Enumerable.Range(0, 4).Select(x => new MergedOptionsGroupEntry(x, this)).ToList();
            // This runs after Entries is assigned, so anything that reaches back to this group
            // through the entries sees all four.
            Entries.ToList().ForEach(x =>
            {
                x.ValveOptionsGroupEntry.HandleDeviceParameterValueChange(null);
                x.ModelOptionsGroupEntry.HandleDeviceParameterValueChange(null);
            });
        }

        internal void UpdateConfigurationEntryValue(OptionsConfigurationEntry entry)
        {
            // The result is null when no active entry has a device parameter, which makes the
            // configuration entry clear HasValue.
            var value = GetOptionsValue(Entries.Select(x => x.ActiveOptionsGroupEntry).Where(x => x != null).ToList(), entry.GlobalStartIndex, entry.GlobalEndIndex);
            entry.UpdateValue(value);
        }

        #endregion
    }
}
