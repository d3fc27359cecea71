using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace EllaVanLib
{
    /// <summary>
    /// Reads and writes objects as XML text and XML files.
    /// </summary>
    public static class XmlUtility
    {
        public static string ReadFromFile(string fileName)
        {
            return File.ReadAllText(fileName);
        }

        /// <summary>
        /// Writes the text as UTF-8, creating the file's folder first when it does not exist.
        /// </summary>
        public static void WriteToFile(string xml, string fileName)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(fileName));
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            File.WriteAllText(fileName, xml, Encoding.UTF8);
        }

        public static T XmlStr2Obj<T>(string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        public static string Obj2XmlStr(object obj)
        {
            using (StringWriter writer = new StringWriter(System.Globalization.CultureInfo.InvariantCulture))
            {
                new XmlSerializer(obj.GetType()).Serialize(writer, obj);
                return writer.ToString();
            }
        }
    }
}
