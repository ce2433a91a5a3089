using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// A document a step works on, by id and name, with the document's category ("Record",
    /// "Metric", ... or "Folder" for a folder of documents) stored beside them.
    /// </summary>
    [DataContract]
    [Serializable]
    public class DocumentReferenceCategory : DocumentReferenceBase
    {
        private string _category;

        [DataMember, XmlAttribute("Category")]
        public string DocumentCategory
        {
            get { return _category; }
            set { _category = value; }
        }

        public override string Category => _category ?? base.Category;

        public override Type DocumentType => Document?.GetType();

        protected override DocumentReferenceBase InternalClone()
        {
            return new DocumentReferenceCategory { Id = Id, Name = Name, DocumentCategory = DocumentCategory };
        }
    }
}
