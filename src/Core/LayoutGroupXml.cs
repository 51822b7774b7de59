/*
 * A named group in a layout, carried only by its name attribute.
 */
using System;
using System.Xml.Serialization;

namespace Quavezo.Core
{
    [Serializable]
    [XmlRoot(ElementName = "group")]
    public class LayoutGroupXml
    {
        [XmlAttribute("name")]
        public string Name { get; set; }
    }
}
