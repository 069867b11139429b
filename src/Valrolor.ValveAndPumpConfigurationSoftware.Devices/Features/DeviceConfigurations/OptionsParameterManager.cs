/*
 * Keeps one family of integer option parameters in step with a device configuration's option
 * views, and edits them as an ordered list. The constructor picks a name prefix from the options
 * type. It takes element 0 of the prefix's array as the revision parameter and every integer
 * sibling with that prefix as data. It hooks their Value changes so the matching option entries
 * hear of each change. Each value packs a group number in bits 8–15, a sub index in bits 6–7 and,
 * for the revision slot, a revision in bits 0–5. Adding and removing both rebuild the whole value
 * list and write every parameter back, so list order is stored order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations;

public class OptionsParameterManager : NotifyPropertyChangedItem
{
    internal OptionsParameterManager(OptionsType optionsType, IDeviceConfiguration deviceConfiguration)
    {
        OptionsType = optionsType;
        // Valve options, and any type not matched below, keep this default prefix.
        string parameterName = "vlvopt";
        switch (optionsType)
        {
            case OptionsType.ModelOptions:
                parameterName = "mdlopt";
                break;
            case OptionsType.MainBoardOptions:
                parameterName = "manbrdopt";
                break;
            case OptionsType.DaughterBoardOptions:
                parameterName = "daubrdopt";
                break;
            case OptionsType.ExtensionBoardOptions:
                parameterName = "extbrdopt";
                break;
            case OptionsType.MechanicOptions:
                parameterName = "mecopt";
                break;
        }

        DeviceConfiguration = deviceConfiguration;
        // If element 0 is not found, RevisionNumber is -1, the data list is empty and no handlers
        // are attached.
        RevisionDeviceParameter = deviceConfiguration.Device.DeviceParameterList.Find($"{parameterName}[0]") as IntegerDeviceParameter;
        // The data list also holds the revision parameter itself, so its value changes pass
        // through the data handlers below as well.
        DataDeviceParameter = RevisionDeviceParameter?.ParentArrayDeviceParameter?
                .ChildDeviceParameterList.OfType<IntegerDeviceParameter>().Where(x => x.InternalName.StartsWith(parameterName)).ToList()
                                  ?? new List<IntegerDeviceParameter>();
        if (RevisionDeviceParameter is not null)
        {
            RevisionDeviceParameter.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == "Value")
                {
                    // A revision change for valve or model options refreshes the active entry
                    // in all three option views.
                    if (OptionsType is OptionsType.ValveOptions or OptionsType.ModelOptions)
                    {
                        DeviceConfiguration.ElectronicHardwareOptions
                                           .SelectMany(x => x.Entries)
                                           .ToList()
                                           .ForEach(x => x.UpdateActiveOptionsGroupEntry());
                        DeviceConfiguration.MechanicalHardwareOptions
                                           .SelectMany(x => x.Entries)
                                           .ToList()
                                           .ForEach(x => x.UpdateActiveOptionsGroupEntry());
                        DeviceConfiguration.SoftwareOptions
                                           .SelectMany(x => x.Entries)
                                           .ToList()
                                           .ForEach(x => x.UpdateActiveOptionsGroupEntry());
                    }

                    OnPropertyChanged(nameof(RevisionNumber));
                }
            };
        }

        // Each data parameter passes its own instance and this manager to every entry of the
        // collection matching this type; valve, model and any other type fan out to the
        // electronic, mechanical and software collections.
        DataDeviceParameter.ForEach(x =>
        {
            x.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == "Value")
                {
                    if (OptionsType == OptionsType.MainBoardOptions)
                    {
                        DeviceConfiguration.MainBoardOptions.SelectMany(y => y.Entries)
                                           .ToList()
                                           .ForEach(y => y.HandleDeviceParameterValueChange(x, this));
                    }
                    else if (OptionsType == OptionsType.DaughterBoardOptions)
                    {
                        DeviceConfiguration.DaughterBoardOptions.SelectMany(y => y.Entries)
                                           .ToList()
                                           .ForEach(y => y.HandleDeviceParameterValueChange(x, this));
                    }
                    else if (OptionsType == OptionsType.ExtensionBoardOptions)
                    {
                        DeviceConfiguration.ExtensionBoardOptions.SelectMany(y => y.Entries)
                                           .ToList()
                                           .ForEach(y => y.HandleDeviceParameterValueChange(x, this));
                    }
                    else if (OptionsType == OptionsType.MechanicOptions)
                    {
                        DeviceConfiguration.MechanicOptions.SelectMany(y => y.Entries)
                                           .ToList()
                                           .ForEach(y => y.HandleDeviceParameterValueChange(x, this));
                    }
                    else
                    {
                        DeviceConfiguration.ElectronicHardwareOptions
                                           .SelectMany(y => y.Entries)
                                           .ToList()
                                           .ForEach(y => y.HandleDeviceParameterValueChange(x, this));
                        DeviceConfiguration.MechanicalHardwareOptions
                                           .SelectMany(y => y.Entries)
                                           .ToList()
                                           .ForEach(y => y.HandleDeviceParameterValueChange(x, this));
                        DeviceConfiguration.SoftwareOptions
                                           .SelectMany(y => y.Entries)
                                           .ToList()
                                           .ForEach(y => y.HandleDeviceParameterValueChange(x, this));
                    }
                }
            };
        });
    }

    public OptionsType OptionsType { get; }
    /// <summary>
    /// Keeps the low six bits (0xFF &gt;&gt; 2 is 0x3F); for 0xFD05 (group 253, sub 0, revision 5)
    /// it yields 5.
    /// </summary>
    public int RevisionNumber => (RevisionDeviceParameter is not null) ? (int)(RevisionDeviceParameter.Value & (0xFF >> 2)) : -1;
    public IntegerDeviceParameter? RevisionDeviceParameter { get; }
    internal List<IntegerDeviceParameter> DataDeviceParameter { get; }
    internal IDeviceConfiguration DeviceConfiguration { get; }

    internal void AddDeviceParameter(int groupNumber, int subIndex)
    {
        // Accepted groups are 1–239 and 253; any other group, or a sub index outside 0–3, returns
        // without writing anything.
        var isValidGroupNumber = groupNumber switch
        {
            >= 1 and <= 127 or >= 128 and <= 239 or 253 => true,
            _ => false
        };
        if (!isValidGroupNumber) return;
        if (subIndex is < 0 or > 3) return;
        var isLowerRange = true;
        // The revision slot (element 0, group 253 sub index 0) keeps its place: it is neither an
        // insert position nor shifted.
        var parameters = DataDeviceParameter.Where(x => !ReferenceEquals(x, RevisionDeviceParameter)).ToList();
        var entries = parameters.Select(x => new Tuple<int, int, IntegerDeviceParameter>(GetGroupNumber(x.Value), GetSubIndex(x.Value), x)).ToList();
        // Only entries in the same range as the new group guide its position: 1–127, or else
        // 128–239 together with 253.
        if (groupNumber is >= 1 and <= 127)
        {
            isLowerRange = true;
            entries = entries.Where(x => x.Item1 is >= 1 and <= 127).ToList();
        }
        else
        {
            isLowerRange = false;
            entries = entries.Where(x => x.Item1 is >= 128 and <= 239 or 253).ToList();
        }

        var insertIndex = -1;
        // Inside an existing group the new entry goes after the last entry with a smaller sub
        // index, or before the group's first entry.
        var groupEntries = entries.Where(x => x.Item1 == groupNumber).OrderBy(x => x.Item2).ToList();
        if (groupEntries.Any())
        {
            var previousEntry = groupEntries.LastOrDefault(x => x.Item2 < subIndex);
            if (previousEntry is not null)
                insertIndex = parameters.IndexOf(previousEntry.Item3) + 1;
            else
                insertIndex = parameters.IndexOf(groupEntries.First().Item3);
        }
        else if (!entries.Any())
        {
            // With no entry in range, a lower-range group takes the first zero slot (value 0
            // decodes as group 0), or the front if there is none; an upper-range group takes the
            // front.
            if (isLowerRange)
            {
                var emptyParameter = parameters.FirstOrDefault(x => x.Value == 0);
                if (emptyParameter is not null)
                    insertIndex = parameters.IndexOf(emptyParameter);
                else
                    insertIndex = 0;
            }
            else
            {
                insertIndex = 0;
            }
        }
        else
        {
            // Otherwise it follows the last entry of the highest lower group, or precedes the
            // first in-range entry when no group is lower.
            var previousGroupEntry = entries.Where(x => x.Item1 < groupNumber).OrderBy(x => x.Item1).LastOrDefault();
            if (previousGroupEntry is not null)
                insertIndex = parameters.IndexOf(previousGroupEntry.Item3) + 1;
            else
                insertIndex = parameters.IndexOf(entries.First().Item3);
        }

        var values = parameters.Select(x => x.Value).ToList();
        // Example: group 5, sub 3 gives 0x500 + 0xC0 = 0x5C0, with the revision bits left at zero.
        var newValue = (groupNumber << 8) + (subIndex << 6);
        // The list now holds one more value than there are parameters, and writing back by index
        // drops the last value; an insert at the end therefore discards the new value itself. E.g.
        // [0x580, 0x600, 0] with 0x5C0 inserted at 1 writes [0x580, 0x5C0, 0x600].
        values.Insert(insertIndex, newValue);
        var index = 0;
        foreach (var parameter in parameters)
        {
            // Every parameter gets its new value and is written to the device one at a time, in
            // list order.
            parameter.SetWriteLock(values[index++]);
            parameter.DeviceShell.Write(parameter, parameter.ToByteArray(), true, true, true, true, true, null, null, null, null, false, true);
        }
    }

    public void RemoveDeviceParameter(int groupNumber, int subIndex)
    {
        var parameters = DataDeviceParameter.ToList();
        var parameterToRemove = parameters.FirstOrDefault(x => (GetGroupNumber(x.Value) == groupNumber) && (GetSubIndex(x.Value) == subIndex));
        // The revision slot (group 253, sub 0) is never removed, and a pair with no match returns
        // without writing.
        if ((parameterToRemove is null) || ((groupNumber == 253) && (subIndex == 0))) return;
        // Later values move up one slot and a zero fills the tail. E.g. [0xFD05, 0x580, 0x5C0],
        // removing group 5 sub 3, writes [0xFD05, 0x580, 0].
        var values = parameters.Select(x => x.Value).ToList();
        var removeIndex = parameters.IndexOf(parameterToRemove);
        values.RemoveAt(removeIndex);
        values.Add(default);
        var index = 0;
        foreach (var parameter in parameters)
        {
            parameter.SetWriteLock(values[index++]);
            parameter.DeviceShell.Write(parameter, parameter.ToByteArray(), true, true, true, true, true, null, null, null, null, false, true);
        }
    }

    /// <summary>
    /// Returns the first match, the revision slot included, or null when no value decodes to the
    /// pair.
    /// </summary>
    internal IntegerDeviceParameter? Find(int groupNumber, int subIndex) => DataDeviceParameter.FirstOrDefault(x => (GetGroupNumber(x.Value) == groupNumber) && (GetSubIndex(x.Value) == subIndex));
    /// <summary>
    /// Bits 8–15, e.g. 0x5C0 gives group 5.
    /// </summary>
    internal static int GetGroupNumber(long value) => (int)((value & (0xFF << 8)) >> 8);
    /// <summary>
    /// Bits 6–7, e.g. 0x5C0 gives sub index 3.
    /// </summary>
    internal static int GetSubIndex(long value) => (int)((value & (0x03 << 6)) >> 6);
}
