/*
 * Models an options group served by a single parameter manager, with four entries that each wrap
 * one underlying entry for that manager. Every underlying entry counts as active, and
 * configuration entries are decoded from all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations
{
    public class SingleOptionsGroup : OptionsGroupBase
    {
        #region Properties

        public IEnumerable<SingleOptionsGroupEntry> Entries { get; }

        public override bool IsConfigured => Entries.Any(y => y.OptionsGroupEntry?.DeviceParameter != null);

        #endregion

        #region Methods

        public override IEnumerable<OptionsGroupEntry> GetEntries(OptionsParameterManager parameterManager)
        {
            // The argument is not consulted. Every entry was built with the constructor's manager,
            // so this returns the same list as GetActiveEntries.
            return Entries.Select(x => x.OptionsGroupEntry).Where(x => x != null).ToList();
        }

        public override IEnumerable<OptionsGroupEntry> GetActiveEntries()
        {
            return Entries.Select(x => x.OptionsGroupEntry).Where(x => x != null).ToList();
        }

        public SingleOptionsGroup(int groupNumber, IDeviceConfiguration deviceConfiguration, OptionsParameterManager parameterManager) : base(groupNumber, deviceConfiguration, parameterManager)
        {
            AreOptionsAvailable = parameterManager.RevisionDeviceParameter != null;

            Entries = Enumerable.Range(0, 4).Select(x => new SingleOptionsGroupEntry(x, this, parameterManager)).ToList();
            // This runs after Entries is assigned, so anything that reaches back to this group
            // through the entries sees all four.
            Entries.ToList().ForEach(x => x.OptionsGroupEntry.HandleDeviceParameterValueChange(null));
        }

        internal void UpdateConfigurationEntryValue(OptionsConfigurationEntry entry)
        {
            var value = GetOptionsValue(Entries.Select(x => x.OptionsGroupEntry).Where(x => x != null).ToList(), entry.GlobalStartIndex, entry.GlobalEndIndex);
            entry.UpdateValue(value);
        }

        #endregion
    }
}
