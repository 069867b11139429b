// Stand-in for the object dictionary of a hydraulic device's firmware (simulated CANopen node): its entries are
// read from a device description in the firmware XML format with the 009 parser; it checks access levels, lengths
// and value ranges on SDO access the way the device answers with SDO abort codes.
using System.Globalization;
using Valrolor.FirmwareXmlParser;

namespace SimulatedHydraulicDevice
{
    internal sealed class SdoAbortException : Exception
    {
        internal SdoAbortException(uint code) : base($"SDO abort 0x{code:X8}") => Code = code;

        internal uint Code { get; }
    }

    internal sealed class ObjectEntry
    {
        internal string Type, Style;
        internal int Size;                  // bytes of a fixed-size value; 0 for strings and data blocks
        internal int ElementSize = 1, MaxLength;
        internal int ReadLevel = -1, WriteLevel = -1;   // -1: no access
        internal double? Min, Max;
        internal bool IsBlock;
        internal byte[] Value, Default;
    }

    internal sealed class ObjectDictionary
    {
        internal readonly Dictionary<int, ObjectEntry> Entries = new Dictionary<int, ObjectEntry>();

        /// <summary>Current access level (2, 4, 7, 0xA, 0xD); the gateway's master dictionary allows everything.</summary>
        internal Func<int> AccessLevel = () => 0xF;

        /// <summary>Runs before a checked value is stored: returns the value to keep, or null to keep none; may throw an abort.</summary>
        internal Func<ushort, byte, byte[], byte[]> BeforeWrite = (i, s, d) => d;

        internal static int Key(int index, int subIndex) => (index << 8) | subIndex;

