using System;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.DAL
{
    /// <summary>
    /// Tells the document storage how a document type is stored: the serialization engine, its
    /// category, the builder that handles it and what else the storage needs to know about it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class DocumentSerializationAttribute : Attribute
    {
        public DocumentSerializationAttribute(DocumentSerializationEngine engine)
        {
            Engine = engine;
        }

        public DocumentSerializationEngine Engine { get; }

        public string Category { get; set; }

        /// <summary>
        /// Category the type is grouped under (e.g. for export); empty when it is its own group.
        /// </summary>
        public string GroupCategory { get; set; }

        public bool CacheInHandler { get; set; }

        public Type DocumentBuilder { get; set; }

        public Type TypeForSerialization { get; set; }

        public Type RemovalRule { get; set; }

        public EDocumentType DocumentType { get; set; }

        public bool IsSingleton { get; set; }

        public bool CanSaveData { get; set; }
    }
}
