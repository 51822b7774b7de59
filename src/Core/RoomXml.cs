/*
 * Full configuration of one room: id, name and repo attributes, an optional equipment controller,
 * its displays and its matrix inputs. Another type, RoomListRoomXml, maps to the same element name
 * room; which one applies depends on the containing element. CreateDefault builds a room from
 * DisplayXml.CreateDefault and EquipmentControllerXml.CreateDefault.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Quavezo.Core
{
    [Serializable]
    [XmlRoot(ElementName = "room")]
    public class RoomXml
    {
        [XmlAttribute("id")] public string Id { get; set; }
        [XmlAttribute("name")] public string Name { get; set; }
        [XmlAttribute("repo")] public string Repo { get; set; }
        [XmlElement("equipment-controller")] public EquipmentControllerXml EquipmentController { get; set; }

        [XmlElement("display")] public List<DisplayXml> Displays { get; set; } = new List<DisplayXml>();

        [XmlElement("matrix-input")]
        public List<MatrixInputXml> MatrixInputs { get; set; } = new List<MatrixInputXml>();

        /// <summary>
        /// Returns the first display with that exact id, or null when none matches or Displays is
        /// null.
        /// </summary>
        public DisplayXml GetDisplayById(string displayId)
        {
            return Displays?.FirstOrDefault(display => display.Id == displayId);
        }

        /// <summary>
        /// MatrixInputs is not set in this initializer, so it keeps its empty list.
        /// </summary>
        public static RoomXml CreateDefault()
        {
            return new RoomXml
            {
                Id = "Hall",
                Name = "Conference Hall",
                Repo = "http://127.0.0.1:8081/C/quavezocontent",
                Displays = new List<DisplayXml>
                {
                    DisplayXml.CreateDefault()
                },
                EquipmentController = EquipmentControllerXml.CreateDefault()
            };
        }
    }
}
