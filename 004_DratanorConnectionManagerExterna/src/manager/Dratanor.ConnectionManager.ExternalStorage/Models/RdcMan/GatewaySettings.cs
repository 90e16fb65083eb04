/*
 * Maps the gatewaySettings XML element for XmlSerializer. Flags such as enabled and localBypass
 * stay as text rather than booleans, so callers must parse them themselves. The credential fields
 * repeat the shape of LogonCredentials, with profileName carried by ProfileName.
 */
using System.Xml.Serialization;

namespace Dratanor.ConnectionManager.ExternalStorage.Models.RdcMan
{
    [XmlRoot(ElementName = "gatewaySettings")]
    public class GatewaySettings
    {
        [XmlElement(ElementName = "enabled")]
        public string? Enabled { get; set; }

        [XmlElement(ElementName = "hostName")]
        public string? HostName { get; set; }

        [XmlElement(ElementName = "logonMethod")]
        public string? LogonMethod { get; set; }

        [XmlElement(ElementName = "localBypass")]
        public string? LocalBypass { get; set; }

        [XmlElement(ElementName = "credSharing")]
        public string? CredSharing { get; set; }

        [XmlElement(ElementName = "profileName")]
        public ProfileName? ProfileName { get; set; }

        [XmlElement(ElementName = "userName")]
        public string? UserName { get; set; }

        [XmlElement(ElementName = "password")]
        public string? Password { get; set; }

        [XmlElement(ElementName = "domain")]
        public string? Domain { get; set; }

        /// <summary>
        /// Read from an attribute on gatewaySettings itself, not from a child element, the same way
        /// as in the other settings models.
        /// </summary>
        [XmlAttribute(AttributeName = "inherit")]
        public string? Inherit { get; set; }
    }
}
