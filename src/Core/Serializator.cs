/*
 * Reads an XML file into an object of a given type, or writes an object out, building a new
 * XmlSerializer on each call. Output is UTF-8 without a byte order mark and is indented only on
 * request. The stream or writer is disposed even when serialization throws.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Quavezo.Core
{
    /// <summary>
    /// Reads and writes the XML model classes with XmlSerializer.
    /// </summary>
    public static class Serializator
    {
        public static T FromFile<T>(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        public static void ToXmlFile<T>(string path, T obj, bool indent)
        {
            var settings = new XmlWriterSettings { Indent = indent, Encoding = new UTF8Encoding(false) };
            using (var writer = XmlWriter.Create(path, settings))
            {
                new XmlSerializer(typeof(T)).Serialize(writer, obj);
            }
        }
    }
}
