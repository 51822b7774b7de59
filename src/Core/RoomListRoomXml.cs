/*
 * One entry of the room list: id, name, URL and repository URL as string attributes. ToString
 * prints all four in quotes. CreateDefault supplies the single room that RoomListXml.CreateDefault
 * places in its list.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace Quavezo.Core
{
    [Serializable]
    [XmlRoot(ElementName = "room")]
    public class RoomListRoomXml
    {
        [XmlAttribute("id")] public string Id { get; set; }
        [XmlAttribute("name")] public string Name { get; set; }
        [XmlAttribute("url")] public string Url { get; set; }
        [XmlAttribute("repourl")] public string Repourl { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("RoomListRoomXml");
            sb.Append("{id='").Append(Id).Append('\'');
            sb.Append(", name='").Append(Name).Append('\'');
            sb.Append(", url='").Append(Url).Append('\'');
            sb.Append(", repourl='").Append(Repourl).Append('\'');
            sb.Append('}');
            return sb.ToString();
        }

        /// <summary>
        /// The id equals RoomXml.CreateDefault's id, so a lookup by that id finds a room in both
        /// default structures. The repository URL uses the same port number as RoomListXml's
        /// default WorkerPort.
        /// </summary>
        public static RoomListRoomXml CreateDefault()
        {
            return new RoomListRoomXml
            {
                Id = "Hall",
                Name = "Conference Hall",
                Repourl = "http://127.0.0.1:8081/C/quavezo/Hall",
                Url = "http://127.0.0.1:8080/quavezo/",
            };
        }
    }
}
