/*
 * Versions of the drive transducer structure, with UnknownVersion fixed at zero as the default.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerStructures
{
    public enum DriveTransducerStructureVersion
    {
        UnknownVersion = 0,
        Size256Version = 1,
        Size260Version = 2,
        Size324Version = 3
    }
}
