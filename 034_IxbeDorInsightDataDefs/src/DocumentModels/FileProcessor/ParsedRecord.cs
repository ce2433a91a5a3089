using System;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor {
	/// <summary>
	/// Restriction for serialization compatibility
	/// Allowed types should be primitive, predefined (string, datetime, .net systems) and class members must contain
	///     public contructor without attributes (so serializer can allocate it) or derived from previous statements
	/// </summary>
	[DataContract]
	public sealed class ParsedRecord {
		private string _text;

		/// <summary>
		/// Readonly, so after construction it is set only through the constructor or by a
		/// serializer.
		/// </summary>
		[XmlElement, DataMember] public readonly string Record;

		[DataMember, XmlAttribute] public int RowIndex;

		[DataMember, XmlAttribute] public int RowCount;

		[DataMember, XmlAttribute]
		public int RecordId = -1;
		[DataMember, XmlAttribute]
		public int ParentId = -1;


		[XmlElement, DataMember] public string[] Values;

		public ParsedRecord(string record, string[] values, int index, int count, string text) {
			this.Record = record;
			this.Values = values;
			this.RowIndex = index;
			this.RowCount = count;
			// An empty text is stored as null, so Text builds its value from Values instead.
			this._text = string.IsNullOrEmpty(text) ? null : text;
		}

		public ParsedRecord() {
			Record = null;
		}

		/// <summary>
		/// Builds the text once from Values and caches it, so later changes to Values are not
		/// reflected. For values a, null and "b&lt;tab&gt;c" the result is "a", "" and "b c" joined
		/// by tabs, since a tab inside a value becomes a space to keep columns apart.
		/// </summary>
		[DataMember, XmlAttribute]
		public string Text {
			get {
				if (_text != null) return _text;
				else if (Values == null || Values.Length == 0) return "";
				else {
					var sb = new StringBuilder(Values.Length * 20);
					for (int i = 0; i < Values.Length; i++) {
						if (i > 0) sb.Append('\t');
						string s = Values[i];
						sb.Append(s == null ? "" : s.IndexOf('\t') < 0 ? s : s.Replace('\t', ' '));
					}
					return _text = sb.ToString();
				}
			}
			set { _text = value; }
		}
	}
}
