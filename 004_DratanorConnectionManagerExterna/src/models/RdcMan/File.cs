/*
 * Describes the file element that XmlSerializer reads inside the RDCMan root: file-level settings
 * plus the top-level servers and groups, which Group then nests further.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
namespace Dratanor.ConnectionManager.ExternalStorage.Models.RdcMan
{
    [XmlRoot(ElementName="file")]
    public class File {
        [XmlElement(ElementName="credentialsProfiles")]
        public CredentialsProfiles CredentialsProfiles { get; set; }
        [XmlElement(ElementName="properties")]
        public Properties Properties { get; set; }
        /// <summary>
        /// XmlElement on a list maps each repeated server child directly, with no wrapping element
        /// around them.
        /// </summary>
        [XmlElement(ElementName="server")]
        public List<Server> Servers { get; set; }
        [XmlElement(ElementName="logonCredentials")]
        public LogonCredentials LogonCredentials { get; set; }
        [XmlElement(ElementName="connectionSettings")]
        public ConnectionSettings ConnectionSettings { get; set; }
        [XmlElement(ElementName="remoteDesktop")]
        public RemoteDesktop RemoteDesktop { get; set; }
        [XmlElement(ElementName="localResources")]
        public LocalResources LocalResources { get; set; }
        [XmlElement(ElementName="encryptionSettings")]
        public EncryptionSettings EncryptionSettings { get; set; }
        /// <summary>
        /// Top-level groups; each Group can hold its own servers and subgroups, which forms the
        /// tree.
        /// </summary>
        [XmlElement(ElementName="group")]
        public List<Group> Groups { get; set; }
    }

}
