/*
 * Defines a test document category that is left out of caching, together with its builder. The
 * static constructor adds the category name to GlobalConstants.ExcludeFromCache. That happens
 * before the first instance is created or a static member is touched. Reading the constant alone
 * does not trigger it. The builder reports only the document's data source as a reference, and it
 * always returns a single default attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.DAL;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = ExcludeFromCacheTestDocument_DocumentCategory, 
        TypeForSerialization = typeof(ExcludeFromCacheTestDocument), DocumentBuilder = typeof(ExcludeFromCacheTestDocumentBuilder))]
    public class ExcludeFromCacheTestDocument : TestDocument
    {
        public const string ExcludeFromCacheTestDocument_DocumentCategory = "ExcludeFromCacheTestDocument";

        static ExcludeFromCacheTestDocument()
        {
            GlobalConstants.ExcludeFromCache.Add(ExcludeFromCacheTestDocument_DocumentCategory);
        }

        /// <summary>
        /// The parameterless constructor gives each instance a fresh Guid and a fixed placeholder
        /// name.
        /// </summary>
        public ExcludeFromCacheTestDocument() : this(Guid.NewGuid(), "ExcludeFromCacheTestDocument Name") { }

        public ExcludeFromCacheTestDocument(string name) : this(Guid.NewGuid(), name) { }

        public ExcludeFromCacheTestDocument(Guid id, string name) : base(id, name) { }
    }

    public class ExcludeFromCacheTestDocumentBuilder : TestDocumentBuilder
    {
        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(TestDocument document, IDocumentStorage storage, StorageContext context)
        {
            // Without a data source, the document reports no references at all.
            if (document.DataSource != null)
            {
                return new[] { new DocumentReferenceInfo(document.DataSource) };
            }

            return Enumerable.Empty<DocumentReferenceInfo>();
        }

        protected override List<DocumentAttribute> InternalGetAttributes(TestDocument typedDocument)
        {
            return new List<DocumentAttribute>{ new DocumentAttribute() };
        }
    }
}
