using System;
using System.Xml;
using System.Xml.Serialization;

namespace Quavezo.Core
{
    /// <summary>
    /// A subregion of a display.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "subregion")]
    public class SubregionXml
    {
        /// <summary>
        /// Every attribute and child element is kept as read, so a load and save writes it back
        /// unchanged.
        /// </summary>
        [XmlAnyAttribute] public XmlAttribute[] Attributes { get; set; }
        [XmlAnyElement] public XmlElement[] Elements { get; set; }
    }
}
