/*
 * Holds a room's equipment controller as a type and a list of named parameters. Values are read
 * through a name-to-value dictionary that is built lazily. Setting Parameters clears that
 * dictionary so the next lookup rebuilds it. The getters for address, port and external-source
 * flag all go through GetParamValue. CreateDefault gives a controller that has only an address and
 * a port.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace Quavezo.Core
{
    [Serializable]
    [XmlRoot(ElementName = "equipment-controller")]
    public class EquipmentControllerXml
    {
        /// <summary>
        /// Cache built on the first GetParamValue call; null means it must be rebuilt from
        /// Parameters.
        /// </summary>
        private Dictionary<string, string> map;

        private List<ParameterXml> _parameters;

        [XmlAttribute("type")]
        public string Type { get; set; }

        [XmlElement("parameter")]
        public List<ParameterXml> Parameters
        {
            get { return _parameters; }
            set
            {
                _parameters = value;
                // Drops the cache so that values from the replaced list are never returned.
                map = null;
            }
        }

        /// <summary>
        /// Builds the cache from Parameters once, with later duplicate names overwriting earlier
        /// ones, then indexes it. A missing name throws KeyNotFoundException, a null Parameters
        /// throws on the first call, and a parameter with a null name throws while the cache is
        /// built. In-place edits to the list after the cache exists are not seen until Parameters
        /// is set again.
        /// </summary>
        public string GetParamValue(string name)
        {
            if (map == null)
            {
                map = new Dictionary<string, string>();
                foreach (var p in this.Parameters)
                {
                    map[p.Name] = p.Value;
                }
            }
            return map[name];
        }

        public string GetIpAddress()
        {
            return GetParamValue("ip-address");
        }

        public string GetPort()
        {
            return GetParamValue("port");
        }

        /// <summary>
        /// The CreateDefault controller has no external-source parameter, so calling this on it
        /// throws KeyNotFoundException.
        /// </summary>
        public string GetUseExternalHardwareSource()
        {
            return GetParamValue("external-source");
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("EquipmentControllerXml");
            sb.Append("{type='").Append(Type).Append('\'');
            // Appending the list itself uses List's ToString, which prints the list's type name,
            // not its items.
            sb.Append(", parameters=").Append(_parameters);
            sb.Append('}');
            return sb.ToString();
        }

        /// <summary>
        /// Assigns the backing field directly; map is still null on the new object, so the first
        /// lookup builds the cache.
        /// </summary>
        public static EquipmentControllerXml CreateDefault()
        {
            return new EquipmentControllerXml
            {
                Type = "crestron",
                _parameters = new List<ParameterXml>
                {
                    new ParameterXml {Name = "ip-address", Value = "192.168.0.2"},
                    new ParameterXml {Name = "port", Value = "9998"}
                }
            };
        }
    }
}
