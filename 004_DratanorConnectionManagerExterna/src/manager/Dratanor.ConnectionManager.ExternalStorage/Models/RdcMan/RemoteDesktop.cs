/*
 * Maps the remoteDesktop XML element for display options. Size is kept as one string, and
 * fullScreen, sameSizeAsClientArea and colorDepth stay as text, so nothing here splits or parses
 * them.
 */
using System.Xml.Serialization;

namespace Dratanor.ConnectionManager.ExternalStorage.Models.RdcMan
{
    [XmlRoot(ElementName = "remoteDesktop")]
    public class RemoteDesktop
    {
        [XmlElement(ElementName = "size")]
        public string? Size { get; set; }

        [XmlElement(ElementName = "sameSizeAsClientArea")]
        public string? SameSizeAsClientArea { get; set; }

        [XmlElement(ElementName = "fullScreen")]
        public string? FullScreen { get; set; }

        [XmlElement(ElementName = "colorDepth")]
        public string? ColorDepth { get; set; }

        [XmlAttribute(AttributeName = "inherit")]
        public string? Inherit { get; set; }
    }
}
