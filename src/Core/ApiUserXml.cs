using System;
using System.Xml;
using System.Xml.Serialization;

namespace Quavezo.Core
{
    /// <summary>
    /// A user of the server's API.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "apiUser")]
    public class ApiUserXml
    {
        /// <summary>
        /// Every attribute and child element is kept as read, so a load and save writes it back
        /// unchanged.
        /// </summary>
        [XmlAnyAttribute] public XmlAttribute[] Attributes { get; set; }
        [XmlAnyElement] public XmlElement[] Elements { get; set; }
    }
}
