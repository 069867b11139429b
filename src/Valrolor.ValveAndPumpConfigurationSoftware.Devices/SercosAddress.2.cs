/*
 * Holds an IDN string and exposes the Attr and Protocols text of an attached parser element,
 * returning empty strings while none is attached; ToString writes the IDN with a leading "@".
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    using Valrolor.FirmwareXmlParser;

    public class SercosAddress
    {
        public SercosAddress(string idn)
        {
            this.Idn = idn;
        }

        public string Idn { get; private set; }

        public string Attr { get { if (SercosElement == null) return ""; else return SercosElement.Attr; } }

        public string Protocols { get { if (SercosElement == null) return ""; else return SercosElement.Protocols; } }

        internal Valrolor.FirmwareXmlParser.SercosAddress SercosElement { get; set; }

        public override string ToString()
        {
            return string.Format("@{0}", this.Idn);
        }
    }
}
