using System.Linq;
using System.Collections.Generic;
using System;
using IxbeDor.Insight.DataBaseManager.SQLLayer;
using IxbeDor.Insight.DataBaseManager.SQLLayer.FilterCriteriaExpressions;
using IxbeDor.Insight.DataBaseManager.SQLLayer.QueryElements;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Query;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Expressions;
using System.Data;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.Storage.RepositoryMerge
{
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using IxbeDor.Insight.Common.RepositoryInterfaces;
    using IxbeDor.Insight.DatabaseManager;
    using IxbeDor.Insight.DataDefs;
    using IxbeDor.Insight.DataDefs.TranslationTables;
    using IxbeDor.Insight.DataProcessing.Model;
    using IxbeDor.Insight.DBCore;
    using IxbeDor.Insight.DBCore.SQLLayer;
    using IxbeDor.Insight.DBCore.SQLLayer.Expressions;
    using IxbeDor.Insight.Storage.CachedMetricDataStorage;
    using IxbeDor.Insight.Storage.Repository;
    using IxbeDor.Insight.Storage.TranslationTablesStorage;



    /// <summary>
    /// Provider for copying some parts of data into a new database
    /// </summary>
    public partial class MergeProvider
    {
        #region Private fields

        /// <summary>
        /// The _external.
        /// </summary>
        private readonly ConnectionInformation _external;

        /// <summary>
        /// The _destination.
        /// </summary>
        private readonly ConnectionInformation _destination;

        /// <summary>
        /// The _source documents.
        /// </summary>
        private HashSet<Guid> _sourceDocuments;

        /// <summary>
        /// The _not overwrite documents.
        /// </summary>
        private HashSet<Guid> _notOverwriteDocuments;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="MergeProvider"/> class.
        /// </summary>
        /// <param name="baseConnection">DB connection where changes should be committed</param>
        /// <param name="externalBase">External DB with changes to be merged</param>
        /// <param name="sourceDocuments">The set of documents that must be overwritten.
        /// If null, all copy candidates from externalBase are overwritten (used for full overwrite scenario)</param>
        /// <param name="notOverwriteDocuments"> The set of documents that must not be overwritten.</param>
        public MergeProvider(
            ConnectionInformation baseConnection,
            ConnectionInformation externalBase,
            IEnumerable<Guid> sourceDocuments, IEnumerable<Guid> notOverwriteDocuments)
        {
            // Copying a database onto itself would delete rows and then read them back from the
            // same place, so this is refused.
            if (externalBase == baseConnection)
            {
                throw new InvalidOperationException("Target connection is used as the source");
            }

            this._external = externalBase;
            this._destination = baseConnection;

            if (sourceDocuments != null)
            {
                // The ids are copied into a set, which also removes duplicates.
                this._sourceDocuments = sourceDocuments.ToHashSet();
            }

            if (notOverwriteDocuments != null)
            {
                this._notOverwriteDocuments = notOverwriteDocuments.ToHashSet();
                // Documents marked as not to be overwritten are removed from the selection, so an
                // id in both lists is treated as protected.
                if (this._sourceDocuments != null)
                {
                    this._sourceDocuments.RemoveWhere(id => this._notOverwriteDocuments.Contains(id));
                }
            }
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Gets the copied categories.
        /// </summary>
        /// <returns>Document categories to be copied</returns>
        private IEnumerable<string> GetCopiedCategories()
        {
            // Only documents in these categories are copied. A document of any other category is
            // left out even when it was selected or referenced.
            return new[]
            {
                "Folder",
                "DataSourceTable",
                "DataSource",
                "DataSourceWSMethod",
                "WSDataSource",
                "TranslationTable",
                "Parameter",
                "Constant",
                "Record",
                "DataCachingAccelerator",
                "MetricPreProcessed",
                "MetricForecast",
                "OlapMetricDocument",
                "MetricOnDemand",
                "MetricDerived",
                "MetricBasic",
                "Process",
                "ExecutionPlan"
            };
        }

        /// <summary>
        /// Gets the not renamed categories.
        /// </summary>
        /// <returns>Categories of document to not be renamed</returns>
        private string[] GetNotRenamedCategories()
        {
            // Categories listed here are exempt from renaming.
            return new[]
            {
                "DataSourceTable",
                "DataSourceWSMethod"
            };
        }

        // Returns set of documents id to be copied    
        /// <summary>
        /// The get copied documents.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns>Set of documents ids to be copied</returns>
        private HashSet<Guid> GetCopiedDocuments(IDbConnection connection)
        {
            if (_sourceDocuments == null)
            {
                // A null selection means no id filter. IsCopyDocument then accepts every document
                // whose category is in GetCopiedCategories.
                return null;
            }

            var allSourceDocuments = GetDocuments(_external);
            var allSourceReference = LoadAllDocumentReferences(_external, _notOverwriteDocuments);
            // References are loaded with the protected documents excluded, so they are never
            // reached through a reference.
            return GetCopiedDocuments(_sourceDocuments, allSourceDocuments.ToDictionary(d => d.Id, d => d), allSourceReference);
        }

        /// <summary>
        /// The get copied documents.
        /// </summary>
        /// <param name="selectedDocs">The selected docs.</param>
        /// <param name="allSourceDocuments">The all source documents.</param>
        /// <param name="allSourceReference">The all source reference.</param>
        /// <returns></returns>
        private HashSet<Guid> GetCopiedDocuments(HashSet<Guid> selectedDocs, Dictionary<Guid, DocumentInfo> allSourceDocuments, Dictionary<Guid, List<Guid>> allSourceReference)
        {
            var result = new HashSet<Guid>();

            //  Now let's walk through all folders and add to result
            foreach (var doc in allSourceDocuments.Values)
            {
                // This pass adds the direct children of every selected folder. AddCopiedDocument
                // then adds each child's references and parent chain, but not the child's own
                // children.
                if (doc.ParentId != Guid.Empty)
                {
                    if (selectedDocs.Contains(doc.ParentId))
                    {
                        AddCopiedDocument(doc.Id, result, allSourceDocuments, allSourceReference);
                    }
                }
            }

            //  Now add other elements that is not folder elements
            foreach (var docId in selectedDocs)
            {
                // The selected documents themselves are added after the folder children. The
                // result set ignores duplicates, so the order does not change the outcome.
                AddCopiedDocument(docId, result, allSourceDocuments, allSourceReference);
            }

            return result;
        }

        /// <summary>
        /// The add copied document.
        /// </summary>
        /// <param name="docId">The doc id.</param>
        /// <param name="copiedDocuments">The copied documents.</param>
        /// <param name="allSourceDocuments">The all source documents.</param>
        /// <param name="allSourceReference">The all source reference.</param>
        private void AddCopiedDocument(Guid docId, HashSet<Guid> copiedDocuments, Dictionary<Guid, DocumentInfo> allSourceDocuments, Dictionary<Guid, List<Guid>> allSourceReference)
        {
            DocumentInfo doc;
            // Guid.Empty stands for "no parent" in GetDocuments, so it ends the recursion here.
            if (docId != Guid.Empty && !copiedDocuments.Contains(docId) && allSourceDocuments.TryGetValue(docId, out doc))
            {
                // A protected document, or one whose parent is protected, is skipped, and so are its
                // references and ancestors reached through it. Protection is checked against both
                // the parent id and the document id.
                if (_notOverwriteDocuments == null || (!_notOverwriteDocuments.Contains(doc.ParentId) && !_notOverwriteDocuments.Contains(doc.Id)))
                {
                    copiedDocuments.Add(doc.Id);

                    List<Guid> refs;

                    // References are keyed by the using document (USEDINDOCUMENTID), so this pulls
                    // in every document the current one uses. A used document is copied even if it
                    // was not selected.
                    if (allSourceReference.TryGetValue(doc.Id, out refs))
                    {
                        foreach (var refDocId in refs)
                        {
                            AddCopiedDocument(refDocId, copiedDocuments, allSourceDocuments, allSourceReference);
                        }
                    }

                    // Walks up the parent chain so copied documents keep their folders. The walk
                    // stops at Guid.Empty (a root) or at an id that is not in the external
                    // database.
                    AddCopiedDocument(doc.ParentId, copiedDocuments, allSourceDocuments, allSourceReference);
                }
            }
        }

        /// <summary>
        /// The execute.
        /// </summary>
        public void Execute()
        {
            using (var destinationConnection = ConnectionManager.GetDBConnection(this._destination))
            {
                using (var externalConnection = ConnectionManager.GetDBConnection(this._external))
                {
                    ConnectionManager.OpenConnection(destinationConnection, this._destination);
                    ConnectionManager.OpenConnection(externalConnection, this._external);

                    // Every write to the destination goes through this one transaction, so a
                    // failure at any step rolls back the whole merge.
                    IDbTransaction transaction = destinationConnection.BeginTransaction();
                    try
                    {
                        // externalConnection is not used by this overload; the documents are read
                        // through _external.
                        var copiedDocs = GetCopiedDocuments(externalConnection);

                        var externalDocs =
                            GetDocuments(_external)
                                .Where(d => IsCopyDocument(d, copiedDocs))
                                .ToList();

                        // When nothing qualifies for copying, no statement runs and no commit is
                        // made.
                        if (externalDocs.Any())
                        {
                            // Renaming happens before any row is deleted, while the old
                            // destination documents are still present.
                            RenameOldDocuments(externalDocs, transaction);

                            RenameOldDBNames(externalDocs, transaction);

                            //  Delete and add references
                            DeleteRows(transaction, "TBLDOCUMENTREFERENCES", "USEDINDOCUMENTID", externalDocs);

                            DeleteRows(transaction, "TBLDOCUMENTATTRIBUTES", "DOCUMENTID", externalDocs);

                            DeleteRows(transaction, "TBLDOCUMENT", "DOCUMENTID", externalDocs);

                            // Documents are copied in batches of 10 so that each IN list stays
                            // short. The progress callback is a no-op here.
                            CopyDocuments(transaction, externalConnection, "TBLDOCUMENT", GetDocumentColumns(), "DOCUMENTID", externalDocs, () => {});

                            CopyDocuments(transaction, externalConnection, "TBLDOCUMENTREFERENCES", GetDocReferenceColumns(), "USEDINDOCUMENTID", externalDocs);

                            CopyDocuments(transaction, externalConnection, "TBLDOCUMENTATTRIBUTES", GetDocAttributesColumns(), "DOCUMENTID", externalDocs);

                            // Runs last so that the translation table documents it reads through
                            // the repository are the ones just copied within this transaction.
                            CopyExternalTranslationTable(transaction, externalConnection, externalDocs);

                            transaction.Commit();
                        }
                    }
                    catch (Exception)
                    {
                        if (transaction != null)
                        {
                            transaction.Rollback();
                        }

                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// The copy external translation table.
        /// </summary>
        /// <param name="destinationTransaction">The destination transaction.</param>
        /// <param name="externalConnection">The external connection.</param>
        /// <param name="copiedDocs">The copied docs.</param>
        private void CopyExternalTranslationTable(IDbTransaction destinationTransaction, IDbConnection externalConnection, IEnumerable<DocumentInfo> copiedDocs)
        {
            // Only ids from the copied set are considered. Translation tables that already exist
            // in the destination and were not copied keep their data.
            var newTranslationTables = copiedDocs.Where(d => d.Category == "TranslationTable").Select(d => d.Id).ToHashSet();

            // Open transaction for the connection
            var repo = new TransactionDocumentStorage(_destination, EStorageType.Staging);
            // The repository joins the open destination transaction, so its reads see the document
            // rows written earlier in Execute.
            repo.BeginTransaction(destinationTransaction);

            // Get translation tables data provider
            var dataProvider = new BaseTranslationTablesDataProvider(repo, _destination);

            // Get all tables
            var tables = repo.GetAllDocuments<TranslationTable>().Where(
                t => newTranslationTables.Contains(t.Id) && t.TableKind == ETranslationTableKind.Flat);
            
            // External elements
            foreach (var table in tables)
            {
                // Load external elements
                var elements = dataProvider.LoadDimensionElements(table);

                // Merge new elements with existing ones
                BaseTranslationTablesDataProvider.Merge(table, elements, destinationTransaction, this._destination);

                // Remove old tables for this datasource
                var deleteQuery = new Delete(table.DBName);
                // The destination table's rows are all removed, and then every row of the external
                // table is copied with no filter.
                SQLQueryExecutor.ExecuteNonQuery(this._destination, deleteQuery, destinationTransaction);

                // Create select
                var sqlColumns = table.Items.Select(dItem => new SQLColumn(null, dItem.DBName)).ToArray();

                // Copy new elements from external base
                CopyTable(destinationTransaction, externalConnection, table.DBName, sqlColumns);
            }
        }

        /// <summary>
        /// The add table to column.
        /// </summary>
        /// <param name="refColumns">The ref columns.</param>
        /// <param name="table">The table.</param>
        private static void AddTableToColumn(IEnumerable<SQLColumn> refColumns, SQLTable table)
        {
            foreach (var refColumn in refColumns)
            {
                // Sets the table on the shared column objects, so the last call decides the table
                // those columns carry.
                refColumn.Table = table;
            }
        }

        /// <summary>
        /// The copy documents.
        /// </summary>
        /// <param name="destinationTransaction">The destination transaction.</param>
        /// <param name="externalConnection">The external connection.</param>
        /// <param name="tableName">The table name.</param>
        /// <param name="columns">The columns.</param>
        /// <param name="filterDocumentColumn">The filter document column.</param>
        /// <param name="documents">The documents.</param>
        private void CopyDocuments(IDbTransaction destinationTransaction, IDbConnection externalConnection, string tableName, SQLColumn[] columns, string filterDocumentColumn, IEnumerable<DocumentInfo> documents, Action stepProgress)
        {
            // Split keeps the source order, and every document ends up in exactly one batch.
            foreach (var docs in Split(documents, 10))
            {
                CopyDocuments(destinationTransaction, externalConnection, tableName, columns, filterDocumentColumn, docs);
                stepProgress();
            }
        }

        public static IEnumerable<IEnumerable<T>> Split<T>(IEnumerable<T> source, int partSize)
        {
            // The index divided by the part size gives the batch number. For example, 25 items
            // with a part size of 10 give batches of 10, 10 and 5 (indexes 0 to 9, 10 to 19, 20 to
            // 24).
            return source.Select((x, i) => new { Index = i, Value = x })
                    .GroupBy(x => x.Index / partSize)
                    .Select(x => x.Select(v => v.Value));
        }

        private void CopyDocuments(IDbTransaction destinationTransaction, IDbConnection externalConnection, string tableName, SQLColumn[] columns, string filterDocumentColumn, IEnumerable<DocumentInfo> documents)
        {
            CopyTable(destinationTransaction, externalConnection, tableName, columns, table => GetWherebyDocsList(table, documents, filterDocumentColumn));
        }

        /// <summary>
        /// The copy table.
        /// </summary>
        /// <param name="destinationTransaction">
        ///   The destination transaction.
        /// </param>
        /// <param name="externalConnection">
        ///   The external connection.
        /// </param>
        /// <param name="tableName">
        ///   The table name.
        /// </param>
        /// <param name="columns">
        ///   The columns.
        /// </param>
        /// <param name="getWhereCondition">
        ///   The get where condition.
        /// </param>
        private void CopyTable(IDbTransaction destinationTransaction, IDbConnection externalConnection, string tableName, SQLColumn[] columns, Func<SQLTable, SQLMathExpression> getWhereCondition = null)
        {
            // Rows are read from the external database and buffered into one insert, which runs
            // against the destination after the reader is exhausted.
            var insert = new FastInsert(tableName, false);
            AddTableToColumn(columns, insert.Table);
            insert.Columns.AddRange(columns);

            var select = new Select(tableName);

            AddTableToColumn(columns, select.From);
            select.Columns.AddRange(columns);
            // With no condition the whole table is copied.
            if (getWhereCondition != null)
            {
                select.Where = getWhereCondition(select.From);
            }

            // The reader runs on the external connection, outside the destination transaction.
            using (var reader = SQLQueryExecutor.ExecuteReader(_external, select, externalConnection))
            {
                while (reader.Read())
                {
                    var objects = new object[columns.Length];
                    // GetValues fills the array in select column order, which is the same order as
                    // the insert columns.
                    reader.GetValues(objects);

                    insert.AddRow(objects);
                }

                SQLQueryExecutor.ExecuteNonQuery(this._destination, insert, destinationTransaction);
            }
        }

        /// <summary>
        /// The get documents.
        /// </summary>
        /// <param name="connectionInfo">
        /// The connection info.
        /// </param>
        /// <param name="transaction">
        /// The transaction.
        /// </param>
        /// <returns>
        /// The <see cref="IEnumerable"/>.
        /// </returns>
        private static IEnumerable<DocumentInfo> GetDocuments(ConnectionInformation connectionInfo, IDbTransaction transaction = null)
        {
            var columns = new[]
                {
                    new SQLColumn(null, "DOCUMENTID", DbType.Guid),
                    new SQLColumn(null, "DOCUMENTNAME", DbType.String) { Length = 255 },
                    new SQLColumn(null, "DOCUMENTCATEGORY", DbType.String) { Length = 255 },
                    new SQLColumn(null, "PARENTID", DbType.Guid)
                };

            var select = new Select("TBLDOCUMENT", columns);
            AddTableToColumn(columns, select.From);

            var docs = new List<DocumentInfo>();

            using (var reader = SQLQueryExecutor.ExecuteReader(connectionInfo, select, transaction))
            {
                var docId = Guid.Empty;
                string name, category;
                Guid parentId;
                while (reader.Read())
                {
                    // The id is parsed from its string form, so this works whether the provider
                    // returns a Guid or a string.
                    docId = Guid.Parse(reader.GetValue(0).ToString());
                    name = reader.GetString(1);
                    category = reader.GetString(2);
                    var pidValue = reader.GetValue(3);

                    // A NULL PARENTID becomes Guid.Empty, which the rest of the class treats as a
                    // root document.
                    parentId = Guid.Empty;
                    if (pidValue != DBNull.Value)
                    {
                        parentId = Guid.Parse(pidValue.ToString());
                    }

                    docs.Add(new DocumentInfo(docId, name, category, parentId));
                }
            }

            return docs;
        }

        /// <summary>
        /// The is copy document.
        /// </summary>
        /// <param name="doc">The doc.</param>
        /// <param name="allSourceDocuemnts"> The all source documents.</param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private bool IsCopyDocument(DocumentInfo doc, HashSet<Guid> allSourceDocuemnts)
        {
            // Category is checked first. A null id set means every document in a copied category
            // qualifies.
            return this.GetCopiedCategories().Contains(doc.Category) && (allSourceDocuemnts == null || allSourceDocuemnts.Contains(doc.Id));
        }

        /// <summary>
        /// The get wherrby docs list.
        /// </summary>
        /// <param name="table">
        /// The table.
        /// </param>
        /// <param name="documents">
        /// The documents.
        /// </param>
        /// <param name="columnName">
        /// The column name.
        /// </param>
        /// <returns>
        /// The <see cref="SQLMathExpression"/>.
        /// </returns>
        private static SQLMathExpression GetWherebyDocsList(
            SQLTable table, IEnumerable<DocumentInfo> documents, string columnName)
        {
            // The result is "column IN (ids)". The caller is expected to pass a non-empty document
            // list.
            return new SQLMathExpression(new ISQLOperand[]
            {
                new SQLColumn(table, columnName, DbType.Guid), SQLOperator.In,
                new SQLList(documents.Select(
                    item => new SQLConstant(item.Id)))
            });
        }

        /// <summary>
        /// The delete rows.
        /// </summary>
        /// <param name="destinationTransaction">
        /// The destination transaction.
        /// </param>
        /// <param name="tableName">
        /// The table name.
        /// </param>
        /// <param name="keyColumn">
        /// The key column.
        /// </param>
        /// <param name="documents">
        /// The documents.
        /// </param>
        private void DeleteRows(IDbTransaction destinationTransaction, string tableName, string keyColumn, IEnumerable<DocumentInfo> documents)
        {
            var deleteQuery = new Delete(tableName);
            // Only rows whose key column matches one of the given document ids are deleted.
            deleteQuery.Where = GetWherebyDocsList(deleteQuery.From, documents, keyColumn);
            SQLQueryExecutor.ExecuteNonQuery(this._destination, deleteQuery, destinationTransaction);
        }

        /// <summary>
        /// Load All document references.
        /// </summary>
        /// <returns>
        /// The <see cref="IEnumerable"/>.
        /// </returns>
        private static Dictionary<Guid, List<Guid>> LoadAllDocumentReferences(ConnectionInformation connectionInformation, HashSet<Guid> excludeDocuments = null)
        {
            var toReturn = new Dictionary<Guid, List<Guid>>();

            var query = SQLGetAllUniqueDocumentReferences();

            // Executing it without Execute Query to save memory size; do not change this code to use default logic; it will produce OutOfMemmoryExceptions.
            using (var reader = SQLQueryExecutor.ExecuteReader(connectionInformation, query))
            {
                while (reader.Read())
                {
                    // Reads columns by position: 0 is DOCUMENTID and 1 is USEDINDOCUMENTID,
                    // matching the order in SQLGetAllUniqueDocumentReferences.
                    var docId = new Guid(reader.GetValue(0).ToString());
                    var usedDocId = new Guid(reader.GetValue(1).ToString());

                    List<Guid> refDocs;

                    // The entry for the using document is created even when all of its references
                    // are excluded. In that case it maps to an empty list.
                    if (!toReturn.TryGetValue(usedDocId, out refDocs))
                    {
                        refDocs = new List<Guid>();
                        toReturn.Add(usedDocId, refDocs);
                    }

                    // References to excluded documents are dropped, so the recursion in
                    // AddCopiedDocument never reaches them.
                    if (excludeDocuments == null || !excludeDocuments.Contains(docId))
                    {
                        refDocs.Add(docId);
                    }
                }
            }

            return toReturn;
        }

        /// <summary>
        /// The sql get all unique document references.
        /// </summary>
        /// <returns></returns>
        public static Select SQLGetAllUniqueDocumentReferences()
        {
            var select1 = new Select("TBLDOCUMENTREFERENCES");
            // The column order here is relied on by index in LoadAllDocumentReferences.
            select1.Columns.Add(new SQLColumn(select1.From, "DOCUMENTID"));
            select1.Columns.Add(new SQLColumn(select1.From, "USEDINDOCUMENTID"));
            select1.Columns.Add(new SQLColumn(select1.From, "USINGTYPE"));

            var tbl1 = select1.GetTable("TBLDOCUMENT");
            select1.Columns.Add(new SQLColumn(tbl1, "DOCUMENTCATEGORY"));

            // The left outer join keeps references whose used document has no TBLDOCUMENT row. For
            // those rows DOCUMENTCATEGORY is null.
            select1.AddJoin(EJoinType.LeftOuter, tbl1, new SQLMathExpression(
                new SQLColumn(tbl1, "DOCUMENTID"), SQLOperator.Equal, new SQLColumn(select1.From, "DOCUMENTID")));

            return select1;
        }

        /// <summary>
        /// The get document columns.
        /// </summary>
        /// <returns>
        /// The <see cref="SQLColumn[]"/>.
        /// </returns>
        private static SQLColumn[] GetDocumentColumns()
        {
            return new[]
                {
                    new SQLColumn(null, "DOCUMENTID", DbType.Guid),
                    new SQLColumn(null, "DOCUMENTNAME", DbType.String) { Length = 255 },
                    new SQLColumn(null, "DOCUMENTCATEGORY", DbType.String) { Length = 255 },
                    new SQLColumn(null, "DOCUMENTDATA", DbType.Binary),
                    new SQLColumn(null, "LASTCHANGEDTIME", DbType.DateTime),
                    new SQLColumn(null, "LASTAUTHORID", DbType.Guid),
                    new SQLColumn(null, "DOCUMENTDESCRIPTION", DbType.AnsiStringFixedLength),
                    new SQLColumn(null, "PARENTID", DbType.Guid),
                    new SQLColumn(null, "OWNERID", DbType.String) {Length = 750}
                };
        }

        /// <summary>
        /// The get document attributes columns.
        /// </summary>
        /// <returns>
        /// The <see cref="SQLColumn[]"/>.
        /// </returns>
        private static SQLColumn[] GetDocAttributesColumns()
        {
            return new[]
                {
                    new SQLColumn(null, "DOCUMENTID", DbType.Guid),
                    new SQLColumn(null, "ATTRIBUTENAME", DbType.String) { Length = 750 },
                    new SQLColumn(null, "ATTRIBUTEVALUE", DbType.AnsiString),
                    new SQLColumn(null, "DOCUMENTPART", DbType.String, true, string.Empty) { Length = 500 }
                };
        }

        /// <summary>
        /// The get doc reference columns.
        /// </summary>
        /// <returns>
        /// The <see cref="SQLColumn[]"/>.
        /// </returns>
        private static SQLColumn[] GetDocReferenceColumns()
        {
            return new[]
                {
                    new SQLColumn(null, "DOCUMENTID", DbType.Guid),
                    new SQLColumn(null, "USEDINDOCUMENTID", DbType.String) { Length = 255 },
                    new SQLColumn(null, "DOCUMENTPART", DbType.AnsiString),
                    new SQLColumn(null, "USINGTYPE", DbType.String, true, string.Empty) { Length = 255 },
                    new SQLColumn(null, "COMMENT", DbType.String, true, string.Empty) { Length = 255 }
                };
        }

        /// <summary>
        /// internal for UnitTests
        /// </summary>
        /// <param name="connectionInformation"></param>
        /// <returns></returns>
        internal static Dictionary<DocumentDescriptor, Guid[]> GetProjectDocumentsWithReference(ConnectionInformation connectionInformation)
        {
            var refs = LoadAllDocumentReferences(connectionInformation);
            // A document with no outgoing references gets an empty array instead of being left
            // out.
            return GetDocuments(connectionInformation).Select(d => new DocumentDescriptor(d.Id, d.Category, d.Name, false, d.ParentId)).ToDictionary(d => d, d => refs.ContainsKey(d.Id) ? refs[d.Id].ToArray() : new Guid[0]);
        }

        #endregion

        #region Nested classes

        /// <summary>
        /// The document information.
        /// </summary>
        private class DocumentInfo
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="DocumentInfo"/> class.
            /// </summary>
            /// <param name="id">
            /// The id.
            /// </param>
            /// <param name="name">
            /// The name.
            /// </param>
            /// <param name="category">
            /// The category.
            /// </param>
            /// <param name="parentId">
            /// The parent id.
            /// </param>
            public DocumentInfo(Guid id, string name, string category, Guid parentId)
            {
                this.Id = id;
                this.Name = name;
                this.Category = category;
                this.ParentId = parentId;
            }

            /// <summary>
            /// Gets the id.
            /// </summary>
            public Guid Id { get; private set; }

            /// <summary>
            /// Gets the name.
            /// </summary>
            public string Name { get; private set; }

            /// <summary>
            /// Gets the category.
            /// </summary>
            public string Category { get; private set; }

            /// <summary>
            /// Gets the parent id.
            /// </summary>
            public Guid ParentId { get; private set; }
        }

        /// <summary>
        /// The transaction document storage.
        /// </summary>
        private class TransactionDocumentStorage : DirectDocumentStorage
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="TransactionDocumentStorage"/> class.
            /// </summary>
            /// <param name="information">
            /// The information.
            /// </param>
            /// <param name="type">
            /// The type.
            /// </param>
            public TransactionDocumentStorage(ConnectionInformation information, EStorageType type)
                : base(information, type, null)
            {
                // Audit is disabled for the writes this storage makes during the merge.
                this.UseAudit = false;
            }

            /// <summary>
            /// The begin transaction.
            /// </summary>
            /// <param name="transaction">
            /// The transaction.
            /// </param>
            public void BeginTransaction(IDbTransaction transaction)
            {
                // Reuses the caller's transaction instead of opening a new one, so the repository
                // work commits or rolls back together with the merge.
                this.Repository.BeginTransaction(transaction);
            }
        }

        #endregion
    }
}
