/*
 * Maps a localResources element whose options are kept as raw strings, leaving any conversion to
 * boolean or numeric values to the caller; only the drive list is a nested object.
 */
using System.Xml.Serialization;
namespace Dratanor.ConnectionManager.ExternalStorage.Models.RdcMan
{
    /// <summary>
    /// XmlRoot applies only when this type is serialized on its own; when nested, the element name
    /// comes from the XmlElement attribute on the owning property.
    /// </summary>
    [XmlRoot(ElementName="localResources")]
    public class LocalResources {
        [XmlElement(ElementName="audioRedirection")]
        public string AudioRedirection { get; set; }
        [XmlElement(ElementName="audioRedirectionQuality")]
        public string AudioRedirectionQuality { get; set; }
        [XmlElement(ElementName="audioCaptureRedirection")]
        public string AudioCaptureRedirection { get; set; }
        [XmlElement(ElementName="keyboardHook")]
        public string KeyboardHook { get; set; }
        [XmlElement(ElementName="redirectClipboard")]
        public string RedirectClipboard { get; set; }
        [XmlElement(ElementName="redirectDrives")]
        public string RedirectDrives { get; set; }
        [XmlElement(ElementName="redirectDrivesList")]
        public RedirectDrivesList RedirectDrivesList { get; set; }
        [XmlElement(ElementName="redirectPrinters")]
        public string RedirectPrinters { get; set; }
        [XmlElement(ElementName="redirectPorts")]
        public string RedirectPorts { get; set; }
        [XmlElement(ElementName="redirectSmartCards")]
        public string RedirectSmartCards { get; set; }
        [XmlElement(ElementName="redirectPnpDevices")]
        public string RedirectPnpDevices { get; set; }
        /// <summary>
        /// Comes from an attribute on localResources itself rather than from a child element.
        /// </summary>
        [XmlAttribute(AttributeName="inherit")]
        public string Inherit { get; set; }
    }

}
