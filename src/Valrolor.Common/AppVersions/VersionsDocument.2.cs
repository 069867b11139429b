/*
 * Root of a versions XML file: one FileInfoClass header plus a list of Version entries, written
 * and read with an XmlSerializer built for the whole VersionsDocument type. SaveXmlFile writes
 * this instance to a path. LoadXmlFile rebuilds an instance from a path or from an open
 * StreamReader. InitExample fills a sample holding one Version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Valrolor.Common.AppVersions
{
    public class VersionsDocument
    {
        public VersionsDocument()
        {
            this.FileInfo = new FileInfoClass();
            this.Versions = new List<Version>();
        }
        public FileInfoClass FileInfo {get; set;}
        public List<Version> Versions {get; set;}

        public bool SaveXmlFile(string filePath) 
        {
            bool retVal = true;
            
            // This FileInfo is System.IO.FileInfo, not the FileInfo property; it only resolves the
            // path to its full name.
            FileInfo fileInfo = new FileInfo(filePath);
            // FileMode.Create replaces any existing file. IO and serialization failures propagate
            // as exceptions, so the method returns true whenever it returns at all.
            using (FileStream writer = new FileStream(fileInfo.FullName, FileMode.Create))
            {
                // save data file
                XmlSerializer dataSerializer = new XmlSerializer(typeof(VersionsDocument));
                dataSerializer.Serialize(writer, this);
            }
            return retVal;
        }

        public static VersionsDocument LoadXmlFile(string filePath)
        {
            using (FileStream reader = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                XmlSerializer dataSerializer = new XmlSerializer(typeof(VersionsDocument));
                return (VersionsDocument)dataSerializer.Deserialize(reader);
            }
        }
        /// <summary>
        /// The caller keeps ownership of the stream; it is read here but not disposed.
        /// </summary>
        public static VersionsDocument LoadXmlFile(StreamReader stream)
        {
            XmlSerializer dataSerializer = new XmlSerializer(typeof(VersionsDocument));
            return (VersionsDocument)dataSerializer.Deserialize(stream);
        }


        /// <summary>
        /// Init an example (for debugging)
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="assemblyVersion"></param>
        /// <param name="assemblyInformationalVersion"></param>
        /// <param name="downloadLink"></param>
        public void InitExample(string fileName, string assemblyVersion, string assemblyInformationalVersion, string downloadLink)
        {
            // Calling this twice overwrites the header and appends a second Version to the list.
            this.FileInfo.InitExample(fileName);
            Version version1 = new Version();
            version1.InitExample(assemblyVersion, assemblyInformationalVersion, downloadLink);
            this.Versions.Add(version1);
        }

    }
}
