/*
 * Models one group element as a node of a tree: it can carry its own settings and contain servers
 * and further groups at any depth.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
namespace Dratanor.ConnectionManager.ExternalStorage.Models.RdcMan
{
    [XmlRoot(ElementName="group")]
    public class Group {
        [XmlElement(ElementName="properties")]
        public Properties Properties { get; set; }
        [XmlElement(ElementName="logonCredentials")]
        public LogonCredentials LogonCredentials { get; set; }
        [XmlElement(ElementName="server")]
        public List<Server> Servers { get; set; }
        /// <summary>
        /// Self-referencing list; XmlSerializer recurses into nested group elements through it.
        /// </summary>
        [XmlElement(ElementName="group")]
        public List<Group> Groups { get; set; }
        [XmlElement(ElementName="remoteDesktop")]
        public RemoteDesktop RemoteDesktop { get; set; }
        [XmlElement(ElementName="localResources")]
        public LocalResources LocalResources { get; set; }
    }

}
