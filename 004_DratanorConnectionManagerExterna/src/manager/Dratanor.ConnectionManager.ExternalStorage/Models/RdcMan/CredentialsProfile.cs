/*
 * Maps credentialsProfile elements and their credentialsProfiles container for XmlSerializer,
 * keeping values as raw strings that are neither parsed nor checked; the name goes through
 * ProfileName so its scope attribute is kept.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dratanor.ConnectionManager.ExternalStorage.Models.RdcMan
{
    [XmlRoot(ElementName = "credentialsProfile")]
    public class CredentialsProfile
    {
        [XmlElement(ElementName = "profileName")]
        public ProfileName? ProfileName { get; set; }

        [XmlElement(ElementName = "userName")]
        public string? UserName { get; set; }

        [XmlElement(ElementName = "password")]
        public string? Password { get; set; }

        [XmlElement(ElementName = "domain")]
        public string? Domain { get; set; }

        [XmlAttribute(AttributeName = "inherit")]
        public string? Inherit { get; set; }
    }

    [XmlRoot(ElementName = "credentialsProfiles")]
    public class CredentialsProfiles
    {
        /// <summary>
        /// Each profile appears as a repeated direct child element, with no wrapping list element
        /// around them.
        /// </summary>
        [XmlElement(ElementName = "credentialsProfile")]
        public List<CredentialsProfile>? CredentialsProfile { get; set; }
    }
}
