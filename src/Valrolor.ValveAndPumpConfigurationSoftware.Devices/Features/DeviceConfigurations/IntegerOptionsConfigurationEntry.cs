/*
 * Holds a plain integer setting decoded from a bit range of an options group. It raises the
 * influenced property names when the number or its presence changes, and it writes a new number
 * back through the group's active entries.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations
{
    internal class IntegerOptionsConfigurationEntry : OptionsConfigurationEntry
    {
        internal IntegerOptionsConfigurationEntry(OptionsType optionsType, int groupNumber, int globalStartIndex, int globalEndIndex, params string[] influencedPropertyNames) : base(optionsType, groupNumber, globalStartIndex, globalEndIndex, influencedPropertyNames)
        {
        }

        internal int Value { get; private set; }

        internal override void UpdateValue(int? value)
        {
            // With no device parameter the value reads as 0 but HasValue turns false, so losing
            // the parameter still counts as a change from a stored 0.
            int integerValue = value == null ? 0 : value.Value;

            if (HasValue != value.HasValue || Value != integerValue)
            {
                HasValue = value.HasValue;
                Value = integerValue;
                DeviceConfiguration.RaisePropertyChangedEvents(InfluencedPropertyNames);
            }
        }

        internal void SetValue(int value)
        {
            var optionsGroup = DeviceConfiguration.Find(OptionsType, GroupNumber);
            // Only the low bits that fit the range are written; for a 6-bit range, 70 writes 6.
            OptionsGroupBase.SetOptionsValue(value, optionsGroup.GetActiveEntries(), GlobalStartIndex, GlobalEndIndex);
        }
    }
}
