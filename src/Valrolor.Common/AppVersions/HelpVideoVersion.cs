/*
 * Describes a help-video package in the versions file. Version and Status carry XmlAttribute, so
 * they become attributes. Link and DownloadLink have no marker, so they are serialized as child
 * elements.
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

        public string Link { get; set; }
        public string DownloadLink { get; set; }

        public void InitExample()
        {
            Version = "4.0.1.0";
            Status = "active";
            Link = "valves-pumps.html";
            DownloadLink = "files/files/MoVaPuCo_Videos.zip";
        }
    }
}
