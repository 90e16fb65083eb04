/*
 * Holds a favorites element, collecting its repeated server children as plain strings into one
 * list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
namespace Dratanor.ConnectionManager.ExternalStorage.Models.RdcMan
{
    [XmlRoot(ElementName="favorites")]
    public class Favorites {
        [XmlElement(ElementName="server")]
        public List<string> Server { get; set; }
    }

}
