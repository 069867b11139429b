/*
 * Bit rates whose values are in bits per second, so Rate125KBit is 125000, and Unknown is 0.
 */
namespace Valrolor.FieldBusCommunication.FieldBusInterfaces
{
    public enum BitRate
    {
        Unknown = 0,
        Rate10KBit = 10000,
        Rate20KBit = 20000,
        Rate50KBit = 50000,
        Rate125KBit = 125000,
        Rate250KBit = 250000, 
        Rate500KBit = 500000,
        Rate800KBit = 800000,
        Rate1000KBit = 1000000
    }
}
