/*
 * Field bus families, with Unknown last; CanOpen, at zero, is the default.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public enum FieldBusType
    {
        CanOpen,
        EtherCat,
        Profibus,
        Varan,
        Sercos,
        Powerlink,
        Profinet,

        Unknown
    }
}
