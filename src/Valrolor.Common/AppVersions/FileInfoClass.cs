/*
 * Holds the header data of a versions XML file, and every property is written as an XML attribute.
 * InitExample fills it with sample development values.
 */
using System.Xml.Serialization;

namespace Valrolor.Common.AppVersions
{
    public class FileInfoClass
    {
        /// <summary>
        /// created By
        /// </summary>
        [XmlAttribute]
        public string CreatedBy { get; set; }
        /// <summary>
        /// Description
        /// </summary>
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

        public void InitExample(string fileName)
        {
            CreatedBy = "Valrolor";
            Description = "Manually created for development";
            DateTime now = DateTime.UtcNow;
            // CreationTime and CreationDate both come from one UtcNow reading, so they describe
            // the same instant. They are formatted as 24-hour time, such as "14:05:09", and as a
            // day-month-year date with dashes.
            CreationTime = string.Format("{0:HH:mm:ss}", now);
            CreationDate = string.Format("{0:dd-MM-yyyy}", now);
            FileName = fileName;
            FileVersion = "1";
            FileRevision = "1";
        }

    }
}
