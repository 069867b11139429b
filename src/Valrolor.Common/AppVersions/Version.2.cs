/*
 * Describes one application release inside a versions document. Title, assembly versions and
 * status are XML attributes, and the links become child elements. It also carries lists of
 * supported and unsupported OS entries and a help video entry. The constructor creates both lists
 * and HelpVideo, so InitExample can add to them without null checks. IsAssemblyVersionNewer parses
 * AssemblyVersion and compares it with a given version string or with the running program's
 * version.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Valrolor.Common.AppVersions
{
    public class Version 
    {
        public Version()
        {
            this.SupportedOS = new List<OsVersion>();
            this.NotSupportedOS = new List<OsVersion>();
            this.HelpVideo = new HelpVideoVersion();
        }

        [XmlAttribute]
        public string Title {get; set;}
        [XmlAttribute]
        public string AssemblyVersion { get; set; }
        [XmlAttribute]
        public string AssemblyInformationalVersion { get; set; }
        [XmlAttribute]
        public string Status { get; set; }

        public string Link {get; set;}
        public string DownloadLink {get; set;}

        public List<OsVersion> SupportedOS {get; set;}
        public List<OsVersion> NotSupportedOS { get; set; }

        public HelpVideoVersion HelpVideo { get; set; }

        /// <summary>
        /// Init an example (for debugging)
        /// </summary>
        /// <param name="assemblyVersion"></param>
        /// <param name="assemblyInformationalVersion"></param>
        /// <param name="downloadLink"></param>
        public void InitExample(string assemblyVersion, string assemblyInformationalVersion, string downloadLink)
        {
            this.Title = "MoVaPuCo";
            this.AssemblyVersion = assemblyVersion;
            this.AssemblyInformationalVersion = assemblyInformationalVersion;
            this.Status = "active";
            this.Link = "valves-pumps.html";
            this.DownloadLink = downloadLink;

            OsVersion supportedOs1 = new OsVersion();
            supportedOs1.InitExample();
            this.SupportedOS.Add(supportedOs1);

            OsVersion supportedOs2 = new OsVersion();
            supportedOs2.InitExample();
            // The second supported entry keeps the first entry's defaults and only swaps in a
            // different Version pattern.
            supportedOs2.Version = @"11\.[.]*";
            this.SupportedOS.Add(supportedOs2);

            this.NotSupportedOS.Add(new OsVersion() { OS = "Windows", Regex = true, Version = @"5\.[.]*" });
            this.NotSupportedOS.Add(new OsVersion() { OS = "Windows", Regex = true, Version = @"6\.[.]*" });
            // Unlike the two entries above, this one sets Regex to false and gives an exact build
            // string.
            this.NotSupportedOS.Add(new OsVersion() { OS = "Windows", Regex = false, Version = @"10.0.19042.1705" });

            this.HelpVideo.InitExample();
        }

        /// <summary>
        /// Compare versions 
        /// </summary>
        /// <param name="currentAssemblyVersion"></param>
        /// <returns></returns>
        public bool IsAssemblyVersionNewer(string currentAssemblyVersion = null)
        {
            // no current version given? use current executing version
            System.Version current;
            // A null or empty argument means the entry assembly's version is used. new
            // System.Version throws on a malformed string, and the same holds for a null or
            // malformed AssemblyVersion below.
            if (string.IsNullOrEmpty(currentAssemblyVersion)) current = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
            else current = new System.Version(currentAssemblyVersion); 

            // current (next) version
            System.Version next = new System.Version(this.AssemblyVersion);

            // compare versions
            return (next.CompareTo(current) > 0);

        }
    }
}
