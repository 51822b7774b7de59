/*
 * Top-level list of rooms, with worker port, event-logging flag and license as attributes.
 * GetRoomById finds a room entry by id, ToString gives a short summary, and CreateDefault
 * assembles one default room with logging off, an empty license and worker port 8081.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace Quavezo.Core
{
    [Serializable]
    [XmlRoot(ElementName = "room-list")]
    public class RoomListXml
    {
        [XmlElement("room")]
        public List<RoomListRoomXml> Rooms { get; set; } = new List<RoomListRoomXml>();

        [XmlAttribute("workerPort")]
        public string WorkerPort { get; set; }

        [XmlAttribute("logEvents")]
        public bool LogEvents { get; set; }

        [XmlAttribute("license")]
        public string License { get; set; }

        /// <summary>
        /// Exact, case-sensitive match that returns the first hit. It returns null when nothing
        /// matches or Rooms is null or empty. A null id matches a room whose Id is also null.
        /// </summary>
        public RoomListRoomXml GetRoomById(string id)
        {
            return Rooms?.FirstOrDefault(room => id == room.Id);
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("RoomListXml");
            // Appending the list prints its type name, not the rooms it holds.
            sb.Append("{rooms=").Append(Rooms);
            sb.Append('}');
            return sb.ToString();
        }

        public static RoomListXml CreateDefault()
        {
            return new RoomListXml
            {
                Rooms = new List<RoomListRoomXml>
                {
                    RoomListRoomXml.CreateDefault()
                },
                LogEvents = false,
                License = "",
                WorkerPort = "8081"
            };
        }
    }
}
