/*
 * Bit timing table indices run from 0 for 1000 kbit/s to 8 for 10 kbit/s with no member for 5, and
 * negative values mark non-table modes.
 */
namespace Valrolor.FieldBusCommunication.FieldBusInterfaces
{
    public enum CanOpenBitRate
    {
        Unknown = -1,
        AutoPassive = -2,
        AutoActive = -3,
        BitRate10KBit = 8,
        BitRate20KBit = 7,
        BitRate50KBit = 6,
        BitRate125KBit = 4,
        BitRate250KBit = 3,
        BitRate500KBit = 2,
        BitRate800KBit = 1,
        BitRate1000KBit = 0
    }
}
