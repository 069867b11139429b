/*
 * Holds an enum-typed setting decoded from a bit range of an options group. UpdateValue maps the
 * decoded number to T and raises the influenced property names when it or its presence changes.
 * SetValue writes the enum's number back through the group's active entries.
 */
using System;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations
{
    internal class EnumOptionsConfigurationEntry<T> : OptionsConfigurationEntry, IEnumOptionsConfigurationEntry where T : Enum
    {
        internal EnumOptionsConfigurationEntry(OptionsType optionsType, int groupNumber, int globalStartIndex, int globalEndIndex, params string[] influencedPropertyNames) : base(optionsType, groupNumber, globalStartIndex, globalEndIndex, influencedPropertyNames)
        {
        }

        internal T Value { get; private set; }

        internal override void UpdateValue(int? value)
        {
            // A null input is parsed as 0. Enum.Parse also accepts a numeric string that matches
            // no member of T, so Value can hold an undefined number.
            var enumValue = (T)Enum.Parse(typeof(T), (value ?? 0).ToString(), true);

            if (HasValue != value.HasValue || Value.ToString() != enumValue.ToString())
            {
                HasValue = value.HasValue;
                Value = enumValue;
                DeviceConfiguration.RaisePropertyChangedEvents(InfluencedPropertyNames);
            }
        }

        internal void SetValue(T value)
        {
            var optionsGroup = DeviceConfiguration.Find(OptionsType, GroupNumber);
            // Unboxing to int only succeeds when T's underlying type is int.
            OptionsGroupBase.SetOptionsValue((int)(object)value, optionsGroup.GetActiveEntries(), GlobalStartIndex, GlobalEndIndex);
        }

        Type IEnumOptionsConfigurationEntry.ValueType => typeof(T);
    }
}
