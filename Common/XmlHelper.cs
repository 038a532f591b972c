/*
 * Converts objects to XML text and back with XmlSerializer. Serialize writes a bare element
 * without a declaration or namespace attributes, and Deserialize turns read failures into an
 * exception that keeps the text.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Leap.Timesheet.Common
{
	public static class XmlHelper
	{
		public static string Serialize<T>(T obj)
		{
			var namespaces = new XmlSerializerNamespaces();
			// Registering the empty prefix with an empty namespace stops the serializer adding the
			// xsi and xsd namespace attributes to the root.
			namespaces.Add(string.Empty, string.Empty);
			var builder = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(builder, new XmlWriterSettings { OmitXmlDeclaration = true }))
			{
				new XmlSerializer(typeof(T)).Serialize(writer, obj, namespaces);
			}
			return builder.ToString();
		}

		/// <summary>
		/// Throws XmlDeserializationException, holding the text, when it is not a T.
		/// </summary>
		public static T Deserialize<T>(string xml)
		{
			try
			{
				using (var reader = new StringReader(xml))
				{
					return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
				}
			}
			catch (Exception ex) when (ex is InvalidOperationException || ex is XmlException || ex is ArgumentNullException)
			{
				// A null xml reaches here through StringReader's ArgumentNullException, leaving
				// Buffer null; errors from File.ReadAllText in GetXmlConfiguration are not
				// wrapped.
				throw new XmlDeserializationException("Unable to read " + typeof(T).Name + " from XML.", xml, ex);
			}
		}

		public static T GetXmlConfiguration<T>(string path)
		{
			return Deserialize<T>(File.ReadAllText(path));
		}
	}

	public class XmlDeserializationException : Exception
	{
		private readonly string _buffer;

		public XmlDeserializationException(string message, string buffer, Exception innerException)
			: base(message, innerException)
		{
			_buffer = buffer;
		}

		/// <summary>
		/// The text that could not be read.
		/// </summary>
		public string Buffer
		{
			get { return _buffer; }
		}
	}
}
