/*
 * Checks the firmware XML parser and validator against small device descriptions built in memory.
 * Each test turns a description string into a fresh UTF-8 stream. Parser.Parse builds the object
 * tree from it, and GetAllSingleElements flattens that tree into single elements. The tests then
 * compare names, CANopen or SERCOS addresses, types, defaults and limits. The validator test runs
 * each of the three checks on its own stream and reads the offending objects or names from the
 * check's out parameter.
 */
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Valrolor.FirmwareXmlParser.Tests
{
    public class ParserTests
    {
        // A small device description in the firmware XML format: a number, a string and a 4-element array.
        private const string DeviceDescription =
            "<?xml version=\"1.0\"?><Div><Objects>" +
            "<Object><Basic val=\"devtyp\" typ=\"u32\" num=\"1\" sty=\"rom\" accrea=\"2\" dsc=\"DeviceType\" blk=\"DS301_Device\"/>" +
            "<CANopen ref=\"devtyp\" idx=\"0x1000\" fst=\"0\" lst=\"0\" pcl=\"SDO\"/></Object>" +
            "<Object><Basic val=\"mansfwver\" typ=\"chr\" num=\"64\" sty=\"rom\" accrea=\"2\" dsc=\"ManufacturerSoftwareVersion\" blk=\"DS301_Device\"/>" +
            "<CANopen ref=\"mansfwver\" idx=\"0x100A\" fst=\"0\" lst=\"0\" pcl=\"SDO\"/></Object>" +
            "<Object><Basic val=\"ideobj\" typ=\"u32\" num=\"4\" sty=\"fac\" accrea=\"2\" accwri=\"a\" dsc=\"IdentityObject VendorId ProductCode RevisionNumber SerialNumber\" blk=\"DS301_Device\"/>" +
            "<CANopen ref=\"ideobj\" idx=\"0x1018\" fst=\"1\" lst=\"4\" pcl=\"SDO\"/></Object>" +
            "</Objects></Div>";

        // Second Object: Basic not first; third: a second Basic named like the first; CANopen ref to a Basic that does not exist.
        private const string InvalidDescription =
            "<?xml version=\"1.0\"?><Div><Objects>" +
            "<Object><Basic val=\"devtyp\" typ=\"u32\" num=\"1\"/><CANopen ref=\"devtyp\" idx=\"0x1000\" fst=\"0\" lst=\"0\"/></Object>" +
            "<Object><CANopen ref=\"devcap\" idx=\"0x605F\" fst=\"0\" lst=\"0\"/><Basic val=\"devcap\" typ=\"u32\" num=\"1\"/></Object>" +
            "<Object><Basic val=\"devtyp\" typ=\"u32\" num=\"1\"/><CANopen ref=\"nosuch\" idx=\"0x2000\" fst=\"0\" lst=\"0\"/></Object>" +
            "</Objects></Div>";

        /// <summary>
        /// Each call makes a new stream at position zero. A stream that one parse or check has
        /// already read to its end cannot be handed to the next, so every call site builds its own.
        /// </summary>
        private static Stream ToStream(string xml) => new MemoryStream(Encoding.UTF8.GetBytes(xml));

        [Fact]
        public void Parse_ReturnsElementsWithCanOpenAddressesTypesAndFilledLimits()
        {
            // The parse result is flattened, so arrays show up as their separate elements rather
            // than as one object.
            var singles = Parser.GetAllSingleElements(Parser.Parse(ToStream(DeviceDescription)));

            // The 4-element array with fst 1 and lst 4 yields a count element named 0x1018#00 at
            // subindex 0, followed by ideobj[0] to ideobj[3] at subindices 1 to 4. Single objects
            // keep their own name at subindex 0, chr maps to String and u32 to Integer, and the
            // elements come out in description order.
            Assert.Equal(
                new[] { "devtyp 1000:0 Integer", "mansfwver 100A:0 String", "0x1018#00 1018:0 Integer", "ideobj[0] 1018:1 Integer",
                        "ideobj[1] 1018:2 Integer", "ideobj[2] 1018:3 Integer", "ideobj[3] 1018:4 Integer" },
                singles.Select(x => $"{x.Name} {x.CanOpenAddress.Index:X4}:{x.CanOpenAddress.SubIndex} {x.Type}"));
            var deviceType = singles.First(x => x.Name == "devtyp");
            // A u32 with no limits in the description gets default 0, minimum 0 and maximum
            // 4294967295, which is 2^32 - 1.
            Assert.Equal(new[] { "0", "0", "4294967295" }, new[] { deviceType.DefaultValue, deviceType.Minimum, deviceType.Maximum });
            // The count element's default is the array length, 4, written in hex.
            Assert.Equal("0x04", singles.First(x => x.Name == "0x1018#00").DefaultValue);
        }

        [Fact]
        public void Parse_MapsSercosEntriesWithAnExplicitRangeOntoArrayAndDataBlockElements()
        {
            const string description =
                "<?xml version=\"1.0\"?><Div><Objects>" +
                "<Object><Basic val=\"setpnt\" typ=\"u16\" num=\"2\" dsc=\"SetPoint\"/>" +
                "<CANopen ref=\"setpnt\" idx=\"0x2100\" fst=\"1\" lst=\"2\" pcl=\"SDO\"/>" +
                "<SERCOS ref=\"setpnt\" idn=\"P-0-0100\" fst=\"0\" lst=\"1\"/></Object>" +
                "<Object><Basic val=\"block\" typ=\"u16\" num=\"2\" dsc=\"Block\"/>" +
                "<CANopen ref=\"block\" idx=\"0x2200\" fst=\"0\" lst=\"0\" pcl=\"SDO\"/>" +
                "<SERCOS ref=\"block\" idn=\"P-0-0200\" elm=\"0\" fst=\"0\" lst=\"1\"/></Object>" +
                "</Objects></Div>";

            // setpnt pairs a CANopen range 1..2 with a SERCOS range 0..1. block has a single
            // CANopen subindex but a SERCOS entry with elm and a range.
            var singles = Parser.GetAllSingleElements(Parser.Parse(ToStream(description)));

            // The SERCOS range 0..1 covers both array elements, so setpnt[1], the second element,
            // carries the IDN.
            Assert.Equal("P-0-0100", singles.First(x => x.Name == "setpnt[1]").SercosAddress.Idn);
            // Although block has only one CANopen subindex, its SERCOS range still reaches
            // block[1], the second element of the data block.
            Assert.Equal("P-0-0200", singles.First(x => x.Name == "block[1]").SercosAddress.Idn);
        }

        [Fact]
        public void Parse_KeepsASingleElementOfUnknownCount()
        {
            const string description =
                "<?xml version=\"1.0\"?><Div><Objects>" +
                "<Object><Basic val=\"nodid\" typ=\"u08\" num=\"0\" dsc=\"NodeId\"/>" +
                "<CANopen ref=\"nodid\" idx=\"0x2300\" fst=\"0\" lst=\"0\" pcl=\"SDO\"/></Object>" +
                "</Objects></Div>";

            // num 0 produces exactly one element kept under its own name, not an array and not a
            // count element.
            var single = Assert.Single(Parser.GetAllSingleElements(Parser.Parse(ToStream(description))));

            Assert.Equal("nodid 2300:0", $"{single.Name} {single.CanOpenAddress.Index:X4}:{single.CanOpenAddress.SubIndex}");
        }

        [Fact]
        public void Validator_FindsInvalidObjectsDuplicatesAndUndefinedReferences()
        {
            // The valid description must pass all three checks, each reading its own fresh stream.
            Assert.False(Validator.ContainsInvalidObjectElements(ToStream(DeviceDescription), out _));
            Assert.False(Validator.ContainsDuplicateBasicElements(ToStream(DeviceDescription), out _));
            Assert.False(Validator.ContainsUndefinedFieldBusElements(ToStream(DeviceDescription), out _));

            // Only the second Object, whose CANopen entry precedes its Basic, is reported; the
            // test identifies it by its Basic val.
            Assert.True(Validator.ContainsInvalidObjectElements(ToStream(InvalidDescription), out var invalidObjects));
            Assert.Equal("devcap", Assert.Single(invalidObjects).Element("Basic").Attribute("val").Value);
            Assert.True(Validator.ContainsDuplicateBasicElements(ToStream(InvalidDescription), out var duplicates));
            // The third Object reuses the name devtyp, so that name is the single duplicate.
            Assert.Equal("devtyp", Assert.Single(duplicates));
            Assert.True(Validator.ContainsUndefinedFieldBusElements(ToStream(InvalidDescription), out var undefineds));
            // The third Object's CANopen ref names a Basic that no Object defines, so that ref is
            // the single undefined one.
            Assert.Equal("nosuch", Assert.Single(undefineds));
        }
    }
}
