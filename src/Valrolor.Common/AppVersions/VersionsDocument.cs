/*
 * The root object of the versions XML file: a FileInfo header plus a list of Version entries. The
 * constructor creates both so that deserialization and InitExample have objects to fill, and
 * InitExample adds a single sample entry. SaveXmlFile writes the whole document with
 * XmlSerializer. LoadXmlFile reads it back either from a path or from an open reader.
 */
using System.IO;
using System.Xml.Serialization;

namespace Valrolor.Common.AppVersions
{
    public class VersionsDocument
    {
        public FileInfoClass FileInfo { get; set; }
        
        public List<Version> Versions { get; set; }

        public VersionsDocument()
        {
            // default values
            FileInfo = new FileInfoClass();
            Versions = new List<Version>();
        }

        public void InitExample(string fileName, string assemblyVersion, string productName, string downloadLink)
        {
            FileInfo.InitExample(fileName);
            Version version = new Version();
            version.InitExample(assemblyVersion, productName, downloadLink);
            Versions.Add(version);
        }

        public bool SaveXmlFile(string filePath)
        {
            // Stream and serializer errors propagate as exceptions, so whenever the method does
            // return, the value is true.
            bool ret = true; // assume OK

            // FileMode.Create replaces an existing file or creates a new one.
            using (FileStream writer = new FileStream(new FileInfo(filePath).FullName, FileMode.Create))
            {
                XmlSerializer ser = new XmlSerializer(typeof(VersionsDocument));
                ser.Serialize(writer, this);
            }

            return ret;
        }

        public static VersionsDocument LoadXmlFile(string filePath)
        {
            using (FileStream reader = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                XmlSerializer ser = new XmlSerializer(typeof(VersionsDocument));
                return (VersionsDocument)ser.Deserialize(reader);
            }
        }

        /// <summary>
        /// The caller owns the reader, and it is not disposed here.
        /// </summary>
        public static VersionsDocument LoadXmlFile(StreamReader stream)
        {
            XmlSerializer ser = new XmlSerializer(typeof(VersionsDocument));
            return (VersionsDocument)ser.Deserialize(stream);
        }
    }
}
