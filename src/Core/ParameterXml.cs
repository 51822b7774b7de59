/*
 * One named value: the name is an attribute and the value is the element's text. Equality and
 * hashing both use name and value, which lets lists find entries with Contains and lets hashed
 * collections use it as a key.
 */
using System;
using System.Xml.Serialization;

namespace Quavezo.Core
{
    [Serializable]
    [XmlRoot(ElementName = "parameter")]
    public class ParameterXml
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlText]
        public string Value { get; set; }

        public override bool Equals(object o)
        {
            if (this == o) return true;
            if (o == null || GetType() != o.GetType()) return false;

            var that = (ParameterXml)o;

            // String != compares by value, ordinally; two null names or two null values count as
            // equal.
            if (Name != that.Name || Value != that.Value) return false;

            return true;
        }

        public override int GetHashCode()
        {
            // Mixes the two string hashes from seed 7 with multiplier 97. A null part adds 0, and
            // any overflow wraps in the default unchecked context.
            var result = 7;
            result = 97 * result + (Name != null ? Name.GetHashCode() : 0);
            result = 97 * result + (Value != null ? Value.GetHashCode() : 0);
            return result;
        }
    }
}
