/*
 * Kinds of communication: reads, writes, network management messages and layer setting services.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public enum CommunicationType
    {
        Read,
        Write,

        NetworkManagementBootupMessage,
        NetworkManagementCommand,
        LayerSettingServices
    }
}
