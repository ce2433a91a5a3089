/*
 * Serves the dimension manager by loading record, process, translation-table and metric documents
 * with their dimension items and, for each source document, the metric pools that read from it. It
 * applies edits back onto those items by reflection and saves each touched document once.
 * Masked-dimension reads and state updates are passed to MaskedDimensionsProvider against the
 * token's repository. File-processor credentials are changed either per user through an
 * ICloudUpdater service or by rewriting the Login and Password app settings in the file
 * processor's web.config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataFileProcessor;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataService;
using IxbeDor.Insight.DataService.Code;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.ImportExport.Toolkit;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.Storage;
using Newtonsoft.Json;
using log4net;
using Ixbedor.Insight.Pdf;
using Microsoft.AnalysisServices.AdomdClient;
using Microsoft.WindowsAzure.ServiceRuntime;

namespace WcfDataService.Code
{
    public partial class WebServiceProvider : IServiceProvider, IDisposable, IProgramType
    {
        /// <summary>
        /// Static, so one logger is shared by every instance of the partial class.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(WebServiceProvider));
        /// <summary>
        /// One hour: the constructor takes hours, minutes and seconds.
        /// </summary>
        private static readonly TimeSpan CacheTimeout = new TimeSpan(1, 0, 0);
        /// <summary>
        /// Five seconds, by the same hours, minutes, seconds constructor.
        /// </summary>
        private static readonly TimeSpan UpdateProgreesMinimumInterval = new TimeSpan(0, 0, 5);
        private static readonly object SyncStaticObject = new object();

        /// <summary>
        /// Maps execution kinds to document object types, with Dimension mapped to
        /// TranslationTable; AsReadOnly keeps the shared static table from being changed at run
        /// time.
        /// </summary>
        private static readonly IReadOnlyDictionary<EExecuteObject, ObjectType> ExecuteObjectTypes = new Dictionary<EExecuteObject, ObjectType>
        {
            [EExecuteObject.Process] = ObjectType.Process,
            [EExecuteObject.Record] = ObjectType.Record,
            [EExecuteObject.Metric] = ObjectType.Metric,
            [EExecuteObject.Dimension] = ObjectType.TranslationTable
        }.AsReadOnly();

        /// <summary>
        /// Provides documents for Dimension Manager
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public List<DimensionDocument> GetDocumentsForDimensionManager(ComponentToken token)
        {
            var documents = DocumentProvider.LoadDocumentsByCategory(token, "Record", "Process", "TranslationTable", "MetricDerived", "MetricPool", "MetricProcess", "MetricGroup");

            var dimensionDocuments = new List<DimensionDocument>();

            // Key is a source document id; value is the ids of the metric pools whose mapping tree
            // includes that source.
            var recordProcessDependencies = new Dictionary<Guid, List<Guid>>();

            foreach (var document in documents)
            {
                // Every loaded document must implement IDimensionItemsHolder, otherwise the next
                // line throws on the null holder.
                var dimensionHolder = document as IDimensionItemsHolder;

                dimensionDocuments.Add(new DimensionDocument(document.Id, document.Name, DocumentHandler.GetCategory(document), dimensionHolder.Items.ToList()));

                var metricPoolDocument = dimensionHolder as MetricPool;

                if (metricPoolDocument != null)
                {
                    // Flattens the whole source tree, following JoinedSources recursively from
                    // each root, so joined sources count as dependencies too.
                    var sources = metricPoolDocument.Template.DBMapping.RootSources.TreeAsEnumerable(@base => @base.JoinedSources);

                    foreach (var source in sources)
                    {
                        var sourceDocumentBase = source.SourceDocument.Document;

                        if (sourceDocumentBase is IDBMappingDocument)
                        {
                            if (recordProcessDependencies.ContainsKey(source.SourceDocument.Id) == false)
                            {
                                recordProcessDependencies[source.SourceDocument.Id] = new List<Guid>();
                            }

                            // A pool that joins the same source twice is added twice, e.g. pool P
                            // joining record R in two places gives R → [P, P].
                            recordProcessDependencies[source.SourceDocument.Id].Add(document.Id);
                        }
                    }
                }
            }

            // Runs as a second pass after every pool has been scanned, so a record loaded before
            // the pool that uses it still receives its dependents.
            foreach (var dimensionDocument in dimensionDocuments)
            {
                List<Guid> dependentDocuments;

                if (recordProcessDependencies.TryGetValue(dimensionDocument.DocumentId, out dependentDocuments))
                {
                    dimensionDocument.DependedDocuments = dependentDocuments;
                }
            }

            return dimensionDocuments;
        }

        /// <summary>
        /// Save documents for DImension manager
        /// </summary>
        /// <param name="token"></param>
        /// <param name="changes"></param>
        public void SaveDocumentsForDimensionManager(ComponentToken token, DimensionDocumentChanges[] changes, bool fireEvent = true)
        {
            // Caches loaded documents so one touched by several changes is loaded once, gathers
            // all edits on the same instance and is saved once.
            var documents = new Dictionary<Guid, DocumentBase>();

            foreach (var change in changes)
            {
                foreach (var documentId in change.DocumentsId)
                {
                    DocumentBase document;

                    if (documents.TryGetValue(documentId, out document) == false)
                    {
                        document = (DocumentBase)DocumentProvider.LoadDocument(token, documentId, "");
                        documents.Add(documentId, document);
                    }

                    var dimensionDocument = document as IDimensionItemsHolder;
                    DimensionItem dimensionItem;

                    // Documents without dimension items, or without an item matching
                    // change.Data.Id, are skipped silently.
                    if (dimensionDocument == null || dimensionDocument.Items.TryGetItem(change.Data.Id, out dimensionItem) == false)
                    {
                        continue;
                    }

                    var type = dimensionItem.GetType();

                    foreach (var propertyName in change.PropertyNames)
                    {
                        // Capitalises the first letter and then fixes acronyms anywhere in the
                        // name, e.g. "dbName" → "DbName" → "DBName" and "imageUrl" → "ImageUrl" →
                        // "ImageURL"; an empty name makes Substring throw.
                        var property = (propertyName.Substring(0, 1).ToUpper() + propertyName.Substring(1)).Replace("Url", "URL").Replace("DbName", "DBName");
                        var propertyType = type.GetProperty(property);
                        if (propertyType == null)
                        {
                            // Falls back to a property with the "Field" suffix before failing.
                            propertyType = type.GetProperty(property + "Field");
                            if (propertyType == null)
                            {
                                throw new Exception(string.Format("Property with name {0} was not found", property));
                            }
                        }

                        // The getter comes from the item's type but is invoked on change.Data, so
                        // change.Data must be an instance of that type for the copy to work.
                        propertyType.SetMethod.Invoke(dimensionItem, new[] { propertyType.GetMethod.Invoke(change.Data, new object[] { }) });
                    }
                }
            }

            // Saving happens only after every change is applied, so an exception above leaves all
            // documents unsaved.
            foreach (var document in documents.Values)
            {
                DocumentProvider.SaveDocument(token, document, fireEvent: fireEvent);
            }
        }

        /// <summary>
        /// Gets a list of all masked dimensions
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public List<MaskedDimension> GetAllMaskedDimensions(ComponentToken token)
        {
            // ToList materialises the provider's result into the returned list.
            return MaskedDimensionsProvider.GetAllMaskedDimensions(DocumentProvider.GetRepository(token)).ToList();
        }

        public void UpdateMaskedDimensionStates(ComponentToken token, ICollection<MaskedDimension> states)
        {
            // The session user is passed so the provider knows who made the state change.
            var session = GetSession(token.SessionId);
            MaskedDimensionsProvider.UpdateMaskedDimensionStates(DocumentProvider.GetRepository(token), session.User, states);
        }

        /// <summary>
        /// Change password for file processor
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="users"></param>
        public void ChangeFileProcessorPassword(Guid sessionId, List<Tuple<InsightUser, string, string, string>> users)
        {
            ICloudUpdater cloudUpdater;

            //we don't want to do anything if no users were passed
            if (users.Count <= 0 || !GlobalServiceProvider.TryGetService(out cloudUpdater))
                return;

            Logger.Debug("Begin ChangePassword for file processor");

            // The token carries the caller's session and an empty second id.
            var token = new ComponentToken(sessionId, Guid.Empty);

            foreach (var tuple in users)
            {
                // Each user is handled in its own try, so one failure is logged and the rest are
                // still processed.
                try
                {
                    var userId = tuple.Item1.Id.ToString();
                   
                    var userOldLogin = tuple.Item1.Login;
                    // Only the old password is encrypted with CryptoManager; the other values are
                    // passed as received.
                    var userOldPassword = CryptoManager.Crypt(tuple.Item2);

                    var userNewLogin = tuple.Item3;
                    var userNewPassword = tuple.Item4;
                    
                    cloudUpdater.UpdateFileProcessor(
                        token,
                        userOldLogin, userNewPassword, userId, userOldPassword);
                }
                catch (Exception exc)
                {
                    Logger.Error("Could not change file processor password", exc);
                }
            }
            Logger.Debug("End ChangePassword for file processor");
        }

        /// <summary>
        /// Change password for file processor locally
        /// </summary>
        /// <param name="token"></param>
        /// <param name="newLogin"></param>
        /// <param name="oldLogin"></param>
        /// <param name="userId"></param>
        /// <param name="newPassword"></param>
        public void UpdateFileProcessor(ComponentToken token, string newLogin, string oldLogin, string userId, string newPassword)
        {
            // True only when userId parses as a GUID equal to the fixed GUID literal below.
            bool IsTenantAdmin()
            {
                return Guid.TryParse(userId, out Guid updateUserId)
                    && Guid.TryParse("{0707A12A-F458-4d9a-B006-2DF90707A12A}", out Guid tenantAdminUserId)
                    && updateUserId.Equals(tenantAdminUserId);
            }

            var session = GetSession(token.SessionId);
            // This check sits outside the try, so its exception reaches the caller, while failures
            // further down are only logged.
            if (session.User.IsAdmin == false && session.User.IsTenantAdmin == false)
            {
                throw new Exception("Only administrator can change file processor password");
            }
            try
            {
                // The service URL comes from settings; its path is used both to open the
                // configuration and to locate the physical web.config.
                var dataFileProcessorServiceUrl = new Uri(SettingsManager.GetSetting("Insight.DataFileProcessor.DataFileProcessorServiceUrl"));

                var config = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration(dataFileProcessorServiceUrl.AbsolutePath);

                // A missing "Login" key makes Settings return null and this line throws, which the
                // catch below logs.
                var configNewLogin = config.AppSettings.Settings["Login"].Value;       
                
                // Rewrites only when the stored login matches oldLogin, or when the target user is
                // the fixed id checked by IsTenantAdmin.
                if (configNewLogin == oldLogin || IsTenantAdmin())
                {
                    configNewLogin = newLogin;
                    var configNewPassword = config.AppSettings.Settings["Password"].Value;
                    // A null or empty newPassword keeps the stored password, so the login can
                    // change without a password change.
                    if (!string.IsNullOrEmpty(newPassword))
                    {
                        configNewPassword = newPassword;
                    }

                    // MapPath turns the URL path into a physical file path, e.g.
                    // "/Processor/Service.svc" maps to a file whose folder plus "web.config" is
                    // written.
                    var path = Path.Combine(Path.GetDirectoryName(System.Web.Hosting.HostingEnvironment.MapPath(dataFileProcessorServiceUrl.AbsolutePath)), "web.config");
                    var appConfig = new System.Collections.Specialized.NameValueCollection
                    {
                        { "Login" , configNewLogin},
                        { "Password" , configNewPassword}
                    };

                    // Both keys are written together, the unchanged one with its current value.
                    ConfigHelper.ChangeAppSetting(path, appConfig);

                    Logger.Info("Password changed.");
                }
            }
            catch (Exception exc)
            {
                // Errors are swallowed after logging, so the caller cannot tell whether the
                // credentials changed.
                Logger.Error("Can`t change password", exc);
            }

        }
    }
}
