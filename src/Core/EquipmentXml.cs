/*
 * One piece of equipment, with a numeric id, name, type and working flag as attributes and its
 * state as a child element. XmlSerializer uses the parameterless constructor. The other
 * constructor sets all five values at once. The id attribute must parse as an integer when read.
 */
using System;
using System.Xml.Serialization;

namespace Quavezo.Core
{
    [Serializable]
    [XmlRoot(ElementName = "equipment")]
    public class EquipmentXml
    {
        [XmlAttribute("id")] public int Id { get; set; }
        [XmlAttribute("name")] public string Name { get; set; }
        [XmlAttribute("type")] public string Type { get; set; }
        [XmlAttribute("working")] public bool Working { get; set; }
        [XmlElement("state")] public string State { get; set; }

        public EquipmentXml()
        {
        }

        public EquipmentXml(int id, string name, string type, bool working, string state)
        {
            Id = id;
            Name = name;
            Type = type;
            Working = working;
            State = state;
        }
    }
}
