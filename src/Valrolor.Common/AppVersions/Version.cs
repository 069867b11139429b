/*
 * Describes one released application version: its title, assembly version, product, status and
 * links, plus lists of supported and unsupported operating systems and a help-video entry. The
 * constructor creates the lists and the help-video object so that InitExample and the XML
 * serializer can fill them without null checks. IsAssemblyVersionNewer parses AssemblyVersion and
 * compares it with either the running program's version or a supplied one.
 */
using System.Reflection;
using System.Xml.Serialization;

namespace Valrolor.Common.AppVersions
{
    public class Version
    {
        public Version()
        {
            // default values
            SupportedOS = new List<OsVersion>();
            NotSupportedOS = new List<OsVersion>();
            HelpVideo = new HelpVideoVersion();
        }

        [XmlAttribute]
        public string Title {  get; set; }

        [XmlAttribute]
        public string AssemblyVersion {  get; set; }

        [XmlAttribute]
        public string ProductName { get; set; }
        
        [XmlAttribute]
        public string Status { get; set; }

        public string Link { get; set; }
        
        public string DownloadLink { get; set; }

        public List<OsVersion> SupportedOS {  get; set; }
        
        public List<OsVersion> NotSupportedOS { get; set; }
        
        public HelpVideoVersion HelpVideo { get; set; }

        /// <summary>
        /// This method appends to the existing lists instead of replacing them. A second call
        /// therefore leaves four supported and six unsupported entries.
        /// </summary>
        public void InitExample(string assemblyVersion, string productName, string downloadLink)
        {
            Title = "MoVaPuCo";
            AssemblyVersion = assemblyVersion;
            ProductName = productName;
            Status = "active";
            Link = "valves-pumps.html";
            DownloadLink = downloadLink;

            OsVersion os = new OsVersion();
            os.InitExample();
            SupportedOS.Add(os);

            // os2 starts from the same Windows sample as os and overrides only Version, so it
            // keeps OS "Windows" and Regex true.
            OsVersion os2 = new OsVersion();
            os2.InitExample();
            os2.Version = "11\\.[.]*";
            SupportedOS.Add(os2);

            NotSupportedOS.Add(new OsVersion() { OS = "Windows", Regex = true, Version = "5\\.[.]*" });
            NotSupportedOS.Add(new OsVersion() { OS = "Windows", Regex = true, Version = "6\\.[.]*" });
            NotSupportedOS.Add(new OsVersion() { OS = "Windows", Regex = false, Version = "10.0.19042.1705" });

            HelpVideo.InitExample();
        }

        public bool IsAssemblyVersionNewer(string currentAssemblyVersion = null)
        {
            System.Version currentVersion;
            // A null or empty argument falls back to the entry assembly's version. If there is no
            // entry assembly, currentVersion stays null, and System.Version ranks any version
            // above null, so the method returns true.
            if (string.IsNullOrEmpty(currentAssemblyVersion))
            {
                currentVersion = Assembly.GetEntryAssembly()?.GetName().Version;
            }
            else
            {
                currentVersion = new System.Version(currentAssemblyVersion);
            }
            System.Version applicationVersion = new System.Version(AssemblyVersion);
            return applicationVersion.CompareTo(currentVersion) > 0;
        }
    }
}
