using Valrolor.Common;

namespace Valrolor.FieldBusCommunication.FieldBusInterfaces
{
    /// <summary>
    /// Exposes the identifiers of one fieldbus interface as read-write properties. Every getter and
    /// setter goes straight to ApplicationSettings, keyed by the interface and the property, so
    /// this object keeps no state of its own and separate instances for the same interface see the
    /// same values.
    /// </summary>
    public class CobIdConfiguration
    {
        /// <summary>
        /// The interface passed here is the key for every read and write below, so values stored
        /// under one interface are not visible through another.
        /// </summary>
        public CobIdConfiguration(FieldBusInterface fieldBusInterface)
        {
            FieldBusInterface = fieldBusInterface;
        }

        private FieldBusInterface FieldBusInterface { get; set; }

        /// <summary>
        /// Broadcast Cob ID used to receive network management messages.
        /// </summary>
        public ushort NetworkManagementBroadcastCobId
        {
            // The last argument is the default returned when nothing has been stored for this
            // interface, here 0.
            get { return ApplicationSettings.Get<CobIdConfiguration, ushort>(FieldBusInterface, x => x.NetworkManagementBroadcastCobId, 0); }
            // The value is stored with no range check; nothing in this class keeps a base plus
            // node ID below any limit.
            set { ApplicationSettings.Set<CobIdConfiguration, ushort>(FieldBusInterface, x => x.NetworkManagementBroadcastCobId, value, null); }
        }

        /// <summary>
        /// Broadcast Cob ID used to receive synchronization messages.
        /// </summary>
        public ushort SynchronizationBroadcastCobId
        {
            get { return ApplicationSettings.Get<CobIdConfiguration, ushort>(FieldBusInterface, x => x.SynchronizationBroadcastCobId, 128); }
            set { ApplicationSettings.Set<CobIdConfiguration, ushort>(FieldBusInterface, x => x.SynchronizationBroadcastCobId, value, null); }
        }

        /// <summary>
        /// Broadcast Cob ID used to receive time stamp messages.
        /// </summary>
        public ushort TimeStampBroadcastCobId
        {
            get { return ApplicationSettings.Get<CobIdConfiguration, ushort>(FieldBusInterface, x => x.TimeStampBroadcastCobId, 256); }
            set { ApplicationSettings.Set<CobIdConfiguration, ushort>(FieldBusInterface, x => x.TimeStampBroadcastCobId, value, null); }
        }

        /// <summary>
        /// Base Cob ID used to receive and transmit emergency messages.
        /// The Servers unique Node ID is added to this value.
        /// </summary>
        public ushort EmergencyCobId
        {
            get { return ApplicationSettings.Get<CobIdConfiguration, ushort>(FieldBusInterface, x => x.EmergencyCobId, 128); }
            set { ApplicationSettings.Set<CobIdConfiguration, ushort>(FieldBusInterface, x => x.EmergencyCobId, value, null); }
        }

        /// <summary>
        /// Base Cob ID used to transmit process data for the lowest 32 signals (feedbacks stack 1-4).
        /// The Servers unique Node ID is added to this value to get the final value.
        /// </summary>
        public ushort TransmitProcessData1CobId
        {
            // Base defaults sit 128 apart in steps of 256 (384, 640, 896, 1152) so each leaves
            // room for node IDs before the matching receive base (512, 768, 1024, 1280). For
            // example, node 5 transmits on 384 + 5 = 389 and receives on 512 + 5 = 517.
            get { return ApplicationSettings.Get<CobIdConfiguration, ushort>(FieldBusInterface, x => x.TransmitProcessData1CobId, 384); }
            set { ApplicationSettings.Set<CobIdConfiguration, ushort>(FieldBusInterface, x => x.TransmitProcessData1CobId, value, null); }
        }

        /// <summary>
        /// Base Cob ID used to transmit process data for the next 32 signals (feedbacks stack 5-8).
        /// The Servers unique Node ID is added to this value to get the final value.
        /// </summary>
        public ushort TransmitProcessData2CobId
        {
            get { return ApplicationSettings.Get<CobIdConfiguration, ushort>(FieldBusInterface, x => x.TransmitProcessData2CobId, 640); }
            set { ApplicationSettings.Set<CobIdConfiguration, ushort>(FieldBusInterface, x => x.TransmitProcessData2CobId, value, null); }
        }

