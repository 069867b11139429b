/*
 * Byte orders for multi-byte data, with Unknown for when neither order is known.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public enum ByteOrder
    {
        BigEndian,
        LittleEndian,
        Unknown
    }
}
