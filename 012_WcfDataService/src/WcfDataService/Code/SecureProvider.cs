/*
 * Enforces document security for the data service: per-document and per-type rights checks,
 * license action permissions, and a license cap on the number of data sources. The checks throw
 * FaultException, or IxbedorSecurityException for write access, rather than returning false. The
 * exception is DocumentAccessGranted, which both CheckDocumentAccess overloads call and turn into
 * a fault. Licenses come from the LoginService of the WebServiceProvider passed in. When no
 * storage is given, the provider's repository for the token is used.
 */
using IxbeDor.Insight.Common;
using System;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.LicenseManagement;
using Ixbedor.Insight.DocumentServiceClient;
using System.ServiceModel;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using System.Linq;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Reports;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.Common.Exceptions;

namespace WcfDataService.Code
{
    internal class SecureProvider
    {
        private readonly WebServiceProvider _serviceProvider;

        internal SecureProvider(WebServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Only views, report schedules, and descriptors whose category is View or Report are
        /// checked; any other document passes. The user is refused if read-only on the whole
        /// project, or read-only for this document id and owner.
        /// </summary>
        internal void CheckWriteAccess(ComponentToken token, Guid documentId, string ownerId, object document, User currentUser)
        {
            if ((document is ViewComponent)
                || (document is ReportSchedule)
                || (document is DocumentDescriptor descriptor && (descriptor.Category == "View" || descriptor.Category == "Report")))
            {
                if (AccessRightsHelper.IsReadOnly(currentUser.GetRight(token.ProjectId)) || currentUser.IsReadOnly(token.ProjectId, documentId, ownerId))
                {
                    throw new IxbedorSecurityException("You do not have sufficient rights");
                }
            }
        }

        /// <summary>
        /// Gets the current user's license, for tenantId when given, and requires the editor action
        /// that matches the document type: Data, View or Source. Other document types get no
        /// license check. Source documents are also counted against the license's data-source
        /// limit.
        /// </summary>
        internal void CheckPermissions(ComponentToken token, IDocumentStorage storage, IIdentifiable document, string tenantId = null)
        {
            InsightLicense license = _serviceProvider.LoginService.GetLicense(_serviceProvider.GetCurrentUser(token, false), tenantId);                            
            DocumentHandler.DocumentAccessInfo info = DocumentHandler.GetAccessInfo(document.GetType());
            
            switch (info.DocumentType)
            {
                case EDocumentType.Data:
                    license.CheckActionPermissionStatus(ActionCategory.DataEditor);
                    return;
                case EDocumentType.View:
                    license.CheckActionPermissionStatus(ActionCategory.ViewEditor);
                    return;
                case EDocumentType.Source:
                    license.CheckActionPermissionStatus(ActionCategory.DataSourceEditor);
                    CheckDataSourceCount(token, storage, info, license, document);
                    return;
            }            
        }

        /// <summary>
        /// Takes the category from the type's access info, so documents of categories in
        /// GlobalConstants.SkipCheck pass without a rights lookup. Otherwise a refused right
        /// becomes a DocumentAccessFault whose message names the document.
        /// </summary>
        internal void CheckDocumentAccess(ComponentToken token, User user, DocumentBase document, ERight requestedRight, bool change, IDocumentStorage storage = null, StorageContext context = null)
        {            
            DocumentHandler.DocumentAccessInfo info = DocumentHandler.GetAccessInfo(document.GetType());
            
            if (CanSkipCheck(info.GetCategory()))
            {
                return;
            }

            if (!DocumentAccessGranted(token, user, document, requestedRight, change, storage, context))
            {
                throw CreateDocumentAccessException(new DocumentAccessFault(requestedRight, document));
            }
        }

        /// <summary>
        /// Same as the DocumentBase overload, but reads the category straight from the descriptor
        /// and passes no StorageContext.
        /// </summary>
        internal void CheckDocumentAccess(ComponentToken token, User user, DocumentDescriptor document, ERight requestedRight, bool change, IDocumentStorage storage = null)
        {
            if (CanSkipCheck(document.Category))
            {
                return;
            }

            if (!DocumentAccessGranted(token, user, document, requestedRight, change, storage))
            {
                throw CreateDocumentAccessException(new DocumentAccessFault(requestedRight, document));
            }
        }

        /// <summary>
        /// Checks the right on the document type rather than on one document. The type's
        /// GroupCategory is looked up in the user's rights, or the type name when GroupCategory is
        /// empty. CheckRight(false) is the full-rights test used for changes, so a read-only right
        /// to the type is refused; the fault carries ERight.ViewOnly.
        /// </summary>
        internal void CheckDocumentTypeAccess(User user, DocumentBase document)
        {
            if (user == null) { throw new ArgumentNullException(nameof(user)); }
            if (document == null) { throw new ArgumentNullException(nameof(document)); }

            DocumentHandler.DocumentAccessInfo info = DocumentHandler.GetAccessInfo(document.GetType());
            if (CanSkipCheck(info.GetCategory()))
            {
                return;
            }

            string groupCategory = string.IsNullOrEmpty(info.GroupCategory) ? info.Type.Name : info.GroupCategory;
            if (!AccessRightsHelper.CheckRight(user.GetRight(groupCategory), false))
            {
                DocumentAccessFault fault = new DocumentAccessFault(ERight.ViewOnly, document);
                string message = $"You do not have sufficient rights to document type '{groupCategory}'";
                throw new FaultException<DocumentAccessFault>(fault, message);
            }
        }

        private bool CanSkipCheck(string category)
        {
            return GlobalConstants.SkipCheck.Contains(category);
        }

        /// <summary>
        /// Builds the message from the fault's document name, id and category, so callers only
        /// construct the DocumentAccessFault.
        /// </summary>
        private static FaultException<DocumentAccessFault> CreateDocumentAccessException(DocumentAccessFault fault)
        {
            string message = $"You do not have sufficient rights to access document '{fault.DocumentName}' (Id: {fault.DocumentId}, Category: {fault.DocumentCategory})";
            return new FaultException<DocumentAccessFault>(fault, message);
        }

        /// <summary>
        /// Returns whether the user holds the requested right on the document; it throws only for
        /// null arguments or an unsupported requested right. Four configuration categories are
        /// granted before storage or owner are looked up.
        /// </summary>
        internal bool DocumentAccessGranted(ComponentToken token, User user, IIdentifiable document, ERight requestedRight, bool change, IDocumentStorage storage = null, StorageContext context = null)
        {
            if (token == null) { throw new ArgumentNullException(nameof(token)); }
            if (user == null) { throw new ArgumentNullException(nameof(user)); }
            if (document == null) { throw new ArgumentNullException(nameof(document)); }

            Guid docId = document.Id;
            string docCat = DocumentHandler.GetCategory(document);
            if (docCat == "TitleColors" ||
                docCat == "SolutionConfigDocument" ||
                docCat == "Company.ConfigurationSettings" ||
                docCat == "ProjectSettings")
            {
                return true;
            }

            // Without a caller's storage, the repository for the token is fetched here.
            if (storage == null)
            {
                storage = _serviceProvider.DocumentProvider.GetRepository(token);
            }

            string docOwner;

            // For a change, the owner comes from what is already stored: first the old document in
            // the context, then the stored descriptor. Only when neither exists is the incoming
            // document's own owner used. Rights for a change therefore follow the saved owner
            // rather than an owner id sent with the change.
            if (change)
            {
                if (context?.OldDocument != null)
                {
                    docOwner = context.OldDocument.OwnerId;
                }
                else if (storage.TryGetDescriptor(docId, out DocumentDescriptor descriptor, document.Name))
                {
                    docOwner = descriptor.OwnerId;
                }
                else
                {
                    docOwner = document.OwnerId;
                }
            }
            else
            {
                docOwner = document.OwnerId;
            }

            // Documents of these categories take rights from their parent document, so the parent
            // id replaces the document id in the rights lookup.
            if (docCat == "DataSourceTable" || docCat == "MetricStandard")
            {
                docId = document.ParentId;
            }

            // A user with no right for this project, document and owner is treated as ERight.None.
            ERight userRight = user.GetRight(token.ProjectId, docId, docOwner) ?? ERight.None;
            // View (and ViewOnly) is granted to any right, full or read-only; Develop (and Write,
            // a change) only to full rights, so a read-only user cannot change documents. Any
            // other requested right throws.
            switch (requestedRight)
            {
                case ERight.View:
                case ERight.ViewOnly:
                    return userRight.CheckRight();
                case ERight.Develop:
                case ERight.Write:
                    return userRight.CheckRight(false);
                default:
                    throw new ArgumentOutOfRangeException(nameof(requestedRight));
            }
        }

        /// <summary>
        /// Deleting a data source requires the DataSourceRefresh action in the current user's
        /// license, looked up without a tenant; other documents pass unchecked.
        /// </summary>
        internal void CheckDeleteDataSource(ComponentToken token, IDocumentStorage storage, IIdentifiable document)
        {
            if (document is DataSource)
            {
                InsightLicense license = _serviceProvider.LoginService.GetLicense(_serviceProvider.GetCurrentUser(token, false), null);
                license.CheckActionPermissionStatus(ActionCategory.DataSourceRefresh);
            }
        }

        /// <summary>
        /// Counts data sources against the license when a new DataSource is saved. The count is
        /// skipped for a limit of zero or less, a document that is not a DataSource, or one already
        /// in storage.
        /// </summary>
        private void CheckDataSourceCount(ComponentToken token, IDocumentStorage storage, DocumentHandler.DocumentAccessInfo info, InsightLicense license, IIdentifiable document)
        {
            if (license.MaximumDataSources <= 0)
            {
                return;
            }

            if (!(document is DataSource dataSource))
            {
                return;
            }

            if (storage.IsDocumentExists(document.Id, document.Name, info.Category))
            {
                return;
            }

            // The solution configuration's own data source is left out of the count, and the new
            // source is appended so the total includes it.
            SolutionConfiguration solutionConfiguration = storage.LoadOrCreateDocument<SolutionConfiguration>();
            Guid? dataDbSourceId = solutionConfiguration?.DataSource?.Id;
            // Sources are grouped by database type. All Excel-file sources together count as one,
            // all delimited-text sources as one, and every other source counts singly. Example:
            // two Excel files, one delimited text file and three sources of another type, plus a
            // new one of that type, give 1 + 1 + 4 = 6, which exceeds a limit of 5.
            int count = storage
                .GetAllDocuments<DataSource>()
                .Where(s => s.Id != dataDbSourceId)
                .Append(dataSource)
                .GroupBy(s => s.Connection.DatabaseType)                
                .Sum(g => IsCountedDataSource(g.Key) ? 1 : g.Count());

            // Only a count above the limit fails, so reaching exactly MaximumDataSources is
            // allowed.
            if (count > license.MaximumDataSources)
            {
                string message = $"You exceeded the maximum number of licenses data sources – {license.MaximumDataSources}. Please contact your administrator.";
                throw new FaultException<LicenseException>(new LicenseException(message), message);
            }
        }

        private static bool IsCountedDataSource(EDatabaseType databaseType) =>
            databaseType == EDatabaseType.FileExcel || databaseType == EDatabaseType.FileTextDelimited;        
    }

}
