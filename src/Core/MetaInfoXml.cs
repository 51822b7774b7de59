/*
 * Describes one content item: type, source URL with credentials, size, display name, playlist
 * string and named parameters. Parameters are read by exact name with the first match winning,
 * appended with AddParameter, or updated in place with ReplaceOrAddParameter. Equals checks every
 * field and treats the parameters as matching regardless of order. IsSame skips the size and the
 * parameter contents. GetHashCode uses only the URL. IsScenario marks items whose display name
 * ends in .zip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Quavezo.Core
{
    [Serializable]
    [XmlRoot(ElementName = "meta-info")]
    public class MetaInfoXml
    {
        [XmlAttribute("type")] public string Type { get; set; }
        [XmlAttribute("content-url")] public string ContentUrl { get; set; }
        [XmlAttribute("content-url-username")] public string Username { get; set; }
        [XmlAttribute("content-url-password")] public string Password { get; set; }
        /// <summary>
        /// Read as a 64-bit integer; a missing attribute leaves 0.
        /// </summary>
        [XmlAttribute("file-content-size")] public long ContentSize { get; set; }
        [XmlAttribute("displayname")] public string DisplayName { get; set; }
        [XmlAttribute("playlist-files-string")] public string PlaylistFileString { get; set; }

        [XmlElement("parameter")]
        public List<ParameterXml> Parameters { get; set; } = new List<ParameterXml>();

        /// <summary>
        /// Returns the first parameter whose name is non-null and exactly equal to paramName, or
        /// null when none matches. A null paramName never matches. The loop reads Parameters first,
        /// so Parameters must not be null here.
        /// </summary>
        public ParameterXml GetParameter(string paramName)
        {
            foreach (var parameter in Parameters)
            {
                if (parameter.Name != null && parameter.Name == paramName)
                {
                    return parameter;
                }
            }

            return Parameters?.FirstOrDefault(parameter => !string.IsNullOrEmpty(parameter.Name) && parameter.Name == paramName);
        }

        /// <summary>
        /// Returns null when no parameter matches, unlike DisplayXml.GetParamValue, which returns
        /// "".
        /// </summary>
        public string GetParameterValue(string paramName)
        {
            return GetParameter(paramName)?.Value;
        }

        /// <summary>
        /// Always appends, even when the name already exists. If the list holds a=1, then after
        /// AddParameter("a", "2"), GetParameterValue("a") still returns "1".
        /// </summary>
        public void AddParameter(string name, string value)
        {
            var param = new ParameterXml();
            param.Name = name;
            param.Value = value;
            Parameters.Add(param);
        }

        /// <summary>
        /// Sets the first parameter with that name and stops; it appends only when no parameter
        /// matched. It does nothing when Parameters is null. A null name matches no existing entry,
        /// so it always appends.
        /// </summary>
        public void ReplaceOrAddParameter(string name, string value)
        {
            if (Parameters != null)
            {
                var replaced = false;
                foreach (var parameter in Parameters)
                {
                    if (parameter.Name != null && parameter.Name == name)
                    {
                        parameter.Value = value;
                        replaced = true;
                        break;
                    }
                }

                if (!replaced)
                {
                    var param = new ParameterXml();
                    param.Name = name;
                    param.Value = value;
                    Parameters.Add(param);
                }
            }
        }

        /// <summary>
        /// Compares every field, with ordinal string equality. Parameters are compared by count
        /// plus the check that each one on either side has an equal one on the other, so order
        /// does not matter.
        /// </summary>
        public override bool Equals(object o)
        {
            // Since no == operator is declared for this class, this compares references, and the
            // same instance returns true at once.
            if (this == o) return true;
            // Requires the exact same runtime type, so a subclass instance never equals a base
            // instance.
            if (o == null || GetType() != o.GetType()) return false;

            var that = (MetaInfoXml)o;

            if (ContentUrl != null ? !ContentUrl.Equals(that.ContentUrl) : that.ContentUrl != null) return false;
            if (Type != null ? !Type.Equals(that.Type) : that.Type != null) return false;
            if (Username != null ? !Username.Equals(that.Username) : that.Username != null) return false;
            if (Password != null ? !Password.Equals(that.Password) : that.Password != null) return false;
            if (ContentSize != that.ContentSize) return false;
            if (DisplayName != null ? !DisplayName.Equals(that.DisplayName) : that.DisplayName != null) return false;
            if (PlaylistFileString != null ? !PlaylistFileString.Equals(that.PlaylistFileString) : that.PlaylistFileString != null) return false;
            // A null list equals only a null list; an empty list is not treated as null.
            if ((Parameters != null && that.Parameters == null) || (Parameters == null && that.Parameters != null)) return false;
            if (Parameters != null && that.Parameters != null)
            {
                // Counts must match, but repeats are not counted one by one, so [a=1, a=1, b=2]
                // and [a=1, b=2, b=2] compare equal.
                if (Parameters.Count != that.Parameters.Count) return false;
                foreach (var parameter in Parameters)
                {
                    var found = false;
                    foreach (var thatParameter in that.Parameters)
                    {
                        // ParameterXml.Equals compares both name and value.
                        if (parameter.Equals(thatParameter))
                        {
                            found = true;
                        }
                    }

                    if (!found)
                    {
                        return false;
                    }
                }

                // List.Contains also uses ParameterXml.Equals, so this repeats the check from the
                // other side.
                if (that.Parameters.Any(thatParameter => !Parameters.Contains(thatParameter))) return false;
            }

            return true;
        }

        /// <summary>
        /// Compares the same strings as Equals but ignores ContentSize, and only checks that both
        /// parameter lists are null or both are non-null. Two items that differ only in size or in
        /// parameter values therefore count as the same. A null argument gives false.
        /// </summary>
        public bool IsSame(MetaInfoXml that)
        {
            if (that == null) return false;

            if (ContentUrl != null ? !ContentUrl.Equals(that.ContentUrl) : that.ContentUrl != null) return false;
            if (Type != null ? !Type.Equals(that.Type) : that.Type != null) return false;
            if (Username != null ? !Username.Equals(that.Username) : that.Username != null) return false;
            if (Password != null ? !Password.Equals(that.Password) : that.Password != null) return false;
            if (DisplayName != null ? !DisplayName.Equals(that.DisplayName) : that.DisplayName != null) return false;
            if (PlaylistFileString != null ? !PlaylistFileString.Equals(that.PlaylistFileString) : that.PlaylistFileString != null) return false;
            if ((Parameters != null && that.Parameters == null) || (Parameters == null && that.Parameters != null)) return false;

            return true;
        }

        /// <summary>
        /// Items equal under Equals always share ContentUrl, so they always hash alike. Items that
        /// differ only in other fields get the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return ContentUrl != null ? ContentUrl.GetHashCode() : 0;
        }

        /// <summary>
        /// True only for a non-null display name ending in ".zip". The default EndsWith comparison
        /// is culture-sensitive and case-sensitive, so "show.ZIP" is not a scenario.
        /// </summary>
        public bool IsScenario()
        {
            return DisplayName != null && DisplayName.EndsWith(".zip");
        }
    }
}
