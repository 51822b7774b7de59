/*
 * A link between scenes, with from, to and default attributes. Inside ScenarioXml it is written as
 * scene-link; its own XmlRoot applies only when it is written at top level.
 */
using System;
using System.Xml.Serialization;

namespace Quavezo.Core
{
    [Serializable]
    [XmlRoot("display-data")]
    public class SceneLinkXml
    {
        [XmlAttribute("default")]
        public bool IsDefault { get; set; }

        [XmlAttribute("to")]
        public string To { get; set; }

        [XmlAttribute("from")]
        public string From { get; set; }
    }
}
