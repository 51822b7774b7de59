/*
 * A repositories element holding repository entries. Each entry has a name, URL, username and
 * password as attributes. The list starts empty. The password is kept exactly as it appears in the
 * XML; this type does no encoding.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Quavezo.Core
{
    [Serializable]
    [XmlRoot(ElementName = "repositories")]
    public class RepositoriesXml
    {
        [XmlElement("repository")]
        public List<RepositoryXml> Repository { get; set; } = new List<RepositoryXml>();
    }

    /// <summary>
    /// Carries its own XmlRoot, so it can also be read or written as a top-level repository
    /// element.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "repository")]
    public class RepositoryXml
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("url")]
        public string Url { get; set; }

        [XmlAttribute("username")]
        public string Username { get; set; }

        [XmlAttribute("password")]
        public string Password { get; set; }
    }
}
