/*
 * Describes the file a versions document was written to: creator, description, creation time and
 * date, file name, version and revision. All of these are strings serialized as XML attributes.
 * InitExample fills every field with fixed development values plus the current UTC time.
 */
using System;
using System.Xml.Serialization;

namespace Valrolor.Common.AppVersions
{
    public class FileInfoClass
    {
        [XmlAttribute]
        public string CreatedBy { get; set; }
        [XmlAttribute]
        public string Description { get; set; }
        [XmlAttribute]
        public string CreationTime { get; set; }
        [XmlAttribute]
        public string CreationDate { get; set; }
        [XmlAttribute]
        public string FileName { get; set; }
        [XmlAttribute]
        public string FileVersion { get; set; }
        [XmlAttribute]
        public string FileRevision { get; set; }

        /// <summary>
        /// Init an example (for debugging)
        /// </summary>
        /// <param name="fileName"></param>
        public void InitExample(string fileName)
        {
            this.CreatedBy = "Valrolor";
            this.Description = "Manually created for development";
            // A single UTC reading feeds both strings, so the time and the date always come from
            // the same instant.
            DateTime now = DateTime.UtcNow;
            this.CreationTime = String.Format("{0:HH:mm:ss}", now);
            this.CreationDate = String.Format("{0:dd-MM-yyyy}", now);
            this.FileName = fileName;
            this.FileVersion = "1";
            this.FileRevision = "1";
        }

    }
}
