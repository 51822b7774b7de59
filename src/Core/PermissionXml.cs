/*
 * Points to one subregion of one display by two id attributes. ToString renders both inside
 * quotes, for example Permission{displayId='1', subregionId='2'}. A null id shows as nothing
 * between the quotes.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace Quavezo.Core
{
    [Serializable]
    [XmlRoot(ElementName = "permission")]
    public class PermissionXml
    {
        [XmlAttribute("displayId")]
        public string DisplayId { get; set; }

        [XmlAttribute("subregionId")]
        public string SubregionId { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("Permission");
            sb.Append("{displayId='").Append(DisplayId).Append('\'');
            sb.Append(", subregionId='").Append(SubregionId).Append('\'');
            sb.Append('}');
            return sb.ToString();
        }
    }
}
