/*
 * Maps a profileName element whose text content becomes Text and whose scope attribute becomes
 * Scope.
 */
using System.Xml.Serialization;

namespace Dratanor.ConnectionManager.ExternalStorage.Models.RdcMan
{
    [XmlRoot(ElementName = "profileName")]
    public class ProfileName
    {
        [XmlAttribute(AttributeName = "scope")]
        public string? Scope { get; set; }

        [XmlText]
        public string? Text { get; set; }
    }
}