        /// <summary>
        /// Base Cob ID used to transmit process data for the next 32 signals (feedbacks stack 9-12).
        /// The Servers unique Node ID is added to this value to get the final value.
        /// </summary>
        public ushort TransmitProcessData3CobId
        {
            get { return ApplicationSettings.Get<CobIdConfiguration, ushort>(FieldBusInterface, x => x.TransmitProcessData3CobId, 896); }
            set { ApplicationSettings.Set<CobIdConfiguration, ushort>(FieldBusInterface, x => x.TransmitProcessData3CobId, value, null); }
        }

        /// <summary>
        /// Base Cob ID used to transmit process data for the highest 32 signals (feedbacks stack 13-16).
        /// The Servers unique Node ID is added to this value to get the final value.
        /// </summary>
        public ushort TransmitProcessData4CobId
        {
            get { return ApplicationSettings.Get<CobIdConfiguration, ushort>(FieldBusInterface, x => x.TransmitProcessData4CobId, 1152); }
            set { ApplicationSettings.Set<CobIdConfiguration, ushort>(FieldBusInterface, x => x.TransmitProcessData4CobId, value, null); }
        }

        /// <summary>
        /// Base Cob ID used to receive processdata for the lowest 32 signals (commands stack 1-4).
        /// The Servers unique Node ID is added to this value.
        /// </summary>
        public ushort ReceiveProcessData1CobId
        {
            get { return ApplicationSettings.Get<CobIdConfiguration, ushort>(FieldBusInterface, x => x.ReceiveProcessData1CobId, 512); }
            set { ApplicationSettings.Set<CobIdConfiguration, ushort>(FieldBusInterface, x => x.ReceiveProcessData1CobId, value, null); }
        }

        /// <summary>
        /// Base Cob ID used to receive processdata for the next 32 signals (commands stack 5-8).
        /// The Servers unique Node ID is added to this value.
        /// </summary>
        public ushort ReceiveProcessData2CobId
        {
            get { return ApplicationSettings.Get<CobIdConfiguration, ushort>(FieldBusInterface, x => x.ReceiveProcessData2CobId, 768); }
            set { ApplicationSettings.Set<CobIdConfiguration, ushort>(FieldBusInterface, x => x.ReceiveProcessData2CobId, value, null); }
        }

        /// <summary>
        /// Base Cob ID used to receive processdata for the next 32 signals (commands stack 9-12).
        /// The Servers unique Node ID is added to this value.
        /// </summary>
        public ushort ReceiveProcessData3CobId
        {
            get { return ApplicationSettings.Get<CobIdConfiguration, ushort>(FieldBusInterface, x => x.ReceiveProcessData3CobId, 1024); }
            set { ApplicationSettings.Set<CobIdConfiguration, ushort>(FieldBusInterface, x => x.ReceiveProcessData3CobId, value, null); }
        }

        /// <summary>
        /// Base Cob ID used to receive processdata for the highest 32 signals (commands stack 13-16).
        /// The Servers unique Node ID is added to this value.
        /// </summary>
        public ushort ReceiveProcessData4CobId
        {
            get { return ApplicationSettings.Get<CobIdConfiguration, ushort>(FieldBusInterface, x => x.ReceiveProcessData4CobId, 1280); }
            set { ApplicationSettings.Set<CobIdConfiguration, ushort>(FieldBusInterface, x => x.ReceiveProcessData4CobId, value, null); }
        }

        /// <summary>
        /// Broadcast Cob ID used to receive processdata for feedbacks and commands.
        /// </summary>
        public ushort MultiplexProcessDataCobId
        {
            // A default of 0 is the same value as the network management broadcast default, so
            // both messages share one identifier unless one is changed.
            get { return ApplicationSettings.Get<CobIdConfiguration, ushort>(FieldBusInterface, x => x.MultiplexProcessDataCobId, 0); }
            set { ApplicationSettings.Set<CobIdConfiguration, ushort>(FieldBusInterface, x => x.MultiplexProcessDataCobId, value, null); }
        }

