using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    /// <summary>
    /// Builds references, attributes, index entries and deploy-source assignment for DB mapping
    /// documents. It implements IDocumentBuilder directly rather than deriving from
    /// DocumentBuilderBase.
    /// </summary>
    public class DBMappingDocumentBuilder : IDocumentBuilder
    {
        /// <summary>
        /// Lazy iterator: nothing is enumerated until the caller walks the result, and walking it
        /// twice repeats the tree walk. Source references come first in tree order, then filter and
        /// translation-table references per item.
        /// </summary>
        public IEnumerable<DocumentReferenceInfo> GetReference(IDBMappingDocument dbMappingDocument, IDocumentStorage storage)
        {
            // Walks every root source and, depth-first, each source joined beneath it, so a nested
            // join contributes references just like a root.
            foreach (var s in dbMappingDocument.DBMapping.RootSources.TreeAsEnumerable(s=>s.JoinedSources))
            {
                // A DBMappingDataSource yields an extra data-source reference on top of the
                // source-table reference every source gets below.
                if (s is DBMappingDataSource)
                {
                    yield return new DocumentReferenceInfo((s as DBMappingDataSource).DataSource) { DocumentPart = s.AliasOrName, Comment="Data Source for DB Mapping"};
                }
                {
                    // This bare block always runs; every source, data source or not, reports its
                    // source document.
                    yield return new DocumentReferenceInfo(s.SourceDocument) { DocumentPart = s.AliasOrName, Comment = "Source table for DB Mapping" };
                }
                // Statement references are tagged with the source's alias or name so each can be
                // traced to the source it came from.
                foreach (var reference in DocumentReferenceStatementVisitor.AcceptStatements(s.GetAllStatements(), s.AliasOrName))
                {
                    yield return reference;
                }
            }
            foreach (var dimensionItem in dbMappingDocument.Items)
            {
                if (dimensionItem.Filter != null)
                {
                    yield return new DimensionFilterReferenceInfo(dimensionItem.Filter, dimensionItem);
                }
                if (dimensionItem.TranslationTable != null)
                {
                    yield return new DimensionTTReferenceInfo(dimensionItem.TranslationTable, dimensionItem);
                }
            }
        }

        IEnumerable<DocumentReferenceInfo> IDocumentBuilder.GetReference(IIdentifiable document, IDocumentStorage storage)
        {
            // CheckDocumentType is expected to reject a document of the wrong type before the
            // typed overload runs.
            var dbMappingDocument = DocumentBuilderBase<IDBMappingDocument>.CheckDocumentType(document);
            return GetReference(dbMappingDocument, storage);
        }

        #region IDocumentBuilder interface implementation
        /// <summary>
        /// Get document attributes.
        /// These attributes are stored in the index and in the document reference.
        /// </summary>
        /// <param name="document">Document for retrieve of attributes</param>
        /// <param name="supportedLocales"></param>        
        /// <returns>Document attributes</returns>
        public virtual List<DocumentAttribute> GetAttributes(
            IIdentifiable document, 
            LocaleCollection supportedLocales)
        {
            var attributes = new List<DocumentAttribute>();
            // Tested separately from the mapping check, so any IDBName document with a non-blank
            // DBName gets TableName.
            if (document is IDBName)
            {
                var tableDocument = document as IDBName;
                if (!String.IsNullOrWhiteSpace(tableDocument.DBName))
                {
                    attributes.Add(new DocumentAttribute("TableName", tableDocument.DBName, null));
                }
            }
            //add root DataSource for DBMapping
            if (document is IDBMappingDocument)
            {
                var dbMappingDocument = document as IDBMappingDocument;
                // With no root sources, neither root data source nor RecordType is written.
                if (dbMappingDocument.DBMapping.RootSources.Count > 0)
                {
                    // GetBaseConnection may return null; then only RecordType is added.
                    var rootDataSource = dbMappingDocument.DBMapping.GetBaseConnection();
                    if (rootDataSource!=null)
                    {
                        var rootDataSourceId = rootDataSource.Id;
                        var rootDataSourceName = rootDataSource.Name;
                        attributes.Add(new DocumentAttribute("RootDataSourceId", rootDataSourceId.ToString(), null));
                        attributes.Add(new DocumentAttribute("RootDataSourceName", rootDataSourceName, null));
                    }
                    // Defaults to derived; it becomes direct only when the first root source's
                    // document is a DataSourceTable. Other roots are not checked.
                    var recordType = "recordDerived";

                    if (dbMappingDocument.DBMapping.RootSources[0].SourceDocument.Document is DataSourceTable)
                    {
                        recordType = "recordDirect";
                    }
                    attributes.Add(new DocumentAttribute("RecordType", recordType, null));
                }
            }
            return attributes;
        }

        /// <summary>
        /// Perform document dependent actions after Save() call
        /// </summary>
        /// <param name="documents">Identifiable documents list to save</param>
        /// <param name="currentDocument"></param>
        /// <param name="storage">Document storage</param>
        public virtual void InsertOuterDocument(List<IIdentifiable> documents, IIdentifiable currentDocument, IDocumentStorage storage)
        {
            // Every deploy-source holder in the whole join tree gets the solution's configured
            // data source, overwriting any earlier value.
            var request = DocumentBuilderBase<IDBMappingDocument>.CheckDocumentType(currentDocument);
             var solutionConfiguration=storage.LoadOrCreateDocument<SolutionConfiguration>();
             // The cast assumes the configuration's data source document is a DataSource; any
             // other type throws InvalidCastException.
             var baseDataSource = solutionConfiguration.DataSource.Document;
            foreach (var source in request.DBMapping.RootSources.TreeAsEnumerable(s=>s.JoinedSources).OfType<IDeploySourceHolder>())
            {
                source.DeploySource = baseDataSource;
            }
        }

        /// <summary>
        /// Perform document dependent processes after save
        /// </summary>
        /// <param name="document">Identifiable document to process</param>
        /// <param name="storage">Document storage</param>
        public void ProcessAfterSave(IIdentifiable document, IDocumentStorage storage, User user)
        {
            //dbMApping document has no custom processing
        }

        /// <summary>
        /// Perform document dependent actions before Save() call
        /// </summary>
        /// <param name="document">Identifiable document to process</param>
        /// <param name="storage">Document storage</param>
        public virtual void ProcessBeforeSave(IIdentifiable document, IDocumentStorage storage, User user)
        {
        }

        /// <summary>
        /// Copy Business Logic.
        /// This method takes the place of factory in case of any element. 
        /// Default behavior of this method is to generate DBName, and Id is cleaned up in Common.
        /// Hence no need to implement ChangeCopy method on Common elements.
        /// </summary>
        /// <param name="document">Document to copy</param>
        /// <param name="storage">Storage to copy document to</param>
        /// <param name="user"></param>
        public virtual void ChangeCopy(
            IIdentifiable document, 
            IDocumentStorage storage, 
            User user)
        {
            // Create new DBName if document has it.
            IDBName documentDBHelper = document as IDBName;
            if (documentDBHelper != null)
            {
                // A copy gets a fresh table-scope DBName based on its name, so it cannot clash
                // with the original's table.
                string dbName = new DBNameGenerator(storage).GetUniqueDBName(document.Name, EDBNameScopeType.TableName);
                documentDBHelper.DBName = dbName;
            }            
        }

            /// <summary>
            /// Copy data for a document, this method should copy document specific data between the original and copy
            /// </summary>
            /// <param name="originalDocument">Original document instance</param>
            /// <param name="copyDocument">Copied document instance</param>
            /// <param name="storage">storage</param>
            /// <param name="publishDbConnection"> </param>
            /// <param name="user"> </param>
            public virtual void CopyData(IIdentifiable originalDocument, IIdentifiable copyDocument, IDocumentStorage storage, ConnectionInformation publishDbConnection, User user)
            {
                
            }

        /// <summary>
        /// Generates updates for storage
        /// </summary>
        /// <param name="newDocument">New document for analyzing</param>
        /// <param name="oldDocument">Defoult document for analyzing</param>
        /// <param name="connection">Connection information for connection</param>
        /// <param name="supportedLocales"></param>
        /// <param name="collection">Document storage</param>
        /// <param name="cdap">CheckDocumentAdditionalParamenters</param>
        /// <returns>Database updates for storage</returns>
        public virtual CheckResponse CreateUpdates(IIdentifiable newDocument, IIdentifiable oldDocument,
                                   ConnectionInformation connection, LocaleCollection supportedLocales, IDocumentStorage collection, CheckDocumentAdditionParameters cdap)
        {
            
            System.Diagnostics.Trace.Write("");
            // No database updates are produced for DB mapping documents; the response is always
            // empty.
            return new CheckResponse();
        }
        #endregion
        public List<IndexObject> GetIndex(DocumentBase document, Guid projectId, string projectName)
        {
            // The HashSet drops duplicates. Despite the lambda's name, nulls are not filtered out.
            var index = new HashSet<string>();

            Action<string> pushIfNotNullAndUnique = s =>
            {
                if (!index.Contains(s)) index.Add(s);
            };

            var dimensionItem = document as IDimensionItemsHolder;

            // Document name first, then DBName for tables, then DBName, Id and DisplayName of each
            // dimension item.
            pushIfNotNullAndUnique(document.Name);
            var t = document as IDBTable;
            if (t != null) pushIfNotNullAndUnique(t.DBName);

            if (dimensionItem != null)
            {
                foreach (var dim in dimensionItem.Items)
                {
                    pushIfNotNullAndUnique(dim.DBName);
                    pushIfNotNullAndUnique(dim.Id);
                    pushIfNotNullAndUnique(dim.DisplayName);
                }
            }

            // Each distinct string becomes one IndexObject carrying the project, the document and
            // its handler category. HashSet order is unspecified.
            return index.Select(s=>new IndexObject(projectId, projectName, document.Id, document.Name, s, DocumentHandler.GetAccessInfo(document.GetType()).Category)).ToList();
        }

        public void AfterDeserialize(IIdentifiable document, IDocumentStorage documentStorage)
        {
            
        }

        public void AfterDeserialize(IIdentifiable document, IDocumentStorage documentStorage, StorageContext context)
        {
            AfterDeserialize(document, documentStorage);
        }

        IEnumerable<DocumentReferenceInfo> IDocumentBuilder.GetReference(IIdentifiable document, IDocumentStorage storage, StorageContext context)
        {
            return ((IDocumentBuilder)this).GetReference(document, storage);
        }

        public virtual List<DocumentAttribute> GetAttributes(IIdentifiable document, IDocumentStorage storage)
        {
            return GetAttributes(document, (LocaleCollection)null);
        }

        public virtual CheckResponse CreateUpdates(IIdentifiable newDocument, IIdentifiable oldDocument, ConnectionInformation connection, IDocumentStorage collection, CheckDocumentAdditionParameters cdap)
        {
            return CreateUpdates(newDocument, oldDocument, connection, null, collection, cdap);
        }

        public virtual CheckResponse CreateUpdates(IIdentifiable newDocument, IIdentifiable oldDocument, ConnectionInformation connection, IDocumentStorage collection, StorageContext context)
        {
            return CreateUpdates(newDocument, oldDocument, connection, null, collection, new CheckDocumentAdditionParameters());
        }

        public virtual void BeforeDelete(IDocumentStorage storage, Guid id, User user)
        {
        }

        public virtual void AfterDelete(IDocumentStorage storage, Guid id, User user)
        {
        }

        public virtual Guid? GetBaseDocumentId(IIdentifiable document)
        {
            return null;
        }

        public bool IsDocumentRelatedOn(IIdentifiable document, Guid baseDocumentId)
        {
            return false;
        }
    }
}
