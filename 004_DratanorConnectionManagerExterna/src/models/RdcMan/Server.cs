/*
 * Models one server element, the leaf of the tree under File and Group, with its own settings
 * blocks; any element absent from the XML leaves its property null after deserialization.
 */
using System.Xml.Serialization;
namespace Dratanor.ConnectionManager.ExternalStorage.Models.RdcMan
{
    [XmlRoot(ElementName="server")]
    public class Server {
        [XmlElement(ElementName="properties")]
        public Properties Properties { get; set; }
        [XmlElement(ElementName="logonCredentials")]
        public LogonCredentials LogonCredentials { get; set; }
        /// <summary>
        /// gatewaySettings is mapped on Server alone, not on Group or File.
        /// </summary>
        [XmlElement(ElementName="gatewaySettings")]
        public GatewaySettings GatewaySettings { get; set; }
        [XmlElement(ElementName="remoteDesktop")]
        public RemoteDesktop RemoteDesktop { get; set; }
        [XmlElement(ElementName="localResources")]
        public LocalResources LocalResources { get; set; }
        [XmlElement(ElementName="connectionSettings")]
        public ConnectionSettings ConnectionSettings { get; set; }
    }

}
