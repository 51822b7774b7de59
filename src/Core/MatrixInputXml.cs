/*
 * One matrix-input element: an id, a name, and the id of its matrix, all as string attributes. The
 * matrix id attribute is spelled matrixid, in lower case.
 */
using System;
using System.Xml.Serialization;

namespace Quavezo.Core
{
    [Serializable]
    [XmlRoot(ElementName = "matrix-input")]
    public class MatrixInputXml
    {
        [XmlAttribute("id")] public string Id { get; set; }
        [XmlAttribute("name")] public string Name { get; set; }
        [XmlAttribute("matrixid")] public string MatrixId { get; set; }
    }
}
