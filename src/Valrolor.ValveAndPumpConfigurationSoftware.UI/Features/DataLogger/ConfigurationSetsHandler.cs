/*
 * Saves, lists, applies and deletes data logger configuration sets kept in ApplicationDataStorage.
 * Export reads the trigger and channel parameters from the device through its DeviceShell and
 * copies them into a ConfigurationSet. Import writes a stored set back to the device, one
 * parameter at a time. The single shared handler keeps an observable list of all stored sets,
 * sorted by name, and reloads it from storage after each add, update or delete. Before saving, new
 * names are made unique per device type, which matches how a set's storage id joins device type
 * and name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using telrotia.DataStorage;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DataLogger;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.DataLogger
{
    public class ConfigurationSetsHandler : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Created lazily by the ConfigurationSets getter, and null until that property is first
        /// read.
        /// </summary>
        NotifyChangeCollection<ConfigurationSet> _configurationSets;

        #endregion Fields


        #region Constructors

        ConfigurationSetsHandler()
            : base()
        { }

        #endregion Constructors


        #region Singletone

        /// <summary>
        /// The only instance. The constructor is private, so every caller shares this handler and
        /// its list through Current.
        /// </summary>
        private static readonly ConfigurationSetsHandler CurrentHandler = new ConfigurationSetsHandler();

        public static ConfigurationSetsHandler Current
        {
            get { return CurrentHandler; }
        }

        #endregion Singletone


        #region Properties

        /// <summary>
        /// The field is assigned before updateConfigurationSets runs, so that method's own reads of
        /// this property return the new collection instead of entering this branch again. The first
        /// read therefore fills the list from storage.
        /// </summary>
        public NotifyChangeCollection<ConfigurationSet> ConfigurationSets
        {
            get
            {
                if (_configurationSets == null)
                {
                    _configurationSets = new NotifyChangeCollection<ConfigurationSet>(() =>
                    {
                        OnPropertyChanged<ConfigurationSetsHandler>((x) => x.ConfigurationSets);
                    });

                    updateConfigurationSets();
                }

                return _configurationSets;
            }
        }

        #endregion Properties


        #region Methods

        /// <summary>
        /// Builds a set from the device's current state without saving it. Each trigger and channel
        /// parameter is read through DeviceShell.ReadWaiting before its Value is copied.
        /// DivisionLength and TriggerPosition come from the data logger model directly. DeviceType
        /// is null for devices that GetDeviceType does not recognise.
        /// </summary>
        public static ConfigurationSet ExportToDataStorageConfiguration(
            string name,
            IHydraulicDeviceModel deviceModel)
        {
            ConfigurationSet configurationSet = new ConfigurationSet
            {
                Name = name,
                DeviceType = GetDeviceType(deviceModel),
                DivisionLength = deviceModel.DataLogger.DivisionLengthInMilliseconds,
                TriggerConfiguration = new ConfigurationSetTriggerItem()
            };

            deviceModel.DeviceShell.ReadWaiting(
                deviceModel.DataLogger.TriggerConfiguration.ReferenceDeviceParameter);
            deviceModel.DeviceShell.ReadWaiting(
                deviceModel.DataLogger.TriggerConfiguration.TypeDeviceParameter);
            deviceModel.DeviceShell.ReadWaiting(
                deviceModel.DataLogger.TriggerConfiguration.LevelDeviceParameter);
            deviceModel.DeviceShell.ReadWaiting(
                deviceModel.DataLogger.TriggerConfiguration.CouplingDeviceParameter);
            deviceModel.DeviceShell.ReadWaiting(
                deviceModel.DataLogger.TriggerConfiguration.SlopeDeviceParameter);
            deviceModel.DeviceShell.ReadWaiting(
                deviceModel.DataLogger.TriggerConfiguration.PositionDeviceParameter);
            configurationSet.TriggerConfiguration.Reference = deviceModel.DataLogger.TriggerConfiguration.ReferenceDeviceParameter.Value;
            configurationSet.TriggerConfiguration.Type = deviceModel.DataLogger.TriggerConfiguration.TypeDeviceParameter.Value;
            configurationSet.TriggerConfiguration.Level = deviceModel.DataLogger.TriggerConfiguration.LevelDeviceParameter.Value;
            configurationSet.TriggerConfiguration.Coupling = deviceModel.DataLogger.TriggerConfiguration.CouplingDeviceParameter.Value;
            configurationSet.TriggerConfiguration.Slope = deviceModel.DataLogger.TriggerConfiguration.SlopeDeviceParameter.Value;
            configurationSet.TriggerConfiguration.Position = deviceModel.DataLogger.TriggerConfiguration.PositionDeviceParameter.Value;
            configurationSet.TriggerConfiguration.TriggerPosition = deviceModel.DataLogger.TriggerConfiguration.TriggerPositionInMilliseconds;

            configurationSet.ChannelConfigurations = new List<ConfigurationSetChannelItem>();

            foreach (DataLoggerChannel channel in deviceModel.DataLogger.Channels)
            {
                ConfigurationSetChannelItem channelConfigurationSet = new ConfigurationSetChannelItem();

                deviceModel.DeviceShell.ReadWaiting(
                channel.ReferenceDeviceParameter);
                deviceModel.DeviceShell.ReadWaiting(
                   channel.EnableDeviceParameter);
                channelConfigurationSet.Number = channel.ChannelNumber;
                channelConfigurationSet.Reference = channel.ReferenceDeviceParameter.Value;
                channelConfigurationSet.Enable = channel.EnableDeviceParameter.Value;
                // Stored as a percent of 16384, so a raw value of 8192 becomes 8192 / 16384 * 100
                // = 50.0. The math runs in decimal and is cast to double only at the end.
                channelConfigurationSet.Offset = (double)(channel.OffsetParameter.Value / (16384m) * 100m);
                channelConfigurationSet.DivisionHeight = (double)(channel.DivisionHeightParameter.Value / (16384m) * 100m);

                configurationSet.ChannelConfigurations.Add(channelConfigurationSet);
            }

            return configurationSet;
        }

        /// <summary>
        /// Applies a stored set to the device. Each trigger and channel parameter first gets a
        /// write lock for the new value and is then written as the bytes from its ToByteArray.
        /// DivisionLength, TriggerPosition, Offset and DivisionHeight are assigned on the model
        /// instead of being written through DeviceShell.
        /// </summary>
        public static void ImportFromDataStorageConfiguration(IHydraulicDeviceModel deviceModel, ConfigurationSet configurationSet)
        {
            deviceModel.DataLogger.DivisionLengthInMilliseconds = configurationSet.DivisionLength;

            deviceModel.DataLogger.TriggerConfiguration.ReferenceDeviceParameter.SetWriteLock(configurationSet.TriggerConfiguration.Reference);
            deviceModel.DeviceShell.Write(
                deviceModel.DataLogger.TriggerConfiguration.ReferenceDeviceParameter,
                deviceModel.DataLogger.TriggerConfiguration.ReferenceDeviceParameter.ToByteArray(configurationSet.TriggerConfiguration.Reference));

            deviceModel.DataLogger.TriggerConfiguration.TypeDeviceParameter.SetWriteLock(configurationSet.TriggerConfiguration.Type);
            deviceModel.DeviceShell.Write(
                deviceModel.DataLogger.TriggerConfiguration.TypeDeviceParameter,
                deviceModel.DataLogger.TriggerConfiguration.TypeDeviceParameter.ToByteArray(configurationSet.TriggerConfiguration.Type));

            deviceModel.DataLogger.TriggerConfiguration.LevelDeviceParameter.SetWriteLock(configurationSet.TriggerConfiguration.Level);
            deviceModel.DeviceShell.Write(
                deviceModel.DataLogger.TriggerConfiguration.LevelDeviceParameter,
                deviceModel.DataLogger.TriggerConfiguration.LevelDeviceParameter.ToByteArray(configurationSet.TriggerConfiguration.Level));

            deviceModel.DataLogger.TriggerConfiguration.CouplingDeviceParameter.SetWriteLock(configurationSet.TriggerConfiguration.Coupling);
            deviceModel.DeviceShell.Write(
                deviceModel.DataLogger.TriggerConfiguration.CouplingDeviceParameter,
                deviceModel.DataLogger.TriggerConfiguration.CouplingDeviceParameter.ToByteArray(configurationSet.TriggerConfiguration.Coupling));

            deviceModel.DataLogger.TriggerConfiguration.SlopeDeviceParameter.SetWriteLock(configurationSet.TriggerConfiguration.Slope);
            deviceModel.DeviceShell.Write(
                deviceModel.DataLogger.TriggerConfiguration.SlopeDeviceParameter,
                deviceModel.DataLogger.TriggerConfiguration.SlopeDeviceParameter.ToByteArray(configurationSet.TriggerConfiguration.Slope));

            deviceModel.DataLogger.TriggerConfiguration.PositionDeviceParameter.SetWriteLock(configurationSet.TriggerConfiguration.Position);
            deviceModel.DeviceShell.Write(
                deviceModel.DataLogger.TriggerConfiguration.PositionDeviceParameter,
                deviceModel.DataLogger.TriggerConfiguration.PositionDeviceParameter.ToByteArray(configurationSet.TriggerConfiguration.Position));

            deviceModel.DataLogger.TriggerConfiguration.TriggerPositionInMilliseconds = configurationSet.TriggerConfiguration.TriggerPosition;

            foreach (ConfigurationSetChannelItem channelConfiguration in configurationSet.ChannelConfigurations)
            {
                // Channels are matched by number, not by position. A stored channel with no
                // matching device channel is skipped, and device channels missing from the set
                // keep their settings.
                DataLoggerChannel channel = deviceModel.DataLogger.Channels.FirstOrDefault(x => x.ChannelNumber == channelConfiguration.Number);

                if (channel != null)
                {
                    channel.ReferenceDeviceParameter.SetWriteLock(channelConfiguration.Reference);
                    deviceModel.DeviceShell.Write(
                        channel.ReferenceDeviceParameter,
                        channel.ReferenceDeviceParameter.ToByteArray(channelConfiguration.Reference));
                    channel.EnableDeviceParameter.SetWriteLock(channelConfiguration.Enable);
                    deviceModel.DeviceShell.Write(
                        channel.EnableDeviceParameter,
                        channel.EnableDeviceParameter.ToByteArray(channelConfiguration.Enable));
                    // Reverses the export scaling: 50.0 percent gives 50 * 16384 / 100 = 8192.
                    channel.OffsetParameter.Value = (decimal)(channelConfiguration.Offset * 16384d / 100d);
                    channel.DivisionHeightParameter.Value = (decimal)(channelConfiguration.DivisionHeight * 16384 / 100d);
                }
            }
        }

        /// <summary>
        /// The requested name is first made unique among the listed sets of the same device type,
        /// so an existing set keeps its name. The list is then reloaded from storage.
        /// </summary>
        public void AddConfigurationSet(
            string configurationSetName,
            IHydraulicDeviceModel deviceModel)
        {
            ApplicationDataStorage.Current.Save(
                ExportToDataStorageConfiguration(
                    createUniqueConfigurationSetName(
                        configurationSetName,
                        GetDeviceType(deviceModel)),
                    deviceModel));
            updateConfigurationSets();
        }

        /// <summary>
        /// Saves the device's current state under the set's existing Name, with the device type
        /// taken from deviceModel, then reloads the list.
        /// </summary>
        public void UpdateConfigurationSet(ConfigurationSet configurationSet, IHydraulicDeviceModel deviceModel)
        {
            ApplicationDataStorage.Current.Save(
                ExportToDataStorageConfiguration(
                    configurationSet.Name,
                    deviceModel));
            updateConfigurationSets();
        }

        public void DeleteConfigurationSet(ConfigurationSet configurationSet)
        {
            ApplicationDataStorage.Current.Delete(configurationSet);
            updateConfigurationSets();
        }

        /// <summary>
        /// Rebuilds the list from storage. It is cleared, refilled with every stored
        /// ConfigurationSet ordered by Name, and then a change for ConfigurationSets is raised.
        /// Sets of every device type are included.
        /// </summary>
        private void updateConfigurationSets()
        {
            ConfigurationSets.Clear();

            ApplicationDataStorage.Current.Select<ConfigurationSet>().OrderBy(x => x.Name).ToList().
                ForEach(x => { ConfigurationSets.Add(x); });

            OnPropertyChanged<ConfigurationSetsHandler>((x) => x.ConfigurationSets);
        }

        /// <summary>
        /// Maps valve models (axis control or digital control) and radial piston pumps to the type
        /// strings stored with a set. Any other model yields null, which concatenates as empty in
        /// the storage id and gives "_" + Name.
        /// </summary>
        internal static string GetDeviceType(IDeviceModel deviceModel)
        {
            if (deviceModel is IAxisControlValveDeviceModel || deviceModel is IDigitalControlValveDeviceModel)
            {
                return "Valrolor.ValveAndPumpConfigurationSoftware.Devices.HydraulicDevices.Valve";
            }

            if (deviceModel is IRadialPistonPumpDeviceModel)
            {
                return "Valrolor.ValveAndPumpConfigurationSoftware.Devices.HydraulicDevices.RadialPistonPump";
            }

            return null;
        }

        /// <summary>
        /// Compares against Name + "_" + DeviceType of the listed sets, so the same name under
        /// another device type is no conflict. If the name is taken, suffixes start at 2: with
        /// "Setup" and "Setup (2)" stored for a valve, the result is "Setup (3)". A free name is
        /// returned unchanged.
        /// </summary>
        private string createUniqueConfigurationSetName(string configurationSetName, string deviceType)
        {
            string uniqueConfigurationSetName = configurationSetName;
            List<string> configurationSetNames = ConfigurationSets.Select(x => x.Name + "_" + x.DeviceType).ToList();

            if (configurationSetNames.Contains(uniqueConfigurationSetName + "_" + deviceType))
            {
                int i = 2;

                while (configurationSetNames.Contains(uniqueConfigurationSetName + " (" + i + ")" + "_" + deviceType))
                {
                    i++;
                }

                uniqueConfigurationSetName = uniqueConfigurationSetName + " (" + i + ")";
            }

            return uniqueConfigurationSetName;
        }

        #endregion Methods
    }

    /// <summary>
    /// Trigger settings of a set, kept as the raw long parameter values. TriggerPosition holds the
    /// data logger's trigger position in milliseconds.
    /// </summary>
    [XmlRoot("DataLoggerTriggerDataStorageConfiguration")]
    public class ConfigurationSetTriggerItem
    {
        public long Reference { get; set; }

        public long Type { get; set; }

        public long Level { get; set; }

        public long Coupling { get; set; }

        public long Slope { get; set; }

        public long Position { get; set; }

        public int TriggerPosition { get; set; }
    }

    /// <summary>
    /// A stored data-logger configuration: division length, trigger and channel settings of one
    /// device type. The id joins DeviceType and Name, so the same name can exist once per device
    /// type.
    /// </summary>
    [XmlRoot("DataLoggerDataStorageConfiguration")]
    public class ConfigurationSet : IGenericObject
    {
        public string Name { get; set; }

        public string DeviceType { get; set; }

        /// <summary>
        /// Division length in milliseconds, copied to and from the data logger's
        /// DivisionLengthInMilliseconds.
        /// </summary>
        public int DivisionLength { get; set; }

        public ConfigurationSetTriggerItem TriggerConfiguration { get; set; }

        public List<ConfigurationSetChannelItem> ChannelConfigurations { get; set; }

        string IGenericObject.GenericObjectId => DeviceType + "_" + Name;
    }

    /// <summary>
    /// Settings of one data logger channel. On import, Number is used to find the matching device
    /// channel, and Enable and Reference hold raw parameter values.
    /// </summary>
    [XmlRoot("DataLoggerChannelDataStorageConfiguration")]
    public class ConfigurationSetChannelItem
    {
        public int Number { get; set; }

        public long Enable { get; set; }

        public long Reference { get; set; }

        /// <summary>
        /// Percent of 16384.
        /// </summary>
        public double Offset { get; set; }

        /// <summary>
        /// Percent of 16384.
        /// </summary>
        public double DivisionHeight { get; set; }
    }
}
