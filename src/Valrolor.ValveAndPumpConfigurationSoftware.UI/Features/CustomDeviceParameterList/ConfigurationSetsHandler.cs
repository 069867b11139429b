/*
 * Keeps the application-wide list of saved custom parameter list sets and creates, updates and
 * deletes them in ApplicationDataStorage. ConfigurationSet is the stored record. It is identified
 * by device type and name and holds one ConfigurationSetItem per parameter taken from a device
 * model's custom parameter list. ConfigurationSetsHandler is one shared instance, and every change
 * is saved to storage first. Adding or deleting then reloads the whole list from storage, sorted
 * by name, so the bound collection shows what storage returns.
 */
using telrotia.DataStorage;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CustomDeviceParameterList;
using Valrolor.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Serialization;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.CustomDeviceParameterList
{
    [XmlRoot("CustomDeviceParameterListDataStorageConfiguration")]
    [FullNameProvidingGenericObject(FullName = "Valrolor.ValveAndPumpConfigurationSoftware.UI.ClassicHydraulicDevices.CustomDeviceParameterList.CustomDeviceParameterListDataStorageConfiguration")]
    public class ConfigurationSet : IGenericObject
    {
        public string DeviceType { get; set; }

        public string Name { get; set; }

        [XmlArray("ItemConfigurations")]
        [XmlArrayItem("CustomDeviceParameterListItemDataStorageConfiguration")]
        public List<CustomDeviceParameterList.ConfigurationSetItem> Items { get; set; }

        /// <summary>
        /// The id joins DeviceType and Name with an underscore, so it depends on both fields being
        /// set before the set is saved.
        /// </summary>
        string IGenericObject.GenericObjectId
        {
            get
            {
                return this.DeviceType + "_" + this.Name;
            }
        }
    }

    [XmlRoot("CustomDeviceParameterListItemDataStorageConfiguration")]
    public class ConfigurationSetItem
    {
        public bool KeepUpToDate { get; set; }
        public string InternalName { get; set; }
        /// <summary>
        /// Holds CanOpenAddress.ToString() from when the item was stored. areEqual also accepts
        /// text containing " / 0x" by turning that into "#" before comparing.
        /// </summary>
        public string CanOpenAddressString { get; set; }
    }

    public class ConfigurationSetsHandler : ViewModelBase
    {
        /// <summary>
        /// This is the one instance behind Current, and the private constructor keeps any other
        /// from being made.
        /// </summary>
        private static readonly ConfigurationSetsHandler CurrentHandler = new ConfigurationSetsHandler();

        private NotifyChangeCollection<ConfigurationSet> _configurationSets;

        private ConfigurationSetsHandler() { }

        public static ConfigurationSetsHandler Current
        {
            get
            {
                return CurrentHandler;
            }
        }

        public NotifyChangeCollection<ConfigurationSet> ConfigurationSets
        {
            get
            {
                // The collection is built on first read. The field is assigned before
                // updateConfigurationSets runs, because that method reads this property again and
                // would otherwise recurse without end. The collection's callback raises a change
                // notification for this property whenever the collection reports a change.
                if (_configurationSets == null)
                {
                    _configurationSets = new NotifyChangeCollection<ConfigurationSet>(() =>
                    {
                        OnPropertyChanged((ConfigurationSetsHandler x) => x.ConfigurationSets);
                    }
                    );

                    updateConfigurationSets();
                }

                return _configurationSets;
            }
        }

        public ConfigurationSet AddConfigurationSet(string configurationSetName, IHydraulicDeviceModel deviceModel)
        {
            ConfigurationSet configurationSet = new ConfigurationSet()
            {
                DeviceType = GetDeviceType(deviceModel),
                Name = createUniqueConfigurationSetName(configurationSetName, GetDeviceType(deviceModel)),
                Items = new List<CustomDeviceParameterList.ConfigurationSetItem>()
            };

            // Only entries with a CanOpenAddress are copied, and the rest of the device model's
            // list is not stored in the set.
            deviceModel.CustomDeviceParameterList.Where(x => x != null && x.DeviceParameter.CanOpenAddress != null).ToList().ForEach(
                x => configurationSet.Items.Add(new ConfigurationSetItem()
                {
                    CanOpenAddressString = x.DeviceParameter.CanOpenAddress.ToString(),
                    InternalName = x.DeviceParameter.InternalName,
                    KeepUpToDate = x.KeepUpToDate
                })
                );

            // Saving before updateConfigurationSets lets the reload pick up the new set together
            // with the existing ones.
            ApplicationDataStorage.Current.Save(configurationSet);
            updateConfigurationSets();

            // The returned object is looked up in the reloaded collection by name and device type,
            // not taken from the local variable.
            return ConfigurationSets.First(x => x.Name == configurationSet.Name && x.DeviceType == GetDeviceType(deviceModel));
        }

        /// <summary>
        /// Makes the set's items match the given list in two passes and saves it without reloading
        /// the collection, with areEqual deciding matches on address and internal name. Example:
        /// stored items A and B with a list holding B and C remove A, keep B exactly as stored, and
        /// add C with its current KeepUpToDate. Removal runs first, so the add pass checks against
        /// the pruned items.
        /// </summary>
        public void UpdateConfigurationSet(ConfigurationSet configurationSet, Devices.Features.CustomDeviceParameterList.CustomDeviceParameterList customDeviceParameterList)
        {
            //first handle ConfigurationSetItem, which will be removed
            configurationSet.Items.Where(x => x != null && !customDeviceParameterList.Any(y => areEqual(y, x))).ToList().
                ForEach(x => configurationSet.Items.Remove(x));

            //then handle CustomDeviceParameterListItem, which will be added
            customDeviceParameterList.Where(x => x != null && x.DeviceParameter.CanOpenAddress != null && !configurationSet.Items.Any(y => areEqual(x, y))).ToList().
                ForEach(x => configurationSet.Items.Add(new ConfigurationSetItem()
                {
                    CanOpenAddressString = x.DeviceParameter.CanOpenAddress.ToString(),
                    InternalName = x.DeviceParameter.InternalName,
                    KeepUpToDate = x.KeepUpToDate
                })
                );

            ApplicationDataStorage.Current.Save(configurationSet);
        }

        public void DeleteConfigurationSet(ConfigurationSet configurationSet)
        {
            // Deleting and then reloading keeps ConfigurationSets in step with storage.
            ApplicationDataStorage.Current.Delete(configurationSet);
            updateConfigurationSets();
        }

        /// <summary>
        /// Maps a model to the string stored in ConfigurationSet.DeviceType. Both valve model
        /// interfaces share one string and the radial piston pump has its own. Any other model, or
        /// null, gives null.
        /// </summary>
        internal static string GetDeviceType(IDeviceModel deviceModel)
        {
            if (deviceModel is IAxisControlValveDeviceModel ||  deviceModel is IDigitalControlValveDeviceModel)
            {
                return "Valrolor.ValveAndPumpConfigurationSoftware.Devices.HydraulicDevices.Valve";
            }
            else if (deviceModel is IRadialPistonPumpDeviceModel)
            {
                return "Valrolor.ValveAndPumpConfigurationSoftware.Devices.HydraulicDevices.RadialPistonPump";
            }

            return null;
        }

        private void updateConfigurationSets()
        {
            // Clearing and refilling keeps the same collection instance, and the explicit
            // notification is raised after the refill is complete.
            ConfigurationSets.Clear();
            ApplicationDataStorage.Current.Select<ConfigurationSet>().OrderBy(x => x.Name).ToList().ForEach(x => ConfigurationSets.Add(x));
            OnPropertyChanged((ConfigurationSetsHandler x) => x.ConfigurationSets);
        }

        private bool areEqual(Devices.Features.CustomDeviceParameterList.CustomDeviceParameterListItem customDeviceParameterListItem, ConfigurationSetItem configurationSetItem)
        {
            // An item without a DeviceParameter and CanOpenAddress never matches. A null stored
            // address counts as an empty string, any " / 0x" in it becomes "#" before it is
            // compared with CanOpenAddress.ToString(), and the internal names must then also be
            // equal.
            if(customDeviceParameterListItem.DeviceParameter != null && customDeviceParameterListItem.DeviceParameter.CanOpenAddress != null)
            {
                if (customDeviceParameterListItem.DeviceParameter.CanOpenAddress.ToString() == (configurationSetItem.CanOpenAddressString ?? "").Replace(" / 0x", "#"))
                {
                    return customDeviceParameterListItem.DeviceParameter.InternalName == configurationSetItem.InternalName;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the name unchanged if no listed set of this device type uses it; otherwise it
        /// appends the lowest free number starting at 2. Example: with "Set" and "Set (2)" already
        /// present for the type, the result is "Set (3)". Sets of other device types are not
        /// counted.
        /// </summary>
        private string createUniqueConfigurationSetName(string configurationSetName, string deviceType)
        {
            string name = configurationSetName;
            var configurationSets = ConfigurationSets.Select(x => x.Name + "_" + x.DeviceType).ToList();
            if (configurationSets.Contains(name + "_" + deviceType))
            {
                int number = 2;
                while (configurationSets.Contains(name + " (" + number.ToString() + ")_" + deviceType))
                {
                    number++;
                }

                name += " (" + number.ToString() + ")";
            }

            return name;
        }
    }
}
