/*
 * Data contract carrying one DimensionItem together with a list of document ids and a list of
 * property names; both lists start empty rather than null on a new instance, and every member can
 * be replaced through its setter.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataService.Code
{
    [DataContract]

	public class DimensionDocumentChanges
	{
		private List<Guid> _documentsId = new List<Guid>();
		private DimensionItem _data;
		private List<string> _propertyNames = new List<string>();

		[DataMember]
		public List<Guid> DocumentsId
		{
			get => _documentsId;
            set => _documentsId = value;
        }

		[DataMember]
		public DimensionItem Data
		{
			get => _data;
            set => _data = value;
        }

		[DataMember]
		public List<string> PropertyNames
		{
			get => _propertyNames;
            set => _propertyNames = value;
        }
    }
}
