/*
 * XML shape of one display-data element in a scene: background file names, an enabled flag, and
 * optional layout and sources children. A missing enabled attribute reads as false, and an absent
 * layout or sources child leaves that property null.
 */
using System;
using System.Xml.Serialization;

namespace Quavezo.Core
{
    [Serializable]
    [XmlRoot(ElementName = "display-data")]
    public class DisplayDataXml
    {
        [XmlAttribute("id")] public string Id { get; set; }
        [XmlAttribute("background-ppt")] public string BackgroundPpt { get; set; }
        [XmlAttribute("background-png")] public string BackgroundPng { get; set; }
        [XmlAttribute("enabled")] public bool Enabled { get; set; }
        [XmlAttribute("background-ppng")] public string BackgroundPpng { get; set; }

        [XmlElement("layout")] public LayoutXml Layout { get; set; }
        [XmlElement("sources")] public SourcesXml Sources { get; set; }
    }
}
