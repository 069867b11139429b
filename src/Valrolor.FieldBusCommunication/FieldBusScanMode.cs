/*
 * Protocol used to scan for devices: layer setting, network management, service data, or a
 * combination.
 */
namespace Valrolor.FieldBusCommunication
{
    public enum FieldBusScanMode
    {
        None,
        LssScanMode,
        NmtScanMode,
        SdoScanMode,
        CombinedNmtSdoScanMode
    }
}
