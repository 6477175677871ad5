/*
 * Converts objects to and from XML strings with XmlSerializer; LogConfig uses it to save and load
 * its settings file.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Enterprise
{
    public class LogConfigUtility
    {
        public const string SchemaNamespace = "http://tempuri.org/LogConfig.xsd";

        /// <summary>
        /// Serializes as type T rather than as o's runtime type; indented adds line breaks and
        /// indentation.
        /// </summary>
        public static string Serialize<T>(object o, bool indented)
        {
            StringWriter sw = new StringWriter();
            XmlTextWriter xmlWriter = new XmlTextWriter(sw);
            if (indented)
                xmlWriter.Formatting = Formatting.Indented;
            else
                xmlWriter.Formatting = Formatting.None;
            XmlSerializer ser = new XmlSerializer(typeof(T));
            ser.Serialize(xmlWriter, o);
            return sw.ToString();
        }

        /// <summary>
        /// Throws when the text does not match T's XML mapping.
        /// </summary>
        public static T Deserialize<T>(string objectXml)
        {
            StringReader reader = new StringReader(objectXml);
            XmlSerializer ser = new XmlSerializer(typeof(T));
            T result = (T)ser.Deserialize(reader);
            reader.Close();
            return result;
        }

        public static T DeserializeFile<T>(string path)
        {
            string text = File.ReadAllText(path);
            return Deserialize<T>(text);
        }
    }
}
