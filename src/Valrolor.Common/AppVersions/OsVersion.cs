/*
 * Names an operating system and a version as XML attributes. The sample data pairs Regex true with
 * pattern text and Regex false with a literal build number.
 */
using System.Xml.Serialization;

namespace Valrolor.Common.AppVersions
{
    public class OsVersion
    {
        [XmlAttribute]
        public string OS { get; set; }

        [XmlAttribute]
        public bool Regex { get; set; }

        [XmlAttribute]
        public string Version { get; set; }

        public void InitExample()
        {
            OS = "Windows";
            Regex = true;
            Version = "10\\.[.]*";
        }
    }
}
