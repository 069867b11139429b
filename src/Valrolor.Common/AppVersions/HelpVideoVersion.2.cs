/*
 * Describes a help video release. Version and Status serialize as XML attributes, while Link and
 * DownloadLink become child elements; InitExample fills fixed sample values.
 */
using System.Xml.Serialization;

namespace Valrolor.Common.AppVersions
{
    public class HelpVideoVersion
    {
        [XmlAttribute]
        public string Version { get; set; }
        [XmlAttribute]
        public string Status { get; set; }
        public string Link {get; set;}
        public string DownloadLink { get; set; }

        /// <summary>
        /// Init an example (for debugging)
        /// </summary>
        public void InitExample()
        {
            this.Version = "4.0.1.0";
            this.Status = "active";
            this.Link = "valves-pumps.html";
            this.DownloadLink = @"files/files/MoVaPuCo_Videos.zip";
        }

    }
}
