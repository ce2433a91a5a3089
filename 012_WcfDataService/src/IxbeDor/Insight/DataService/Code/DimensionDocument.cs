/*
 * Serializable data contract describing a dimension document: its id, name, category, its items
 * and the ids of documents it depends on, each exposed as a read-write DataMember property over a
 * private field.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataService.Code
{
    [DataContract]
	public class DimensionDocument
	{
		private Guid _documentId;
		private string _documentName;
		private string _documentCategory;
		private List<DimensionItem> _items;
		/// <summary>
		/// Starts as an empty list; neither constructor sets it, so callers fill it after
		/// construction.
		/// </summary>
		private List<Guid> _dependedDocuments = new List<Guid>();

        public DimensionDocument()
	    {
	    }

	    public DimensionDocument(Guid documentId, string documentName, string documentCategory, List<DimensionItem> items)
		{
			_documentId = documentId;
			_documentName = documentName;
			_documentCategory = documentCategory;
			// The caller's list is kept by reference, so later changes to it show through Items.
			_items = items;
		}

		[DataMember]
		public Guid DocumentId
        {
			get => _documentId;
            set => _documentId = value;
        }

		[DataMember]
		public string DocumentName
        {
			get => _documentName;
            set => _documentName = value;
        }

		[DataMember]
		public string DocumentCategory
        {
			get => _documentCategory;
            set => _documentCategory = value;
        }

		[DataMember]
		public List<DimensionItem> Items
        {
			get => _items;
            set => _items = value;
        }

		[DataMember]
		public List<Guid> DependedDocuments
        {
			get => _dependedDocuments;
            set => _dependedDocuments = value;
        }
	}
}
