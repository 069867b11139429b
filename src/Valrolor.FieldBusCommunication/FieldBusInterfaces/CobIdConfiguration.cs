/*
 * Exposes 16-bit CAN identifiers tied to one FieldBusInterface, each read and written through
 * ApplicationSettings rather than held in fields, and uses some of them to decide whether a CAN id
 * is accepted. Every getter calls ApplicationSettings.Get with the stored interface, a fixed
 * per-property constant and the property's name. Every setter calls ApplicationSettings.Set with
 * the interface and the new value. Nothing is cached, so the next read, including those inside
 * IsValidCanId, goes back to ApplicationSettings.
 */
using Valrolor.Common;
using System;

namespace Valrolor.FieldBusCommunication.FieldBusInterfaces
{
    public class CobIdConfiguration
    {
        /// <summary>
        /// The interface is stored as given, with no null check. It is the only state the class
        /// holds, and every settings call uses it.
        /// </summary>
        public CobIdConfiguration(FieldBusInterface fieldBusInterface)
        {
            FieldBusInterface = fieldBusInterface;
        }
        #region Properties
        /// <summary>
        /// Private, so callers reach the settings only through the typed properties below. Only the
        /// constructor assigns it.
        /// </summary>
        FieldBusInterface FieldBusInterface { get; set; }

        public UInt16 NetworkManagementBroadcastCobId
        {
            // The hex literal is the constant passed to Get alongside the name string. The getters
            // below follow the same pattern and differ only in that constant and name.
            get { return ApplicationSettings.Get<CobIdConfiguration, UInt16>(FieldBusInterface, 0x00, "NetworkManagementBroadcastCobId"); }
            // Set receives only the interface and the value, with no name string. Every setter
            // below has this same shape.
            set { ApplicationSettings.Set<CobIdConfiguration, UInt16>(FieldBusInterface, value); }
        }

        public UInt16 SynchronizationBroadcastCobId
        {
            get { return ApplicationSettings.Get<CobIdConfiguration, UInt16>(FieldBusInterface, 0x80, "SynchronizationBroadcastCobId"); }
            set { ApplicationSettings.Set<CobIdConfiguration, UInt16>(FieldBusInterface, value); }
        }

        public UInt16 TimeStampBroadcastCobId
        {
            get { return ApplicationSettings.Get<CobIdConfiguration, UInt16>(FieldBusInterface, 0x100, "TimeStampBroadcastCobId"); }
            set { ApplicationSettings.Set<CobIdConfiguration, UInt16>(FieldBusInterface, value); }
        }

        public UInt16 EmergencyCobId
        {
            get { return ApplicationSettings.Get<CobIdConfiguration, UInt16>(FieldBusInterface, 0x80, "EmergencyCobId"); }
            set { ApplicationSettings.Set<CobIdConfiguration, UInt16>(FieldBusInterface, value); }
        }

        public UInt16 TransmitProcessData1CobId
        {
            get { return ApplicationSettings.Get<CobIdConfiguration, UInt16>(FieldBusInterface, 0x180, "TransmitProcessData1CobId"); }
            set { ApplicationSettings.Set<CobIdConfiguration, UInt16>(FieldBusInterface, value); }
        }

        public UInt16 TransmitProcessData2CobId
        {
            get { return ApplicationSettings.Get<CobIdConfiguration, UInt16>(FieldBusInterface, 0x280, "TransmitProcessData2CobId"); }
            set { ApplicationSettings.Set<CobIdConfiguration, UInt16>(FieldBusInterface, value); }
        }

        public UInt16 TransmitProcessData3CobId
        {
            get { return ApplicationSettings.Get<CobIdConfiguration, UInt16>(FieldBusInterface, 0x380, "TransmitProcessData3CobId"); }
            set { ApplicationSettings.Set<CobIdConfiguration, UInt16>(FieldBusInterface, value); }
        }

        public UInt16 TransmitProcessData4CobId
        {
            get { return ApplicationSettings.Get<CobIdConfiguration, UInt16>(FieldBusInterface, 0x480, "TransmitProcessData4CobId"); }
            set { ApplicationSettings.Set<CobIdConfiguration, UInt16>(FieldBusInterface, value); }
        }

        public UInt16 ReceiveProcessData1CobId
        {
            get { return ApplicationSettings.Get<CobIdConfiguration, UInt16>(FieldBusInterface, 0x200, "ReceiveProcessData1CobId"); }
            set { ApplicationSettings.Set<CobIdConfiguration, UInt16>(FieldBusInterface, value); }
        }

