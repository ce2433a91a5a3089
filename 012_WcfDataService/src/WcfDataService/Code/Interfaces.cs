/*
 * Declares two contracts. The first is a cache of values of any type keyed by Guid, with plain and
 * Try-pattern lookups. The second is a document provider that saves, renames, deletes and loads
 * documents and their descriptors. Every provider call takes a ComponentToken, and most also take
 * the acting User. Loads can be narrowed by arrays of document category names.
 */
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using System;

namespace WcfDataService.Code
{
    public interface ICache<T>
    {
        void Add(Guid id, T value);

        void Remove(Guid id);

        T GetValue(Guid id);

        /// <summary>
        /// Try-pattern lookup: the bool return reports success and value carries the result.
        /// </summary>
        bool TryGetValue(Guid id, out T value);

        T Extract(Guid id);

        bool TryExtract(Guid id, out T value);

        void Update(Guid id, T importResult);
    }

    public interface IDocumentProvider
    {
        SaveDocumentResponce SaveDocument(ComponentToken token, IIdentifiable document, User user, string tenantId = null);

        void RenameDocument(ComponentToken token, DocumentDescriptor document, User user);

        void DeleteDocument(ComponentToken token, Guid documentId, User user);

        DocumentBase[] LoadDocumentsByCategory(ComponentToken token, string[] documentCategories, User user);

        DocumentDescriptor[] LoadAllDescriptors(ComponentToken token, string[] documentCategories, User user);

        DocumentBase LoadDocument(ComponentToken token, Guid documentId, string documentName, string[] documentCategory, User user);

        /// <summary>
        /// Unlike LoadDocument, this takes no User and reports success through its return value,
        /// handing the document back in the out parameter.
        /// </summary>
        bool TryLoadDocument(ComponentToken token, Guid documentId, string documentName, string[] documentCategory, out DocumentBase document);

        IIdentifiable LoadIdentifiable(ComponentToken token, Guid documentId, string documentName, User user);

        DocumentDescriptor GetDescriptor(ComponentToken token, Guid documentId);
    }
}
