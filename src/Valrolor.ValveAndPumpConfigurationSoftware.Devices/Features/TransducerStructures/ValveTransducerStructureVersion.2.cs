/*
 * Valve transducer structure versions numbered 1 to 4, with UnknownVersion fixed at zero as the
 * default.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerStructures
{
    public enum ValveTransducerStructureVersion
    {
        UnknownVersion = 0,
        Size96Bit8Version = 1,
        Size96Bit16Version = 2,
        Size100Bit8Version = 3,
        Size100Bit16Version = 4,
    }
}
