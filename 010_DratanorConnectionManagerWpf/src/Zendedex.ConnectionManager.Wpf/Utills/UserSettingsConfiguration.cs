/*
 * XML serialization types that mirror an application settings document. The configuration root
 * holds userSettings, which holds the Zendedex.ConnectionManager.Wpf.Properties.Settings section
 * with a list of setting elements. Each setting has name and serializeAs attributes and a value
 * child. Element and attribute names must match the document exactly, or XmlSerializer leaves
 * those members null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dratanor.ConnectionManager.Wpf.Utills
{
    
    [XmlRoot(ElementName = "setting")]
    public class Setting
    {
        [XmlElement(ElementName = "value")]
        public string Value { get; set; }
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }
        [XmlAttribute(AttributeName = "serializeAs")]
        public string SerializeAs { get; set; }
    }

    [XmlRoot(ElementName = "Zendedex.ConnectionManager.Wpf.Properties.Settings")]
    public class Settings
    {
        [XmlElement(ElementName = "setting")]
        public List<Setting> Setting { get; set; }
    }

    [XmlRoot(ElementName = "userSettings")]
    public class CurentUserSettings
    {
        [XmlElement(ElementName = "Zendedex.ConnectionManager.Wpf.Properties.Settings")]
        public Settings Settings { get; set; }
    }

    [XmlRoot(ElementName = "configuration")]
    public class UserSettingsConfiguration
    {
        [XmlElement(ElementName = "userSettings")]
        public CurentUserSettings CurentUserSettings { get; set; }
    }
}
