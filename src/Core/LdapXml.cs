/*
 * LDAP settings: an enabled attribute, then connection URL, connection name and password, domain,
 * user base, user search, group search and DataBin as child elements. Each string starts as ""
 * rather than null. An instance built in code therefore writes every element, even when it is
 * empty.
 */
using System;
using System.Xml.Serialization;

namespace Quavezo.Core
{
    [Serializable]
    [XmlRoot(ElementName = "ldap")]
    public class LdapXml
    {
        [XmlAttribute("enabled")]
        public bool Enabled { get; set; }

        [XmlElement("connectionURL")]
        public string ConnectionURL { get; set; } = "";

        [XmlElement("connectionName")]
        public string ConnectionName { get; set; } = "";

        [XmlElement("connectionPassword")]
        public string ConnectionPassword { get; set; } = "";

        [XmlElement("domain")]
        public string Domain { get; set; } = "";

        [XmlElement("userBase")]
        public string UserBase { get; set; } = "";

        [XmlElement("userSearch")]
        public string UserSearch { get; set; } = "";

        [XmlElement("groupSearch")]
        public string GroupSearch { get; set; } = "";

        [XmlElement("dataBin")]
        public string DataBin { get; set; } = "";
    }
}
