/*
 * One scene: an id, a duration in seconds, the display-data for each display, two millisecond
 * counters, and optional scene parameters and equipment list. Seconds stays 20 when the attribute
 * is absent. Both counters start at 0 and are written as child elements, not attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Quavezo.Core
{
    [Serializable]
    [XmlRoot(ElementName = "scene")]
    public class SceneXml
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("seconds")]
        public int Seconds { get; set; } = 20;

        [XmlElement("display-data")]
        public List<DisplayDataXml> DisplayDatas { get; set; } = new List<DisplayDataXml>();

        [XmlElement("leftTimeMillis")]
        public long LeftTimeMillis { get; set; } = 0L;

        [XmlElement("lastCheckMillis")]
        public long LastCheckMillis { get; set; } = 0L;

        [XmlElement("scene-parameters")]
        public SceneParametersXml SceneParameters { get; set; }

        [XmlElement("equipment-list")]
        public EquipmentListXml EquipmentList { get; set; }
    }
}
