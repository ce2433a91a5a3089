/*
 * Declares contracts for documents of one category that take part in import and export. A provider
 * loads descriptors and containers from a project's document storage, reports id-to-id references,
 * and saves containers. It rewrites descriptors on the export and import sides, and runs a step
 * after import.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.ImportExport;
using IxbeDor.Insight.DataDefs.Notifications;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using WcfDataService.Code;
namespace IxbeDor.Insight.DataService.Code.ImportExport.FakeDocuments
{
    /// <summary>
    /// Minimal identity of such a document: its category string and Guid id.
    /// </summary>
    interface IFakeDocumentBase
    {
        string Category { get; }
        Guid Id { get; }
    }

    interface IFakeDocumentProvider
    {
        string DocumentCategory { get; }

        DocumentDescriptor[] LoadDescriptors(IDocumentStorage project);
        Dictionary<Guid, List<Guid>> GetRefrences(IDocumentStorage project);

        /// <summary>
        /// Gets both the selected descriptors and the full descriptor set, plus extra document ids
        /// to include.
        /// </summary>
        DocumentContainer[] LoadContainers(IDocumentStorage project, DocumentDescriptor[] descriptors, DocumentDescriptor[] allDescriptors, HashSet<Guid> additionDocumentIds);

        void SaveContainers(IDocumentStorage project, DocumentContainer[] documentContainers);

        void ReplaceExportDescritors(IDocumentStorage project, List<DocumentDescriptor> documents);
        void ReplaceImportDescritors(IDocumentStorage project, List<ExportDocument> documents);
        /// <summary>
        /// Unlike the other two Replace methods, it takes no storage and works only on the passed
        /// lists.
        /// </summary>
        void ReplaceDescritors(List<DocumentDescriptor> documents,List<ExportDocument> allDocuments);
        void AfterImport(WebServiceProvider serviceProvider, ComponentToken token);
    }
}
