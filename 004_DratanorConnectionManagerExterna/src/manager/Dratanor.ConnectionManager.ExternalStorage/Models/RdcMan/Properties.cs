/*
 * Maps the properties XML element of name, display name, comment and expanded flag; Expanded stays
 * a string, so its true or false text is never converted.
 */
using System.Xml.Serialization;

namespace Dratanor.ConnectionManager.ExternalStorage.Models.RdcMan
{
    [XmlRoot(ElementName = "properties")]
    public class Properties
    {
        [XmlElement(ElementName = "expanded")]
        public string? Expanded { get; set; }

        [XmlElement(ElementName = "name")]
        public string? Name { get; set; }

        [XmlElement(ElementName = "displayName")]
        public string? DisplayName { get; set; }

        [XmlElement(ElementName = "comment")]
        public string? Comment { get; set; }
    }
}
