/*
 * Carries a file preview between layers. It holds the raw preview text, a table of cell strings, a
 * row count, smart-load progress, the parsing template, header and footer records, and sample
 * records that can be counted by record name.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor {
	[DataContract]
	public class PreviewTemplateDS {
		[DataMember] public string FilePreviewText;
		[DataMember] public string[][] FilePreviewTable;
		[DataMember] public int RowCount;
		[DataMember] public int SmartLoadedPercent;
		[DataMember] public bool IsSmartPreviewLoaded;
		[DataMember] public ParsingTemplateDS Template;

		[DataMember]
		public ParsedRecord Header {
			get { return _header; }
			set { _header = value; }
		}

		[DataMember]
		public ParsedRecord Footer {
			get { return _footer; }
			set { _footer = value; }
		}

		/// <summary>
		/// Header and Footer start as empty ParsedRecord objects rather than null, so readers get
		/// an object until another one is assigned.
		/// </summary>
		private ParsedRecord _header = new ParsedRecord();
		private ParsedRecord _footer = new ParsedRecord();

		[DataMember]
		public List<ParsedRecord> RecordSamples = new List<ParsedRecord>();
		/// <summary>
		/// This field has no DataMember attribute, so data contract serialization leaves
		/// ParsingErrors out.
		/// </summary>
		public List<string> ParsingErrors = new List<string>();

		public void Add(ParsedRecord sampleRecord) {
			RecordSamples.Add(sampleRecord);
		}

		/// <summary>
		/// Scans every sample and counts those whose Record equals recordName using ordinal string
		/// equality. For example, samples named H, D, D give Count("D") == 2. A null name counts
		/// the samples whose Record is null.
		/// </summary>
		public int Count(string recordName) {
			int cnt = 0;
			foreach (var r in RecordSamples) if (r.Record == recordName) cnt++;
			return cnt;
		}
	}
}
