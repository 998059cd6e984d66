using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace com.bratanix {
	/// <summary>
	/// XML serialization of the myDATA documents, with the N1 prefix for the income
	/// classification namespace.
	/// </summary>
	public static class Xml {
		public static string ObjectToXml(object o) {
			using StringWriterWithEncoding stringwriter = new(Encoding.UTF8);
			XmlWriterSettings xws = new () {
				OmitXmlDeclaration = false,
				Indent = true,
				Encoding = Encoding.UTF8
			};
			XmlSerializerNamespaces namespaces = new();
			namespaces.Add("N1", "https://www.aade.gr/myDATA/incomeClassificaton/v1.0");
			namespaces.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
			using XmlWriter writer = XmlWriter.Create(stringwriter, xws);
			XmlSerializer serializer = new(o.GetType());
			serializer.Serialize(writer, o, namespaces);
			return stringwriter.ToString();
		}

		public static T XmlToObject<T>(string xml) {
			XmlSerializer serializer = new(typeof(T));
			using StringReader reader = new(xml);
			return (T)serializer.Deserialize(reader);
		}
	}
}
