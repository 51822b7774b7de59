/*
 * XML shape of one controller-input element: three string attributes linking an input to a matrix
 * and to one of that matrix's outputs. With no names given, the attribute names are the property
 * names as written.
 */
using System;
using System.Xml.Serialization;

namespace Quavezo.Core
{
    [Serializable]
    [XmlRoot(ElementName = "controller-input")]
    public class ControllerInputXml
    {
        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public string MatrixOutputId { get; set; }
        [XmlAttribute] public string MatrixId { get; set; }
    }
}
