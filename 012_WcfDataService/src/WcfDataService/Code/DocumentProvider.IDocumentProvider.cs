using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components.ServiceInterface;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace WcfDataService.Code
{
    /// <summary>
    /// The project documents as an IDocumentProvider (HtmlDataService picks it or the tenant admin
    /// provider by category); the user given is the session's, so the token's forms serve.
    /// </summary>
    public partial class DocumentProvider : IDocumentProvider
    {
        SaveDocumentResponce IDocumentProvider.SaveDocument(ComponentToken token, IIdentifiable document, User user, string tenantId)
        {
            var repository = GetRepository(token);
            repository.SaveDocument(document, user);
            OnDocumentChanged(token, EOperationType.Update, new[] { document }, null);
            var changed = new List<BaseDefinition>();
            if (document is BaseDefinition definition)
            {
                changed.Add(definition);
            }
            DocumentDescriptor descriptor;
            return new SaveDocumentResponce(
                repository.TryGetDescriptor(document.Id, out descriptor) ? descriptor.LastChangedTime : DateTime.Now, changed);
        }

        void IDocumentProvider.RenameDocument(ComponentToken token, DocumentDescriptor document, User user)
        {
            RenameDocument(token, document);
        }

        /// <summary>
        /// A document other documents still use is not deleted (DocumentDeletingFault), as the
        /// storage provider does.
        /// </summary>
        void IDocumentProvider.DeleteDocument(ComponentToken token, Guid documentId, User user)
        {
            DeleteDocument(token, documentId, true);
        }

        DocumentBase[] IDocumentProvider.LoadDocumentsByCategory(ComponentToken token, string[] documentCategories, User user)
        {
            return LoadDocumentsByCategory(token, documentCategories);
        }

        DocumentDescriptor[] IDocumentProvider.LoadAllDescriptors(ComponentToken token, string[] documentCategories, User user)
        {
            return LoadAllDescriptors(token, documentCategories);
        }

        DocumentBase IDocumentProvider.LoadDocument(ComponentToken token, Guid documentId, string documentName, string[] documentCategory, User user)
        {
            return LoadDocument(token, documentId, documentName, documentCategory);
        }

        IIdentifiable IDocumentProvider.LoadIdentifiable(ComponentToken token, Guid documentId, string documentName, User user)
        {
            return GetRepository(token).LoadDocument(documentId, documentName);
        }

        DocumentDescriptor IDocumentProvider.GetDescriptor(ComponentToken token, Guid documentId)
        {
            return GetRepository(token).GetDescriptor(documentId);
        }

        /// <summary>
        /// The newer callers' form: the context's settings go to the storage's check as its
        /// addition parameters (no connection: the storage takes the project's data source).
        /// </summary>
        public CheckResponse CheckDocumentBeforeSave(ComponentToken token, IIdentifiable newDocument, StorageContext context)
        {
            return CheckDocumentBeforeSave(token, newDocument, new CheckDocumentAdditionParameters
            {
                OldDoc = context.OldDoc,
                Information = context.Information,
                IndexCollection = context.IndexCollection,
                Tables = context.Tables,
                OldId = context.OldId,
                NewId = context.NewId,
                ChangeDimensionIdOldDocuments = context.ChangeDimensionIdOldDocuments?.ToDictionary(pair => pair.Key, pair => (IIdentifiable)pair.Value)
            });
        }
    }
}
