/*
 * Plain serialized triple naming a record by Guid, a group and a field id, with no logic of its
 * own.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
	[DataContract]
	public class RecordFieldTemplate
	{
		#region Properties

		[DataMember]
		public Guid RecordId { get; set; }

		[DataMember]
		public string Group { get; set; }

		[DataMember]
		public string FieldId { get; set; }

		#endregion
	}
}
