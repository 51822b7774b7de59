/*
 * One rectangle of a layout: left, top, width and height as float attributes, plus a border
 * string. XmlSerializer writes and reads the floats in invariant form, with a dot as the decimal
 * separator.
 */
using System;
using System.Xml.Serialization;

namespace Quavezo.Core
{
    [Serializable]
    [XmlRoot(ElementName = "elem")]
    public class LayoutElementXml
    {
        [XmlAttribute("left")] public float Left { get; set; }
        [XmlAttribute("top")] public float Top { get; set; }
        [XmlAttribute("width")] public float Width { get; set; }
        [XmlAttribute("height")] public float Height { get; set; }
        [XmlAttribute("border")] public string Border { get; set; }
    }
}
