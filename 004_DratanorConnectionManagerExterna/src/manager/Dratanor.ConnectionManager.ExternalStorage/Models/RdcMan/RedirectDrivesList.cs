/*
 * Maps redirectDrivesList, where each item child element becomes one string in Item, kept in
 * document order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dratanor.ConnectionManager.ExternalStorage.Models.RdcMan
{
    [XmlRoot(ElementName = "redirectDrivesList")]
    public class RedirectDrivesList
    {
        [XmlElement(ElementName = "item")]
        public List<string>? Item { get; set; }
    }
}
