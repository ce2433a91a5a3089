/*
 * Exposes the service's document operations: loading, saving, renaming, copying and deleting
 * documents, building a folder/view menu tree, resolving data source tables, and driving project
 * import and export. Most public methods first call `_serviceProvider.CheckStatus` with the token
 * and, depending on the overload, an optional tenant id, categories, an operation type and the
 * application types allowed to call. They then hand the work to a provider. Tenant-related
 * documents go to `LoginService.TenantAdminProvider` and all others to `DocumentProvider`; the
 * choice is made by first category, by document type or by the session's application type. Import,
 * export and a few other calls go to `ImportExportProvider` or straight to `_serviceProvider`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Document;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.DataDefs.HtmlDataService;
using IxbeDor.Insight.DataDefs.ImportExport;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Tenants;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.InsightDataBaseManager;
using Ixbedor.Insight.DocumentServiceClient;
using log4net;
using WcfDataService.Code;
using WcfDataService.Code.DebugHelpers;

namespace WcfDataService
{
    public partial class HtmlDataService : IHtmlDataService
    {
        /// <summary>
        /// Builds one menu level for `folderId` and recurses into each folder found, so the result
        /// is a full tree. Recursion ends at a folder id that has no entry in `folders`.
        /// Sub-folders are added before the views of the same folder. `AddRange` enumerates the
        /// `Select` at once, so the children are built during this call and not later.
        /// </summary>
        private static IEnumerable<DynamicMenuItem> ConvertMenuItems(
            Dictionary<Guid, IGrouping<Guid, ViewComponent>> views,
            Dictionary<Guid, IGrouping<Guid, DocumentDescriptor>> folders,
            Session session, ProjectStorageHolder project,
            Guid folderId)
        {
            var menuItems = new List<DynamicMenuItem>();

            // For the root level (`Guid.Empty`), folders are looked up under a fixed Guid key
            // instead. Views are still looked up under `Guid.Empty` further down, so root views
            // and root folders use different keys.
            if (
                folders.TryGetValue(
                    folderId == Guid.Empty
                        ? new Guid("{C2A45932-6FC8-49F9-81CD-BF642F52D707}")
                        : folderId, out var group))
            {
                menuItems.AddRange(group.Select(folder =>
                {
                    var item = ConvertDynamicMenuItem(session, project, folder);
                    // This replaces the empty `Children` array set by `ConvertDynamicMenuItem`
                    // with the folder's own sub-tree, keyed by the folder's Id.
                    item.Children = ConvertMenuItems(views, folders, session, project, folder.Id).ToArray();
                    return item;
                }));
            }

            if (views.TryGetValue(folderId, out var viewDocs))
            {
                menuItems.AddRange(viewDocs.Select(component => { return ConvertDynamicMenuItem(session, project, component); }));
            }

            return menuItems;
        }

        /// <summary>
        /// `IsFolder` is true for anything that is not a `ViewComponent`, which includes the
        /// `DocumentDescriptor` folders. `DisplayName` is the item name looked up in the project's
        /// localization tables for the session user. `Children` starts as an empty array rather
        /// than null.
        /// </summary>
        private static DynamicMenuItem ConvertDynamicMenuItem(Session session, ProjectStorageHolder project,
            IIdentifiable item)
        {
            return new DynamicMenuItem
            {
                Id = item.Id,
                IsFolder = !(item is ViewComponent),
                Name = item.Name,
                DisplayName = project.LocalizationTables.GetValue(item.Name, session.User),
                ParentId = item.ParentId,
                OwnerId = item.OwnerId,
                Children = new DynamicMenuItem[] { }
            };
        }

        /// <summary>
        /// This method makes no `CheckStatus` call. Access rests on `CheckAppType`, and the tenant
        /// passed on is resolved from the session and the optional `tenantId` by `GetTenantId`.
        /// </summary>
        [OperationLogger]
        public BaseModel GetModel(Guid sessionId, EApplicationType applicationType, string tenantId)
        {
            if (!CheckAppType(sessionId, applicationType, out var currentAppType))
            {
                throw new InvalidOperationException(
                    $"The current application type '{currentAppType}' does not match the requested model");
            }

            return _serviceProvider.GetModel(sessionId, applicationType, GetTenantId(sessionId, tenantId));
        }

        /// <summary>
        /// Returns true on an exact match. Otherwise, only a tenant admin with a blank `TenantId`
        /// may ask for `Configurator` or `DataProvider`. Example: a `Debugger` session for such a
        /// user asking for `Configurator` returns true, but asking for `PreDashboard` returns
        /// false. `currentAppType` is always set so the caller's error message can name it.
        /// </summary>
        private bool CheckAppType(Guid sessionId, EApplicationType applicationType,
            out EApplicationType currentAppType)
        {
            var session = _serviceProvider.GetSession(sessionId);
            var user = session.User;
            currentAppType = session.ApplicationType;
            if (currentAppType == applicationType)
            {
                return true;
            }

            return user.IsTenantAdmin && string.IsNullOrWhiteSpace(user.TenantId) &&
                   (applicationType == EApplicationType.Configurator ||
                    applicationType == EApplicationType.DataProvider);
        }

        /// <summary>
        /// The read check covers all given categories, but the provider is chosen from the first
        /// category only, so mixed tenant and non-tenant categories are served by one provider.
        /// </summary>
        public DocumentBase[] LoadDocumentsByCategory(ComponentToken token, string[] documentCategories)
        {
            _serviceProvider.CheckStatus(token, null, documentCategories,
                EOpeartionType.Read, EApplicationType.Debugger, EApplicationType.BackgroundService,
                EApplicationType.PreDashboard, EApplicationType.Configurator, EApplicationType.DataProvider);
            var provider = GetDocumentProvider(documentCategories);
            return provider.LoadDocumentsByCategory(token, documentCategories, _serviceProvider.GetCurrentUser(token));
        }

        /// <summary>
        /// Same check and provider choice as `LoadDocumentsByCategory`, but this returns
        /// descriptors rather than full documents.
        /// </summary>
        public DocumentDescriptor[] GetDescriptorsByCategoryies(ComponentToken token, string[] documentCategories)
        {
            _serviceProvider.CheckStatus(token, null, documentCategories,
                EOpeartionType.Read, EApplicationType.Debugger, EApplicationType.Configurator, EApplicationType.DataProvider,
                EApplicationType.PreDashboard, EApplicationType.BackgroundService);
            var provider = GetDocumentProvider(documentCategories);
            return provider.LoadAllDescriptors(token, documentCategories, _serviceProvider.GetCurrentUser(token));
        }

        /// <summary>
        /// Unlike the two methods above, `BackgroundService` is not in the allowed application
        /// types here.
        /// </summary>
        public DocumentBase LoadDocument(ComponentToken token, Guid documentId, string documentName, string[] documentCategory)
        {
            _serviceProvider.CheckStatus(token, null, documentCategory, EOpeartionType.Read, EApplicationType.Debugger, EApplicationType.Configurator,
                EApplicationType.DataProvider, EApplicationType.PreDashboard);
            var provider = GetDocumentProvider(documentCategory);
            return provider.LoadDocument(token, documentId, documentName, documentCategory, _serviceProvider.GetCurrentUser(token));
        }

        public string GetDataDatabaseType(ComponentToken token)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.Debugger);
            return _serviceProvider.DocumentProvider.GetDataConnection(token).DatabaseTypeName;
        }

        public DocumentByReference[] TryLoadDocumentsByReferences(ComponentToken token,
            DocumentReferenceBase[] references)
        {
            // The checked categories come from each reference's `DocumentType` through
            // `DocumentHandler.GetAccessInfo`, not from the caller.
            _serviceProvider.CheckStatus(token, null, references.Select(rbase =>
                    DocumentHandler.GetAccessInfo(rbase.DocumentType).Category).ToArray(),
                EOpeartionType.Read, EApplicationType.Debugger, EApplicationType.Configurator);
            if (references == null)
            {
                throw new ArgumentNullException(nameof(references));
            }

            var provider = _serviceProvider.DocumentProvider;
            return references.Select(r =>
            {
                // The bool result of `TryLoadDocument` is ignored and no categories are passed.
                // Each reference yields exactly one `DocumentByReference` holding whatever the
                // provider put in `loadDocument`, so the output matches the input in length and
                // order.
                provider.TryLoadDocument(token, r.Id, r.Name, new string[0],
                    out var loadDocument);
                return new DocumentByReference
                {
                    Document = loadDocument,
                    Reference = r
                };
            }).ToArray();
        }

        public List<FullPathItem> GetDocumentFolders(ComponentToken token, List<DocumentItem> documentItems)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.Debugger);
            return _serviceProvider.GetDocumentFolders(token, documentItems);
        }

        /// <summary>
        /// Only the application type is checked here; no category or operation type is passed. A
        /// document the provider cannot load gives null rather than an exception.
        /// </summary>
        public DocumentBase TryLoadDocument(ComponentToken token, Guid documentId, string documentName, string[] documentCategory)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.Debugger, EApplicationType.Configurator, EApplicationType.PreDashboard);

            if (_serviceProvider.DocumentProvider.TryLoadDocument(token, documentId, documentName,
                documentCategory, out var loadDocument))
            {
                return loadDocument;
            }

            return null;
        }

        /// <summary>
        /// The write check uses the document's category and the optional tenant. For a `Tenant`
        /// document, plans and distribution are updated before the save. The provider is then
        /// chosen by document type, and the saved tenant id comes from `GetTenantId`.
        /// </summary>
        public SaveDocumentResponce SaveDocument(ComponentToken token, DocumentBase document, string tenantId = null)
        {
            _serviceProvider.CheckStatus(token, tenantId, DocumentHandler.GetCategory(document),
                EOpeartionType.Write, EApplicationType.Debugger, EApplicationType.PreDashboard, EApplicationType.Configurator, EApplicationType.DataProvider);
            if (document is Tenant tenant)
            {
                _serviceProvider.UpdatePlansAndDistribution(token, tenant);
            }

            return GetDocumentProvider(document).SaveDocument(token, document, _serviceProvider.GetCurrentUser(token), GetTenantId(token.SessionId, tenantId));
        }

        /// <summary>
        /// Any `BaseMultiTenancyDocument` subclass is routed to the tenant admin provider.
        /// </summary>
        private IDocumentProvider GetDocumentProvider(DocumentBase document)
        {
            if (document is BaseMultiTenancyDocument)
            {
                return _serviceProvider.LoginService.TenantAdminProvider;
            }

            return _serviceProvider.DocumentProvider;
        }

        /// <summary>
        /// Null or empty input throws. Only `categories[0]` decides: for {"A","B"} with "A" in
        /// `TenantCategories`, the tenant provider is used even if "B" is not a tenant category.
        /// </summary>
        private IDocumentProvider GetDocumentProvider(params string[] categories)
        {
            if (categories == null || categories.Length == 0)
            {
                throw new Exception("Categories can not be empty");
            }

            if (GlobalConstants.TenantCategories.Contains(categories[0]))
            {
                return _serviceProvider.LoginService.TenantAdminProvider;
            }

            return _serviceProvider.DocumentProvider;
        }

        /// <summary>
        /// Routes by the session's application type, so every `DataProvider` session uses the
        /// tenant admin provider whatever the document.
        /// </summary>
        private IDocumentProvider GetDocumentProvider(ComponentToken token)
        {
            if (GetAppType(token.SessionId) == EApplicationType.DataProvider)
            {
                return _serviceProvider.LoginService.TenantAdminProvider;
            }

            return _serviceProvider.DocumentProvider;
        }

        /// <summary>
        /// This always goes to `DocumentProvider` and only `Debugger` may call it, unlike
        /// `SaveDocument`, which routes by type.
        /// </summary>
        public void SaveDocumentDescriptor(ComponentToken token, DocumentDescriptor document)
        {
            _serviceProvider.CheckStatus(token, null, document.Category, EOpeartionType.Write, EApplicationType.Debugger);
            _serviceProvider.DocumentProvider.SaveDocument(token, document);
        }

        public void RenameDocument(ComponentToken token, DocumentDescriptor document)
        {
            _serviceProvider.CheckStatus(token, null, document.Category, EOpeartionType.Write, EApplicationType.Debugger, EApplicationType.DataProvider);
            GetDocumentProvider(document.Category).RenameDocument(token, document, _serviceProvider.GetCurrentUser(token));
        }

        /// <summary>
        /// The category must be known before the write check can run, so it is read from the stored
        /// descriptor first.
        /// </summary>
        public void DeleteDocument(ComponentToken token, Guid documentId)
        {
            var category = GetCategory(token, documentId);
            _serviceProvider.CheckStatus(token, null, category, EOpeartionType.Write, EApplicationType.Debugger, EApplicationType.PreDashboard,
                EApplicationType.Configurator, EApplicationType.DataProvider);
            GetDocumentProvider(category).DeleteDocument(token, documentId, _serviceProvider.GetCurrentUser(token));
        }

        /// <summary>
        /// A token with no project reads the descriptor from the session's login-service storage.
        /// Otherwise it reads it from the provider picked by the session's application type.
        /// </summary>
        private string GetCategory(ComponentToken token, Guid documentId)
        {
            if (token.ProjectId == Guid.Empty)
            {
                return _serviceProvider.LoginService.GetStorage(token.SessionId, null).GetDescriptor(documentId)
                    .Category;
            }

            return GetDocumentProvider(token).GetDescriptor(token, documentId).Category;
        }


        /// <summary>
        /// Returns null both when no descriptor exists and when the delete succeeds. It returns a
        /// `DocumentReference` only when deletion fails with `DocumentDeletingFault`. The access
        /// check uses the stored descriptor's category; `documentCategory` is only copied into the
        /// result.
        /// </summary>
        public DocumentReference TryDeleteDocument(ComponentToken token, Guid documentId, string documentCategory)
        {
            if (!_serviceProvider.DocumentProvider.TryGetDescriptor(token, documentId, out var descriptor))
            {
                return null;
            }

            _serviceProvider.CheckStatus(token, null, descriptor.Category, EOpeartionType.Write,
                EApplicationType.Debugger, EApplicationType.PreDashboard);
            try
            {
                _serviceProvider.DocumentProvider.DeleteDocument(token, documentId, true);
                return null;
            }
            catch (System.ServiceModel.FaultException<DocumentDeletingFault> fault)
            {
                // The fault detail lists the documents that still refer to this one; they are
                // returned so the caller can show them instead of receiving the fault.
                var references = fault.Detail.References;
                return new DocumentReference
                {
                    CurrentDocumentId = documentId,
                    Documentcategory = documentCategory,
                    References = references.ToList()
                };
            }
        }

        public DocumentReference FindDocumentUsages(ComponentToken token, Guid documentId, string documentCategory)
        {
            _serviceProvider.CheckStatus(token, null, documentCategory, EOpeartionType.Read, EApplicationType.Debugger);
            return _serviceProvider.DocumentProvider.FindUsages(token, documentId, documentCategory);
        }

        /// <summary>
        /// Returns null when the loaded document is not a `DataSource`, which includes an id that
        /// cannot be loaded. An existing table is found by an exact, case-sensitive name match and
        /// loaded as a document.
        /// </summary>
        public DataSourceTable GetDataSourceTable(ComponentToken token, Guid dataSourceId, string tableName)
        {
            _serviceProvider.CheckStatus(token, null, "DataSourceTable", EOpeartionType.Read, EApplicationType.Debugger);
            var document = TryLoadDocument(token, dataSourceId, string.Empty, new[] {"DataSource"});
            if (document is DataSource source)
            {
                var tableReference =
                    source.Tables.FirstOrDefault(t => t.Name == tableName);
                if (tableReference != null)
                {
                    return (DataSourceTable)LoadDocument(token, tableReference.Id, tableReference.Name,
                        new[] {"DataSourceTable"});
                }

                // Otherwise the table's fields are read from the live connection, and the new
                // table is saved under a fresh Id and added to the source's tables. SaveDocument
                // repeats the access check with Write permission for each document.
                var dataService =
                    GetDataAccessService(token, source.Connection);
                var table = new DataSourceTable
                {
                    Id = Guid.NewGuid(),
                    Name = tableName
                };
                // The fields come from the data access service for the source's connection, so an
                // unknown table name fails or yields whatever that service returns.
                table.Fields.Add(dataService.GetTableFields(source.Connection, tableName, null));
                SaveDocument(token, table);
                // The table is saved before the source, so the new reference points at a stored
                // document. `Concat` builds a new array, leaving the old one unchanged.
                source.Tables = source.Tables.Concat(new[] { new DocumentReference<DataSourceTable>(table) }).ToArray();
                SaveDocument(token, source);
                return table;
            }

            return null;
        }

        public QueryDescription GenerateQueryForDocument(ComponentToken token, DocumentBase document)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.Debugger);
            return _serviceProvider.DocumentProvider.GenerateQueryForDocument(token, document);
        }

        /// <summary>
        /// The category comes from the document's container and is needed before the write check
        /// can run.
        /// </summary>
        public DocumentWithChilds CopyDocument(ComponentToken token, Guid documentId, string documentName, string newName, Guid newParentId)
        {
            string category = _serviceProvider.DocumentProvider.GetContainerById(token, documentId).Category;
            _serviceProvider.CheckStatus(token, null, category, EOpeartionType.Write, EApplicationType.Debugger);
            return _serviceProvider.DocumentProvider.CopyDocument(token, documentId, documentName, newName, newParentId);
        }

        public void EditRecord(ComponentToken token, EditRecordData data)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.Debugger, EApplicationType.PreDashboard);
            _serviceProvider.EditRecord(token, data);
        }

        public List<ParameterContainer> GetCustomQueryParameters(ComponentToken token, DocumentBase document)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.Debugger);
            return _serviceProvider.DocumentProvider.GetCustomQueryParameters(token, document);
        }

        public List<ExportDocument> GetExportDocuments(ComponentToken token)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.Debugger);
            return _serviceProvider.ImportExportProvider.GetExportDocuments(token);
        }

        /// <summary>
        /// Beyond the application type check, exporting to the source folder also needs `IsAdmin`.
        /// The refusal is logged and then thrown.
        /// </summary>
        public Guid ExportProjectData(ComponentToken token, ExportProjectOptions exportProjectOptions)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.Debugger);
            var session = _serviceProvider.GetSession(token.SessionId);
            if (exportProjectOptions.ExportToSourceFolder() && !session.User.IsAdmin)
            {
                var error = "You do not have sufficient rights for export to source folder. Please, contact administrator.";
                Logger.Error(error);
                throw new Exception(error);
            }
            return _serviceProvider.ImportExportProvider.ExportProjectData(token, exportProjectOptions);
        }

        /// <summary>
        /// `ExportFileVersionException` is turned into a typed WCF fault so the client gets both
        /// the detail and the message. Other exceptions pass through unchanged, including a failed
        /// `CheckStatus`.
        /// </summary>
        public ProjectImportData GetProjectImportData(ComponentToken token, string filePath)
        {
            try
            {
                _serviceProvider.CheckStatus(token, EApplicationType.Debugger);
                return _serviceProvider.ImportExportProvider.GetProjectImportData(token, filePath,
                    EStorageContainerType.TempFiles);
            }
            catch (ExportFileVersionException ex)
            {
                throw new System.ServiceModel.FaultException<ExportFileVersionExceptionFault>(
                    new ExportFileVersionExceptionFault(ex),
                    new System.ServiceModel.FaultReason(ex.Message));
            }
        }

        public void CancelProjectImport(ComponentToken token, string filePath)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.Debugger);
            _serviceProvider.ImportExportProvider.CancelProjectImport(token, filePath);
        }

        /// <summary>
        /// Runs the import against the project holder's `Work` and returns the result directly.
        /// Version errors are mapped to faults the same way as in `GetProjectImportData`.
        /// </summary>
        public ProjectImportResult ImportProjectData(ComponentToken token, ImportProjectOptions importOptions)
        {
            try
            {
                _serviceProvider.CheckStatus(token, EApplicationType.Debugger);
                return _serviceProvider.ImportExportProvider.ImportProjectData(token, importOptions,
                    _serviceProvider.GetProjectHolder(token).Work);
            }
            catch (ExportFileVersionException ex)
            {
                throw new System.ServiceModel.FaultException<ExportFileVersionExceptionFault>(
                    new ExportFileVersionExceptionFault(ex),
                    new System.ServiceModel.FaultReason(ex.Message));
            }
        }

        /// <summary>
        /// Returns an operation id at once. Pass that id to `GetImportResult` to fetch the outcome.
        /// </summary>
        public Guid StartImportProjectData(ComponentToken token, ImportProjectOptions importOptions)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.Debugger);
            return _serviceProvider.ImportExportProvider.StartImportProjectData(
                token, importOptions, _serviceProvider.GetProjectHolder(token).Work,
                EStorageContainerType.TempFiles);
        }

        /// <summary>
        /// Only the session-level token is checked, and `Configurator` is allowed as well as
        /// `Debugger`. The original token, with its project, is still passed to the provider along
        /// with `true`.
        /// </summary>
        public ProjectImportResult GetImportResult(ComponentToken token, Guid operationId)
        {
            var projectToken = new ComponentToken(token.SessionId); //no project badge
            _serviceProvider.CheckStatus(projectToken, EApplicationType.Configurator, EApplicationType.Debugger);
            return _serviceProvider.ImportExportProvider.GetProjectImportResult(token, operationId, true);
        }
    }
}