        public UInt16 ReceiveProcessData2CobId
        {
            get { return ApplicationSettings.Get<CobIdConfiguration, UInt16>(FieldBusInterface, 0x300, "ReceiveProcessData2CobId"); }
            set { ApplicationSettings.Set<CobIdConfiguration, UInt16>(FieldBusInterface, value); }
        }

        public UInt16 ReceiveProcessData3CobId
        {
            get { return ApplicationSettings.Get<CobIdConfiguration, UInt16>(FieldBusInterface, 0x400, "ReceiveProcessData3CobId"); }
            set { ApplicationSettings.Set<CobIdConfiguration, UInt16>(FieldBusInterface, value); }
        }

        public UInt16 ReceiveProcessData4CobId
        {
            get { return ApplicationSettings.Get<CobIdConfiguration, UInt16>(FieldBusInterface, 0x500, "ReceiveProcessData4CobId"); }
            set { ApplicationSettings.Set<CobIdConfiguration, UInt16>(FieldBusInterface, value); }
        }

        public UInt16 MultiplexProcessDataCobId
        {
            get { return ApplicationSettings.Get<CobIdConfiguration, UInt16>(FieldBusInterface, 0x0, "MultiplexProcessDataCobId"); }
            set { ApplicationSettings.Set<CobIdConfiguration, UInt16>(FieldBusInterface, value); }
        }

        public UInt16 TransmitServiceDataCobId
        {
            get { return ApplicationSettings.Get<CobIdConfiguration, UInt16>(FieldBusInterface, 0x580, "TransmitServiceDataCobId"); }
            set { ApplicationSettings.Set<CobIdConfiguration, UInt16>(FieldBusInterface, value); }
        }

        public UInt16 ReceiveServiceDataCobId
        {
            get { return ApplicationSettings.Get<CobIdConfiguration, UInt16>(FieldBusInterface, 0x600, "ReceiveServiceDataCobId"); }
            set { ApplicationSettings.Set<CobIdConfiguration, UInt16>(FieldBusInterface, value); }
        }

        public UInt16 NetworkManagementCobId
        {
            get { return ApplicationSettings.Get<CobIdConfiguration, UInt16>(FieldBusInterface, 0x700, "NetworkManagementCobId"); }
            set { ApplicationSettings.Set<CobIdConfiguration, UInt16>(FieldBusInterface, value); }
        }

        public UInt16 LayerSettingSlaveCobId
        {
            get { return ApplicationSettings.Get<CobIdConfiguration, UInt16>(FieldBusInterface, 0x7E4, "LayerSettingSlaveCobId"); }
            set { ApplicationSettings.Set<CobIdConfiguration, UInt16>(FieldBusInterface, value); }
        }

        public UInt16 LayerSettingMasterCobId
        {
            get { return ApplicationSettings.Get<CobIdConfiguration, UInt16>(FieldBusInterface, 0x7E5, "LayerSettingMasterCobId"); }
            set { ApplicationSettings.Set<CobIdConfiguration, UInt16>(FieldBusInterface, value); }
        }
        #endregion

        #region internal methods

        /// <summary>
        /// Returns true when canId lies in one of three 128-wide windows starting at
        /// NetworkManagementCobId, ReceiveServiceDataCobId or TransmitServiceDataCobId, or equals
        /// either layer-setting id. Ids from the process data, emergency, synchronization and time
        /// stamp properties are not tested, so they return false unless they fall inside one of
        /// those windows.
        /// </summary>
        internal bool IsValidCanId(int canId)
        {
            // Each comparison reads the property afresh from ApplicationSettings. The UInt16 plus
            // 0x7F is computed as int, so it cannot wrap at 16 bits. For example, if
            // NetworkManagementCobId reads 0x700, ids 0x700 through 0x77F pass here and 0x780
            // moves on to the next check.
            if(canId >= NetworkManagementCobId && canId <= NetworkManagementCobId + 0x7F)
            {
                return true;
            }
            if (canId >= ReceiveServiceDataCobId && canId <= ReceiveServiceDataCobId + 0x7F)
            {
                return true;
            }
            if (canId >= TransmitServiceDataCobId && canId <= TransmitServiceDataCobId + 0x7F)
            {
                return true;
            }
            // This check accepts exact matches only. If the layer-setting ids read 0x7E4 and
            // 0x7E5, then 0x7E4 returns true here, while 0x7E3 falls through to false because it
            // lies outside all three windows.
            if (canId ==LayerSettingMasterCobId || canId == LayerSettingSlaveCobId)
            {
                return true;
            }
            // Reached for any id outside the windows that is not an exact layer-setting match,
            // including negative ids.
            return false;
        }
        #endregion
    }
}
