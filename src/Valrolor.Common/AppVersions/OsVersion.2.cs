/*
 * One operating-system entry made of a name, a Regex flag and a Version string, all XML
 * attributes; InitExample sets a Windows entry with Regex true.
 */
using System;
using System.Xml.Serialization;

namespace Valrolor.Common.AppVersions
{
    public class OsVersion
    {
        [XmlAttribute]
        public string OS {get; set;}
        [XmlAttribute]
        public bool Regex { get; set; }
        [XmlAttribute]
        public string Version { get; set; }

        public void InitExample()
        {
            this.OS = "Windows";
            this.Regex = true;
            this.Version = @"10\.[.]*";
        }
    }
}
