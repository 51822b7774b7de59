/*
 * A scenario: name and URL as child elements, one room configuration, its scenes, and the links
 * between scenes. Scenes and SceneLinks have no initializer, so on an instance built in code they
 * stay null until set.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Quavezo.Core
{
    [Serializable]
    [XmlRoot(ElementName = "scenario")]
    public class ScenarioXml
    {
        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("url")]
        public string Url { get; set; }

        [XmlElement("room")]
        public RoomXml Room { get; set; }

        [XmlElement("scene")]
        public List<SceneXml> Scenes { get; set; }

        [XmlElement("scene-link")]
        public List<SceneLinkXml> SceneLinks { get; set; }
    }
}
