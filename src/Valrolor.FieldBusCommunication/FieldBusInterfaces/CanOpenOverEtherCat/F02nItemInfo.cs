/*
 * Record naming one object dictionary entry of one device; ToString prints Index as four and
 * SubIndex as two hex digits.
 */
namespace Valrolor.FieldBusCommunication.FieldBusInterfaces.CanOpenOverEtherCat
{
    /// <summary>
    /// Generic F020 object dictionary messages.
    /// </summary>
    public record F02nItemInfo
    {
        internal int DeviceNumber { get; set; }

        internal ushort Index { get; set; }

        internal byte SubIndex { get; set; }

        public override string ToString() => $"DeviceNumber: {DeviceNumber} - Index: {Index:X4} - SubIndex: {SubIndex:X2}";
    }
}