        internal static ObjectDictionary FromDescription(string xml)
        {
            var dictionary = new ObjectDictionary();
            using (var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml)))
            {
                foreach (var element in Parser.Parse(stream))
                {
                    var singles = element is SingleElement single ? new[] { single }
                        : element is ArrayElement array ? array.Elements
                        : element is RecordElement record ? record.Elements
                        : element is DataBlockElement block ? block.Elements.Take(1) : Enumerable.Empty<SingleElement>();
                    foreach (var e in singles.Where(x => x.CanOpenAddress != null))
                    {
                        var num = e.BasicElement.Attribute("num")?.Value;
                        var entry = new ObjectEntry
                        {
                            Type = e.DataType, Style = e.Style, IsBlock = element is DataBlockElement,
                            ReadLevel = Level(e.ReadAccessLevel), WriteLevel = Level(e.WriteAccessLevel),
                            Min = Number(e.Minimum), Max = Number(e.Maximum),
                        };
                        entry.ElementSize = SizeOf(entry.Type);
                        entry.Size = entry.IsBlock || entry.Type == "chr" ? 0 : entry.ElementSize;
                        entry.MaxLength = entry.Size > 0 ? entry.Size
                            : num == "VARLEN" ? int.MaxValue : int.Parse(num ?? "1", CultureInfo.InvariantCulture) * entry.ElementSize;
                        entry.Default = entry.IsBlock
                            ? (e.DefaultValue ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).SelectMany(x => Encode(entry, x.Trim()).Reverse()).ToArray()
                            : Encode(entry, e.DefaultValue ?? "");
                        entry.Value = entry.Default;
                        dictionary.Entries[Key(e.CanOpenAddress.Index, e.CanOpenAddress.SubIndex)] = entry;
                    }
                }
            }
            return dictionary;
        }

        internal byte[] Read(ushort index, byte subIndex)
        {
            var entry = Find(index, subIndex);
            if (entry.ReadLevel < 0)
            {
                throw new SdoAbortException(0x06010001);    // attempt to read a write-only object
            }
            if (entry.ReadLevel > AccessLevel())
            {
                throw new SdoAbortException(0x06010000);    // unsupported access
            }
            return (byte[])entry.Value.Clone();
        }

        /// <param name="sizeIndicated">False for an expedited download without size: the value takes the bytes it needs.</param>
        internal void Write(ushort index, byte subIndex, byte[] data, bool sizeIndicated = true)
        {
            var entry = Find(index, subIndex);
            if (entry.WriteLevel < 0)
            {
                throw new SdoAbortException(0x06010002);    // attempt to write a read-only object
            }
            if (entry.WriteLevel > AccessLevel())
            {
                throw new SdoAbortException(0x06010000);
            }
            if (entry.Size > 0)
            {
                if (data.Length < entry.Size || (sizeIndicated && data.Length > entry.Size))
                {
                    throw new SdoAbortException(data.Length < entry.Size ? 0x06070013u : 0x06070012u);    // length too low / high
                }
                data = data.Take(entry.Size).ToArray();
                var value = Decode(entry, data) is IConvertible c ? c.ToDouble(CultureInfo.InvariantCulture) : 0;
                if (value > entry.Max)
                {
                    throw new SdoAbortException(0x06090031);    // value too high
                }
                if (value < entry.Min)
                {
                    throw new SdoAbortException(0x06090032);    // value too low
                }
            }
            else if (data.Length > entry.MaxLength || data.Length % entry.ElementSize != 0)
            {
                throw new SdoAbortException(data.Length > entry.MaxLength ? 0x06070012u : 0x06070010u);
            }
            entry.Value = BeforeWrite(index, subIndex, data) ?? entry.Value;
        }

        internal ObjectEntry Find(int index, int subIndex)
        {
            if (Entries.TryGetValue(Key(index, subIndex), out var entry))
            {
                return entry;
            }
            throw new SdoAbortException(Entries.Keys.Any(x => x >> 8 == index) ? 0x06090011u : 0x06020000u);  // no sub-index / no object
        }

        internal static object Decode(ObjectEntry entry, byte[] data)
        {
            if (entry.IsBlock)
            {
                return data.Clone();
            }
            if (entry.Type == "chr")
            {
                return System.Text.Encoding.ASCII.GetString(data);
            }
            if (entry.Type == "f32")
            {
                return BitConverter.ToSingle(data, 0);
            }
            var raw = BitConverter.ToUInt64(data.Concat(new byte[8]).Take(8).ToArray(), 0);
            var bits = 8 * entry.Size;
            return entry.Type.StartsWith("s") && bits < 64 && (raw >> (bits - 1)) != 0 ? (long)raw - (1L << bits) : (long)raw;
        }

        /// <summary>Encodes a value (number, string, byte block, or the text of a "def" attribute) as SDO data: numbers
        /// little-endian (data block elements are stored big-endian, as the firmware named in the description orders them).</summary>
        internal static byte[] Encode(ObjectEntry entry, object value)
        {
            if (value is byte[] bytes)
            {
                return (byte[])bytes.Clone();
            }
            if (entry.Type == "chr")
            {
                return System.Text.Encoding.ASCII.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            if (entry.Type == "f32")
            {
                return BitConverter.GetBytes(value is string s ? (float)(Number(s) ?? 0) : Convert.ToSingle(value, CultureInfo.InvariantCulture));
            }
            var raw = !(value is string text) ? unchecked((ulong)Convert.ToInt64(value, CultureInfo.InvariantCulture))
                : text.StartsWith("-") ? unchecked((ulong)long.Parse(text, CultureInfo.InvariantCulture)) : Unsigned(text);
            return BitConverter.GetBytes(raw).Take(entry.ElementSize).ToArray();
        }

        private static ulong Unsigned(string text) => text.Length == 0 ? 0
            : text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? ulong.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
            : ulong.Parse(text, CultureInfo.InvariantCulture);

        private static double? Number(string text) => string.IsNullOrWhiteSpace(text) ? (double?)null
            : text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? Unsigned(text)
            : double.Parse(text, CultureInfo.InvariantCulture);

        private static int Level(string text) => int.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var level) ? level : -1;

        private static int SizeOf(string type) => type == "u08" || type == "s08" || type == "chr" ? 1
            : type == "u16" || type == "s16" || type == "m16" ? 2 : type == "u64" ? 8 : 4;
    }
}
