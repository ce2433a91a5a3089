/*
 * Document reference that also records the owning project's name and id, written both as XML
 * attributes and as data-contract members next to the inherited reference data.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.Components
{
	[Serializable]
	[DataContract]
	public class ProjectDocumentReference<T> : DocumentReference<T> where T : IIdentifiable
	{
		#region Properties

		[XmlAttribute]
		[DataMember]
		public string ProjectName { get; set; }

		[XmlAttribute]
		[DataMember]
		public Guid ProjectId { get; set; }

		#endregion
	}
}
