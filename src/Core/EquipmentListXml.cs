/*
 * Wraps an equipment-list element. Each repeated equipment child becomes one item of a list that
 * starts empty.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Quavezo.Core
{
    [Serializable]
    [XmlRoot(ElementName = "equipment-list")]
    public class EquipmentListXml
    {
        [XmlElement("equipment")]
        public List<EquipmentXml> EquipmentList { get; set; } = new List<EquipmentXml>();
    }
}
