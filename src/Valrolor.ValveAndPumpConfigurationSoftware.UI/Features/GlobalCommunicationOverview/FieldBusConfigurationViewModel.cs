/*
 * Offers the four CANopen network management transmission types as checkable items for a single
 * field bus interface. Each TypeItem reads and writes the interface's selection through a fresh
 * ConfigurationItem, so the stored setting is the only state and every item sees changes made by
 * the others. After a change the item asks the global communication overview, if one exists, to
 * synchronize that interface.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Valrolor.FieldBusCommunication;
using Valrolor.FieldBusCommunication.CanOpen;
using Valrolor.FieldBusCommunication.FieldBusInterfaces;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.GlobalCommunicationOverview
{
    public class FieldBusConfigurationViewModel : ViewModelBase
    {
        public FieldBusConfigurationViewModel(IFieldBusInterface fieldBusInterface)
        {
            // The interface is stored before the list is built because the Select lambda reads the
            // FieldBusInterface property.
            FieldBusInterface = fieldBusInterface;
            // The offered types are fixed here; a type can be stored in the settings and still not
            // appear as an item if it is missing from this list.
            Items = new[]
            {
                typeof(NetworkManagementBootUpTransmission),
                typeof(NetworkManagementHeartbeatTransmission),
                typeof(NetworkManagementNodeControlTransmission),
                typeof(NetworkManagementNodeGuardingTransmission),
            }
            .Select(x => new TypeItem(FieldBusInterface, x))
            .ToList();
        }

        public IFieldBusInterface FieldBusInterface { get; private set; }
        public IList<TypeItem> Items { get; private set; }

        /// <summary>
        /// Binds one transmission type to a check box; IsChecked reflects whether the type is in
        /// the stored list for this interface.
        /// </summary>
        public class TypeItem
        {
            public TypeItem(IFieldBusInterface fieldBusInterface, Type type)
            {
                FieldBusInterface = fieldBusInterface;
                Type = type;
            }
            public IFieldBusInterface FieldBusInterface { get; private set; }
            public Type Type { get; private set; }
            public bool IsChecked
            {
                // The getter builds a new ConfigurationItem on every call, so it always reflects
                // the current stored value rather than a cached one.
                get { return new ConfigurationItem(FieldBusInterface).ConfiguredTransmissionTypes.Contains(Type); }
                set
                {
                    // Acting only on a real change keeps the stored list free of duplicates and
                    // avoids resynchronizing needlessly. Each branch reads the list, edits it,
                    // writes the whole list back, and then refreshes the overview.
                    // Until the overview has been shown there is no CurrentViewModel to refresh;
                    // it reads the stored list when it is created.
                    if (value && !IsChecked)
                    {
                        // A fresh ConfigurationItem rereads the setting, so the list edited here
                        // already contains changes made through the other items.
                        var configurationItem = new ConfigurationItem(FieldBusInterface);
                        var configuredTransmissionTypes = configurationItem.ConfiguredTransmissionTypes;
                        configuredTransmissionTypes.Add(Type);
                        configurationItem.ConfiguredTransmissionTypes = configuredTransmissionTypes;
                        GlobalCommunicationOverviewUserControl.CurrentViewModel?.Synchronize(FieldBusInterface);
                    }
                    else if (!value && IsChecked)
                    {
                        var configurationItem = new ConfigurationItem(FieldBusInterface);
                        var configuredTransmissionTypes = configurationItem.ConfiguredTransmissionTypes;
                        // List.Remove drops only the first matching entry; the guard in the add
                        // branch is what keeps a single entry per type.
                        configuredTransmissionTypes.Remove(Type);
                        configurationItem.ConfiguredTransmissionTypes = configuredTransmissionTypes;
                        GlobalCommunicationOverviewUserControl.CurrentViewModel?.Synchronize(FieldBusInterface);
                    }
                }
            }
        }
    }
}
