/*
 * Maps a connectionSettings XML element through XmlSerializer to plain string properties, so
 * values such as the port are carried as raw text and are never parsed or checked here.
 */
using System.Xml.Serialization;
namespace Dratanor.ConnectionManager.ExternalStorage.Models.RdcMan
{
    [XmlRoot(ElementName="connectionSettings")]
    public class ConnectionSettings {
        [XmlElement(ElementName="connectToConsole")]
        public string ConnectToConsole { get; set; }
        [XmlElement(ElementName="startProgram")]
        public string StartProgram { get; set; }
        [XmlElement(ElementName="workingDir")]
        public string WorkingDir { get; set; }
        [XmlElement(ElementName="port")]
        public string Port { get; set; }
        [XmlElement(ElementName="loadBalanceInfo")]
        public string LoadBalanceInfo { get; set; }
        /// <summary>
        /// Read from the inherit attribute on the connectionSettings element itself, not from a
        /// child element.
        /// </summary>
        [XmlAttribute(AttributeName="inherit")]
        public string Inherit { get; set; }
    }

}
