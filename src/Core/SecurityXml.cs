/*
 * Security settings: enabled and https flags, a list of local users, optional LDAP settings, and
 * API users grouped under an apiUsers element. ToString reports only the enabled flag and the
 * users list. It calls Users.ToString() directly, so it throws when Users is null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace Quavezo.Core
{
    [Serializable]
    [XmlRoot(ElementName = "security")]
    public class SecurityXml
    {
        [XmlAttribute("enabled")]
        public bool Enabled { get; set; }

        [XmlAttribute("https")]
        public bool Https { get; set; }

        [XmlElement("user")]
        public List<UserXml> Users { get; set; } = new List<UserXml>();

        [XmlElement("ldap")]
        public LdapXml Ldap { get; set; }

        [XmlElement("apiUsers")]
        public ApiUsersXml ApiUsers { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("Security");
            sb.Append("{enabled='").Append(Enabled).Append('\'');
            sb.Append(", users='").Append(Users.ToString()).Append('\'');
            sb.Append('}');
            return sb.ToString();
        }
    }

    /// <summary>
    /// Wrapper for the apiUsers element. Its repeated apiUser children form a list that starts
    /// empty.
    /// </summary>
    [XmlRoot("apiUsers")]
    public class ApiUsersXml
    {
        [XmlElement("apiUser")]
        public List<ApiUserXml> ApiUsers { get; set; } = new List<ApiUserXml>();
    }
}
