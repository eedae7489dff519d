/*
 * Wraps XmlSerializer for turning objects into XML strings and back, and BinaryFormatter for
 * turning exceptions into Base64 text and back. A null object serializes to an empty string, and
 * blank text deserializes to null. Overloads that take a serializer let callers reuse one instance
 * instead of building one per call.
 */
using System;

namespace IXVARO.Eda.Util {
	public static class SerializationHelper {
		public static string Serialize<T>(T obj) where T : class, new()
		{
			return Serialize<T>(obj, new System.Xml.Serialization.XmlSerializer(typeof(T)));
		}

		public static string Serialize<T>(T obj, System.Xml.Serialization.XmlSerializer serializer) where T : class, new()
		{
			if (obj == null)
				return string.Empty;
			// A StringWriter produces UTF-16 text, so the XML declaration written here names
			// utf-16.
			using (var writer = new System.IO.StringWriter())
			{
				serializer.Serialize(writer, obj);
				return writer.ToString();
			}
		}

		public static string SerializeOmitDeclaration<T>(T obj, System.Xml.Serialization.XmlSerializer serializer) where T : class, new()
		{
			if (obj == null)
				return string.Empty;
			// An empty namespace list stops the xsi and xsd attributes from being added to the
			// root element.
			var ns = new System.Xml.Serialization.XmlSerializerNamespaces(new[] { System.Xml.XmlQualifiedName.Empty });
			var settings = new System.Xml.XmlWriterSettings() { Indent = true, OmitXmlDeclaration = true };
			using (var writer = new System.IO.StringWriter())
			using (var xmlWriter = System.Xml.XmlWriter.Create(writer, settings))
			{
				serializer.Serialize(xmlWriter, obj, ns);
				// The XmlWriter buffers output, so it must be flushed before the StringWriter's
				// text is read.
				xmlWriter.Flush();
				return writer.ToString();
			}
		}

		public static T Deserialize<T>(string serialized, bool checkCharacters = true) where T : class, new()
		{
			return Deserialize<T>(serialized, new System.Xml.Serialization.XmlSerializer(typeof(T)), checkCharacters);
		}

		/// <summary>
		/// For performance reason, the caller can supply their own serializer reader., but not required.
		/// </summary>
		public static T Deserialize<T>(string serialized, System.Xml.Serialization.XmlSerializer deserializer, bool checkCharacters = true) where T : class, new()
		{
			// Null, empty or whitespace-only input returns null rather than throwing.
			if (string.IsNullOrWhiteSpace(serialized))
				return null;

			T result;
			var sReader = new System.IO.StringReader(serialized);
			var settings = new System.Xml.XmlReaderSettings();
			// Passing false relaxes the reader's check for characters outside the XML range,
			// letting such content through instead of failing the parse.
			settings.CheckCharacters = checkCharacters;
			using (var reader = System.Xml.XmlReader.Create(sReader, settings))
			{
				result = (T)deserializer.Deserialize(reader);
			}
			return result;
		}

		/// <summary>
		/// The exception's whole object graph goes through BinaryFormatter, so it must be
		/// serializable.
		/// </summary>
		public static string SerializeExceptionToBase64(Exception ex) {
			using (System.IO.MemoryStream memory = new System.IO.MemoryStream()) {
				System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				formatter.Serialize(memory, ex);
				return Convert.ToBase64String(memory.ToArray());
			}
		}

		public static Exception DeSerializeExceptionFromBase64(string base64) {
			using (System.IO.MemoryStream serialized = new System.IO.MemoryStream(Convert.FromBase64String(base64))) {
				System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				// Returns null when the decoded payload is not an Exception.
				return formatter.Deserialize(serialized) as Exception;
			}
		}
	}
}
