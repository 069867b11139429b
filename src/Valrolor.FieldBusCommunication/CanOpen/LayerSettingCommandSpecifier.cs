/*
 * Byte values of the command specifier that identifies each layer setting service request or
 * response on the bus.
 */
namespace Valrolor.FieldBusCommunication.CanOpen
{
    public enum LayerSettingCommandSpecifier
    {
        SwitchStateGlobal = 0x04,
        ConfigureNodeId = 0x11,
        ConfigureBitTimingParameters = 0x13,
        ActivateBitTimingParameters = 0x15,
        StoreConfiguration = 0x17,
        /// <summary>
        /// Selective switching uses four consecutive requests, 0x40 to 0x43, one per identity
        /// field, and 0x44 is the slave's reply.
        /// </summary>
        SwitchStateSelectiveVendorId = 0x40,
        SwitchStateSelectiveProductCode = 0x41,
        SwitchStateSelectiveRevisionNumber = 0x42,
        SwitchStateSelectiveSerialNumber = 0x43,
        SwitchStateSelectiveSlaveResponse = 0x44,
        /// <summary>
        /// Remote identification narrows the revision and serial numbers by low and high bounds,
        /// and matching slaves answer with IdentifySlave.
        /// </summary>
        IdentifyRemoteSlaveVendorId = 0x46,
        IdentifyRemoteSlaveProductCode = 0x47,
        IdentifyRemoteSlaveRevisionNumberLow = 0x48,
        IdentifyRemoteSlaveRevisionNumberHigh = 0x49,
        IdentifyRemoteSlaveSerialNumberLow = 0x4a,
        IdentifyRemoteSlaveSerialNumberHigh = 0x4b,
        IdentifyNonConfiguredRemoteSlave = 0x4C,
        IdentifySlave = 0x4f,
        IdentifyNonConfiguredSlave = 0x50,
        Fastscan = 0x51,
        InquireIdentityVendorId = 0x5a,
        InquireIdentityProductCode = 0x5b,
        InquireIdentityRevisionNumber = 0x5c,
        InquireIdentitySerialNumber = 0x5d,
        InquireIdentityNodeId = 0x5e
    }
}
