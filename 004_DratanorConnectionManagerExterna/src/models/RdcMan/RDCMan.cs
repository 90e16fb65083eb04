/*
 * Root type handed to XmlSerializer for a whole RDCMan document; it owns the file tree, the
 * favorites and the version attributes written on the root element.
 */
using System.Xml.Serialization;
namespace Dratanor.ConnectionManager.ExternalStorage.Models.RdcMan
{
    [XmlRoot(ElementName="RDCMan")]
    public class RDCMan {
        [XmlElement(ElementName="file")]
        public File File { get; set; }
        /// <summary>
        /// Connected and recentlyUsed are kept as raw element text.
        /// </summary>
        [XmlElement(ElementName="connected")]
        public string Connected { get; set; }
        [XmlElement(ElementName="favorites")]
        public Favorites Favorites { get; set; }
        [XmlElement(ElementName="recentlyUsed")]
        public string RecentlyUsed { get; set; }
        [XmlAttribute(AttributeName="programVersion")]
        public string ProgramVersion { get; set; }
        [XmlAttribute(AttributeName="schemaVersion")]
        public string SchemaVersion { get; set; }
    }

}
