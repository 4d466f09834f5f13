// Stand-in for the LanroLia platform framework: XML serialization of objects.
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace LanroLia.Utils.Serialization
{
    public static class XmlSerializationHelper
    {
        /// <summary>
        /// Writes the object as indented XML into a file.
        /// </summary>
        public static void ToFile<T>(string filePath, T value)
        {
            using var writer = XmlWriter.Create(filePath, new XmlWriterSettings { Indent = true });
            Serialize(writer, value);
        }

        /// <summary>
        /// The object as XML on one line, without declaration and namespaces.
        /// </summary>
        public static string ToCompactXmlString<T>(T value)
        {
            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                Serialize(writer, value);
            }
            return text.ToString();
        }

        private static void Serialize<T>(XmlWriter writer, T value)
        {
            new XmlSerializer(typeof(T)).Serialize(writer, value, new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty }));
        }
    }
}
