using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Torrozo.UI.RecipeEditor.Core
{
    /// <summary>
    /// Serializer that handles methods to serialize and deserialize
    /// XML to objects.
    /// </summary>
    public class CustomXmlSerializer
    {
        /// <summary>
        /// Serializes an object into the file path specified using XML.
        /// </summary>
        /// <typeparam name="T">Type of the object to be serialized to a file path.</typeparam>
        /// <param name="t">Object to be serialized.</param>
        /// <param name="fileName">File path where the file is to be serialized.</param>
        public static void Serialize<T>(T t, string fileName)
        {
            // FileMode.Create truncates an existing file.
            using (FileStream writer = new FileStream(fileName, FileMode.Create))
            using (XmlWriter xmlWriter = XmlWriter.Create(writer))
            {
                // Uses the runtime type, so a derived object is written with its own members.
                XmlSerializer serializer = new XmlSerializer(t.GetType());
                serializer.Serialize(xmlWriter, t);
                xmlWriter.Flush();
            }
        }

        /// <summary>
        /// Serializes an object into an XML string.
        /// </summary>
        /// <typeparam name="T">Type of the object to be serialized.</typeparam>
        /// <param name="t">Object to be serialized.</param>
        /// <returns>String of Serialized XML</returns>
        public static string Serialize<T>(T t)
        {
            // Writing through a StringWriter makes the XML declaration say utf-16.
            StringBuilder sb = new StringBuilder();
            using (TextWriter writer = new StringWriter(sb))
            {
                // Built from the declared T, unlike the file overload, which uses the runtime
                // type.
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                serializer.Serialize(writer, t);
            }
            return sb.ToString();
        }


        /// <summary>
        /// Deserializes an xml objectified string into an object.
        /// </summary>
        /// <typeparam name="T">Type of object that is being extracted from the XML string.</typeparam>
        /// <param name="xmlString">XML String to be Deserialized or Objectified.</param>
        /// <returns>Returns the deserialized object.</returns>
        public static T Deserialize<T>(string xmlString)
        {
            // Whitespace-only input is rejected with ArgumentNullException as well.
            if (string.IsNullOrWhiteSpace(xmlString))
                throw new ArgumentNullException("xmlString");

            using (StringReader textWriter = new StringReader(xmlString))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                return (T)serializer.Deserialize(textWriter);
            }

        }

        public static T Deserialize<T>(Stream streamReader)
        {
            if (streamReader == null)
                throw new ArgumentNullException("streamReader");

            // Reading Length needs a seekable stream. An empty stream is rejected before any
            // parsing.
            if (streamReader.Length <= 0)
                throw new EndOfStreamException("The stream is blank");

            // XmlReader.Create leaves the stream open by default, so the caller keeps ownership of
            // it.
            using (XmlReader xmlReader = XmlReader.Create(streamReader))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                return (T)serializer.Deserialize(xmlReader);
            }
        }

        public static T Deserialize<T>(FileInfo fi)
        {
            if (fi == null)
                throw new ArgumentNullException("fi");

            if (!fi.Exists)
                throw new FileNotFoundException(fi.FullName);

            // The file handle is released once deserialization returns or throws.
            using (FileStream fs = new FileStream(fi.FullName, FileMode.Open, FileAccess.Read))
                return Deserialize<T>(fs);
        }
    }
}