        /// <summary>
        /// Base Cob ID used to transmit service data.
        /// The Servers unique Node ID is added to this value. See CobIdConfiguration.IsValidCanId to confirm ranges.
        /// </summary>
        public ushort TransmitServiceDataCobId
        {
            get { return ApplicationSettings.Get<CobIdConfiguration, ushort>(FieldBusInterface, x => x.TransmitServiceDataCobId, 1408); }
            set { ApplicationSettings.Set<CobIdConfiguration, ushort>(FieldBusInterface, x => x.TransmitServiceDataCobId, value, null); }
        }

        /// <summary>
        /// Base Cob ID used to receive service data.
        /// The Servers unique Node ID is added to this value. See CobIdConfiguration.IsValidCanId to confirm ranges.
        /// </summary>
        public ushort ReceiveServiceDataCobId
        {
            get { return ApplicationSettings.Get<CobIdConfiguration, ushort>(FieldBusInterface, x => x.ReceiveServiceDataCobId, 1536); }
            set { ApplicationSettings.Set<CobIdConfiguration, ushort>(FieldBusInterface, x => x.ReceiveServiceDataCobId, value, null); }
        }

        /// <summary>
        /// Base Cob ID used to receive and transmit nework management messages.
        /// The Servers unique Node ID is added to this value. See CobIdConfiguration.IsValidCanId to confirm ranges.
        /// </summary>
        public ushort NetworkManagementCobId
        {
            get { return ApplicationSettings.Get<CobIdConfiguration, ushort>(FieldBusInterface, x => x.NetworkManagementCobId, 1792); }
            set { ApplicationSettings.Set<CobIdConfiguration, ushort>(FieldBusInterface, x => x.NetworkManagementCobId, value, null); }
        }

        /// <summary>
        /// Cob ID used to transmit layer settings slave responses. See CobIdConfiguration.IsValidCanId to confirm ranges.
        /// </summary>
        public ushort LayerSettingSlaveCobId
        {
            // Slave and master default to the adjacent values 2020 and 2021; changing one does not
            // move the other.
            get { return ApplicationSettings.Get<CobIdConfiguration, ushort>(FieldBusInterface, x => x.LayerSettingSlaveCobId, 2020); }
            set { ApplicationSettings.Set<CobIdConfiguration, ushort>(FieldBusInterface, x => x.LayerSettingSlaveCobId, value, null); }
        }

        /// <summary>
        /// Cob ID used to receive layer settings master responses. See CobIdConfiguration.IsValidCanId to confirm ranges.
        /// </summary>
        public ushort LayerSettingMasterCobId
        {
            get { return ApplicationSettings.Get<CobIdConfiguration, ushort>(FieldBusInterface, x => x.LayerSettingMasterCobId, 2021); }
            set { ApplicationSettings.Set<CobIdConfiguration, ushort>(FieldBusInterface, x => x.LayerSettingMasterCobId, value, null); }
        }

        /// <summary>
        /// Accepts only identifiers this server answers on outside process data: the three 128-wide
        /// node ranges (management, receive service data, transmit service data) and the two single
        /// layer-setting identifiers. With the defaults, 1792 to 1919, 1536 to 1663 and 1408 to
        /// 1535 pass, as do 2020 and 2021; 384, the first transmit process data base, is rejected.
        /// </summary>
        internal bool IsValidCanId(int canId)
        {
            // The upper bound is base plus 127, so the range covers node offsets 0 to 127; with
            // the default 1792 that is 1792 to 1919. The sum is taken as int, so a base near the
            // ushort maximum does not wrap.
            if (canId >= NetworkManagementCobId && canId <= NetworkManagementCobId + 127) { return true; }
            // Uses the stored base each time it is read, so changing ReceiveServiceDataCobId moves
            // this range at once with no cache to reset. Default 1536 gives 1536 to 1663.
            if (canId >= ReceiveServiceDataCobId && canId <= ReceiveServiceDataCobId + 127) { return true; }
            // Default 1408 gives 1408 to 1535, which ends just before the receive service data
            // range at 1536. An identifier in more than one range still returns true once, from
            // the first match.
            if (canId >= TransmitServiceDataCobId && canId <= TransmitServiceDataCobId + 127) { return true; }
            // The layer-setting identifiers are single values, not base plus node ID, so only
            // exact equality counts.
            if (canId == LayerSettingMasterCobId) { return true; }
            if (canId == LayerSettingSlaveCobId) { return true; }
            // Anything else, including negative values and identifiers above the last range, is
            // rejected.
            return false;
        }   
    }
}
