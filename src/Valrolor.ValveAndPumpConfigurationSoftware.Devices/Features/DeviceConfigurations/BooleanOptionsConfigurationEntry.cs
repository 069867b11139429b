/*
 * Holds one on/off setting decoded from a bit range of an options group. It announces changes
 * through the device configuration and writes a new setting back as 1 or 0 through the group's
 * active entries.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations
{
    internal class BooleanOptionsConfigurationEntry : OptionsConfigurationEntry
    {
        internal BooleanOptionsConfigurationEntry(OptionsType optionsType, int groupNumber, int globalStartIndex, int globalEndIndex, params string[] influencedPropertyNames) : base(optionsType, groupNumber, globalStartIndex, globalEndIndex, influencedPropertyNames)
        {
        }

        internal bool Value { get; private set; }

        internal override void UpdateValue(int? value)
        {
            // This is a lifted comparison, so a null input gives false, and so do zero and
            // negative values.
            var booleanValue = value > 0;

            if (HasValue != value.HasValue || Value.ToString() != booleanValue.ToString())
            {
                HasValue = value.HasValue;
                Value = booleanValue;
                DeviceConfiguration.RaisePropertyChangedEvents(InfluencedPropertyNames);
            }
        }

        internal void SetValue(bool value)
        {
            var optionsGroup = DeviceConfiguration.Find(OptionsType, GroupNumber);
            // Value itself is not changed here; only the bits of the active entries' device
            // parameters are written.
            OptionsGroupBase.SetOptionsValue(value ? 1 : 0, optionsGroup.GetActiveEntries(), GlobalStartIndex, GlobalEndIndex);
        }
    }
}
