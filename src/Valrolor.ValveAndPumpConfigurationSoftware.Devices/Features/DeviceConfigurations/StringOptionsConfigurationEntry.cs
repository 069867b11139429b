/*
 * Holds a one-character setting decoded from a bit range, reading the decoded number as a
 * character code. Changes are announced through the influenced property names, and new text is
 * written back as the code of its first character.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations
{
    internal class StringOptionsConfigurationEntry : OptionsConfigurationEntry
    {
        internal StringOptionsConfigurationEntry(OptionsType optionsType, int groupNumber, int globalStartIndex, int globalEndIndex, params string[] influencedPropertyNames) : base(optionsType, groupNumber, globalStartIndex, globalEndIndex, influencedPropertyNames)
        {
        }

        internal string Value { get; private set; }

        internal override void UpdateValue(int? value)
        {
            // Null gives an empty string with HasValue false. A decoded 0 gives a one-character
            // string holding the null character, not an empty string.
            string stringValue = value == null ? "" : ((char)value.Value).ToString();

            if (HasValue != value.HasValue || Value != stringValue)
            {
                HasValue = value.HasValue;
                Value = stringValue;
                DeviceConfiguration.RaisePropertyChangedEvents(InfluencedPropertyNames);
            }
        }

        internal void SetValue(string value)
        {
            var optionsGroup = DeviceConfiguration.Find(OptionsType, GroupNumber);
            // Only the first character is kept, and an empty or null string writes 0.
            var newValue = !string.IsNullOrEmpty(value) ? value[0] : 0;
            OptionsGroupBase.SetOptionsValue(newValue, optionsGroup.GetActiveEntries(), GlobalStartIndex, GlobalEndIndex);
        }
    }
}
