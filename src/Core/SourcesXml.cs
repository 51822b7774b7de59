using System;
using System.Xml;
using System.Xml.Serialization;

namespace Quavezo.Core
{
    /// <summary>
    /// The sources of one display within a scene.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "sources")]
    public class SourcesXml
    {
        /// <summary>
        /// Every attribute and child element is kept as read, so a load and save writes it back
        /// unchanged.
        /// </summary>
        [XmlAnyAttribute] public XmlAttribute[] Attributes { get; set; }
        [XmlAnyElement] public XmlElement[] Elements { get; set; }
    }
}
