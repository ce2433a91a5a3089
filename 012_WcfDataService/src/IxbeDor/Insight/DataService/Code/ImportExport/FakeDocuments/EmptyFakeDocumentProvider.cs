/*
 * Provider that contributes no documents and instead removes one category from descriptor lists.
 * Register methods install it in place of a real provider when the user lacks a right or the
 * database lacks tables. Its loaders return empty arrays, saving and AfterImport do nothing, and
 * each Replace method deletes entries whose category equals ExcludeCategory.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.ImportExport;
using IxbeDor.Insight.DataService.Code.ImportExport;
using IxbeDor.Insight.DataService.Code.ImportExport.FakeDocuments;
using System;
using System.Collections.Generic;
using WcfDataService.Code;

namespace IxbeDor.Insight.DataService.Code.ImportExport.FakeDocuments
{
    class EmptyFakeDocumentProvider : IFakeDocumentProvider
    {
        public String DocumentCategory { get; set; }

        public String ExcludeCategory { get; set; }

        public EmptyFakeDocumentProvider(String documentCategory, String excludeCategory = null)
        {
            DocumentCategory = documentCategory;
            // With no exclude category it hides its own category. AllTestCasesDocumentProvider
            // passes "TestCase" so that the real test case documents are hidden too.
            ExcludeCategory = excludeCategory ?? documentCategory;
        }

        public Dictionary<Guid, List<Guid>> GetRefrences(IDocumentStorage project)
        {
            return new Dictionary<Guid, List<Guid>>();
        }

        /// <summary>
        /// Loads nothing and leaves additionDocumentIds untouched, so no extra documents are pulled
        /// in for this category.
        /// </summary>
        public DocumentContainer[] LoadContainers(IDocumentStorage project, DocumentDescriptor[] descriptors, DocumentDescriptor[] allDescriptors, HashSet<Guid> additionDocumentIds)
        {
            return new DocumentContainer[0];
        }

        public DocumentDescriptor[] LoadDescriptors(IDocumentStorage project)
        {
            return new DocumentDescriptor[0];
        }

        public void ReplaceDescritors(List<DocumentDescriptor> documents, List<ExportDocument> allDocuments)
        {
            // documents may be null and is then skipped, but allDocuments is used without a null
            // check.
            documents?.RemoveAll(d => d.Category == ExcludeCategory);
            allDocuments.RemoveAll(d => d.Descriptor.Category == ExcludeCategory);
        }

        public void ReplaceExportDescritors(IDocumentStorage project, List<DocumentDescriptor> documents)
        {
            documents.RemoveAll(d => d.Category == ExcludeCategory);
        }

        public void ReplaceImportDescritors(IDocumentStorage project, List<ExportDocument> documents)
        {
            documents.RemoveAll(d => d.Descriptor.Category == ExcludeCategory);
        }

        /// <summary>
        /// Imported containers routed to this provider are discarded without error.
        /// </summary>
        public void SaveContainers(IDocumentStorage project, DocumentContainer[] documentContainers)
        {

        }

        public void AfterImport(WebServiceProvider serviceProvider, ComponentToken token)
        {
        }
    }
}
