/*
 * A layout with an id and two independent repeated children: groups and elem rectangles. Both
 * lists start empty, and nothing in this type ties an element to a group.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Quavezo.Core
{
    [Serializable]
    [XmlRoot(ElementName = "layout")]
    public class LayoutXml
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlElement("group")]
        public List<LayoutGroupXml> Groups { get; set; } = new List<LayoutGroupXml>();

        [XmlElement("elem")]
        public List<LayoutElementXml> Elements { get; set; } = new List<LayoutElementXml>();
    }
}
