/*
 * Record series that also names a translation table document and one of its attributes, both shown
 * in the property grid's Data category. It implements ITTSeries, so code can handle it through
 * that interface.
 */
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
	[DataContract]
	public class TTRecordSeries : RecordSeries, ITTSeries
	{
		#region Properties

		[DataMember]
		[DisplayName("Translation table")]
		[Category("Data")]
		public DocumentReference<TranslationTable> TranslationTable { get; set; }

		[DataMember]
		[DisplayName("Translation table attribute")]
		[Category("Data")]
		public string TTAttributeName { get; set; }

		#endregion
	}
}
