/*
 * A StringWriter whose Encoding property reports the encoding given to its constructor instead of
 * UTF-16.
 */
using System.Text;
using System.Xml.Serialization;

namespace com.bratanix {
	class StringWriterWithEncoding : System.IO.StringWriter {
		private readonly Encoding _Encoding;
		public override Encoding Encoding {
			get => _Encoding;
		}
		public StringWriterWithEncoding(Encoding encoding) {
			this._Encoding = encoding;
		}
	}
}
