/*
 * The rooms element: a list of full RoomXml configurations. GetRoomById matches the id exactly and
 * returns null for an unknown id. ToString appends the list object itself, which prints its type
 * name rather than each room.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace Quavezo.Core
{
    [Serializable]
    [XmlRoot(ElementName = "rooms")]
    public class RoomsXml
    {
        [XmlElement("room")]
        public List<RoomXml> Rooms { get; set; } = new List<RoomXml>();

        public RoomXml GetRoomById(string roomId)
        {
            return Rooms?.FirstOrDefault(room => room.Id == roomId);
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("RoomsXml");
            sb.Append("{rooms=").Append(Rooms);
            sb.Append('}');
            return sb.ToString();
        }
    }
}
