/*
 * Maps the encryptionSettings XML element; all four values, including the inherit attribute, stay
 * as uninterpreted strings, so no encryption or decryption happens in this class.
 */
using System.Xml.Serialization;

namespace Dratanor.ConnectionManager.ExternalStorage.Models.RdcMan
{
    [XmlRoot(ElementName = "encryptionSettings")]
    public class EncryptionSettings
    {
        [XmlElement(ElementName = "encryptionMethod")]
        public string? EncryptionMethod { get; set; }

        [XmlElement(ElementName = "credentialName")]
        public string? CredentialName { get; set; }

        [XmlElement(ElementName = "credentialData")]
        public string? CredentialData { get; set; }

        [XmlAttribute(AttributeName = "inherit")]
        public string? Inherit { get; set; }
    }
}
