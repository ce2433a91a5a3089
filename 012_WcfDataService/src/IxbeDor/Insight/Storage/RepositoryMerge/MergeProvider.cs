/*
 * Copies a chosen set of documents from an external repository database into a destination one,
 * all inside one transaction on the destination. The constructor fixes both connections, the
 * optional selection and the set of protected ids, and later steps only read these. Execute works
 * out which items to take: the selection is widened along parent links and the reference table. It
 * then gives clashing destination items new names and new database table names, and deletes the
 * destination's rows for the copied ids. Last, it bulk-copies the document, reference and
 * attribute rows and reloads the data of dynamic translation tables. Renaming must come before the
 * delete and copy, while the destination still holds only its own rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Interfaces;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataDefs.Process.Interfaces;
using IxbeDor.Insight.DataDefs.TranslationTables;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.Storage.Repository;
using IxbeDor.Insight.Storage.TranslationTablesStorage;

namespace IxbeDor.Insight.Storage.RepositoryMerge
{
    public partial class MergeProvider
    {
        #region Data

        private readonly ConnectionInformation _external;
        private readonly ConnectionInformation _destination;
        /// <summary>
        /// Null means no selection, so every external document in a listed category is copied; the
        /// constructor removes protected ids from it.
        /// </summary>
        private HashSet<Guid> _sourceDocuments;     // Document to be copied
        /// <summary>
        /// Ids checked against both an item's own id and its parent id; a match keeps the item and
        /// its children out of the copy.
        /// </summary>
        private HashSet<Guid> _notOverwriteDocuments;   // Documents whose content cannot be changed

        #endregion

        #region Public 

        /// <summary>
        /// The check compares object identity, so it rejects only the same ConnectionInformation
        /// instance passed for both sides.
        /// </summary>
        public MergeProvider(ConnectionInformation baseConnection, ConnectionInformation externalBase, IEnumerable<Guid> sourceDocuments, IEnumerable<Guid> notOverwriteDocuments)
        {
            if (ReferenceEquals(externalBase, baseConnection))
            {
                throw new InvalidOperationException("Target connection is used as the source");
            }

            _external = externalBase;
            _destination = baseConnection;

            if (sourceDocuments != null)
            {
                _sourceDocuments = sourceDocuments.ToHashSet();
            }

            if (notOverwriteDocuments != null)
            {
                _notOverwriteDocuments = notOverwriteDocuments.ToHashSet();
                // Protected ids leave the selection: a selection of {A, B} with B protected
                // becomes {A}. With no selection, the field stays null.
                if (_sourceDocuments != null)
                    _sourceDocuments.RemoveWhere(id => _notOverwriteDocuments.Contains(id));
            }
        }

        /// <summary>
        /// Whitelist used by IsCopyDocument: an item whose category is missing here is never
        /// copied, even when the reference closure reached it.
        /// </summary>
        IEnumerable<string> GetCopiedCategories()
        {
            return new[] {"Folder", "DataSourceTable", "DataSource", "DataSourceWSMethod", "WSDataSource",
                "TranslationTable", "Parameter", "Constant", "Record", "DataCachingAccelerator",
                "MetricPreProcessed" , "OlapMetricDocument", "MetricOnDemand", "MetricDerived", "MetricBasic", "Process", "ExecutionPlan"};
        }

        string[] GetNotRenamedCategories()
        {
            return new[] {"DataSourceTable", "DataSourceWSMethod"};
        }
        
        /// <summary>
        /// Returns null when there is no selection, which IsCopyDocument reads as "no id filter".
        /// The reference map is loaded without rows whose DOCUMENTID is protected, so the closure
        /// never walks into them.
        /// </summary>
        HashSet<Guid> GetCopiedDocuments()
        {
            if (_sourceDocuments == null)
                return null;

            var allDocuments = GetDocuments(_external);
            var selectedReferences = LoadAllDocumentReferences(_external, _notOverwriteDocuments);
            return GetCopiedDocuments(_sourceDocuments, allDocuments.ToDictionary(d => d.Id, d => d), selectedReferences);
        }

        /// <summary>
        /// Two passes fill one set. First, every source item whose parent is a selected item is
        /// added, together with its own closure. Then each selected item is added with its closure.
        /// The shared set stops any item from being walked twice.
        /// </summary>
        HashSet<Guid> GetCopiedDocuments(HashSet<Guid> selectedDocs, Dictionary<Guid, DocumentInfo> allSourceDocuments, Dictionary<Guid, List<Guid>> allSourceReference)
        {
            var copiedDocuments = new HashSet<Guid>();

            //first - all documents which use selected documents must be copied also
            foreach (var doc in allSourceDocuments.Values)
            {
                // Guid.Empty marks an item with no parent, so it can't match a selected id.
                if(doc.ParentId!=Guid.Empty && selectedDocs.Contains(doc.ParentId))
                    AddCopiedDocument(doc.Id, copiedDocuments, allSourceDocuments, allSourceReference);
            }

            // second - all documents which selected document use should be copied
            foreach (var doc in selectedDocs)
                AddCopiedDocument(doc, copiedDocuments, allSourceDocuments, allSourceReference);
            
            return copiedDocuments;
        }

        /// <summary>
        /// Depth-first walk that adds an item, then every DOCUMENTID listed under its id in the
        /// reference map, then its parent chain. Empty, already-visited and unknown ids end the
        /// branch. Example: A is selected, a row has USEDINDOCUMENTID A and DOCUMENTID B, and B's
        /// parent is folder F. If nothing is protected, the set becomes {A, B, F}.
        /// </summary>
        void AddCopiedDocument(Guid docId, HashSet<Guid> copiedDocuments, Dictionary<Guid, DocumentInfo> allSourceDocuments, Dictionary<Guid, List<Guid>> allSourceReference)
        {
            if (docId == Guid.Empty || copiedDocuments.Contains(docId) || !allSourceDocuments.TryGetValue(docId, out var docInfo))
                return;

            // An item that is protected or whose parent is protected is skipped, and its references
            // and parent chain are not followed.
            if (_notOverwriteDocuments!= null && (_notOverwriteDocuments.Contains(docInfo.Id) || _notOverwriteDocuments.Contains(docInfo.ParentId))) 
                return;

            // The id is added before the recursion, so a reference cycle such as A→B→A ends when
            // the walk reaches A again.
            copiedDocuments.Add(docInfo.Id);
            if (allSourceReference.TryGetValue(docInfo.Id, out var usedDocs))
                foreach (var usedDoc in usedDocs)
                    AddCopiedDocument(usedDoc, copiedDocuments, allSourceDocuments, allSourceReference);
            AddCopiedDocument(docInfo.ParentId, copiedDocuments, allSourceDocuments, allSourceReference);
        }

        /// <summary>
        /// Both connections are opened, but only the destination has a transaction; reads from the
        /// external side run outside it.
        /// </summary>
        public void Execute()
        {
            using (var destinationConnection = ConnectionManager.GetDBConnection(_destination))
            using (var externalConnection = ConnectionManager.GetDBConnection(_external))
            {
                ConnectionManager.OpenConnection(destinationConnection, _destination);
                ConnectionManager.OpenConnection(externalConnection, _external);
                // Every change below joins this transaction and commits together; any exception
                // rolls it all back and is rethrown.
                var transaction = destinationConnection.BeginTransaction();
                try
                {
                    var copiedDocs = GetCopiedDocuments();
                    // The external document list is read again here and filtered by category, by
                    // the computed set and by protection.
                    var documents = GetDocuments(_external).Where(d=>IsCopyDocument(d, copiedDocs)).ToList();
                    // With no qualifying document, no statement runs and Commit isn't called.
                    if (documents.Any())
                    {
                        // Both renames skip the copied ids, so the destination rows about to be
                        // deleted keep their names and only other items are moved aside.
                        RenameOldDocuments(documents, transaction);
                        RenameOldDBNames(documents, transaction);
                        // Reference and attribute rows are removed before the document rows they
                        // belong to; references are matched on USEDINDOCUMENTID.
                        DeleteRows(transaction, "TBLDOCUMENTREFERENCES", "USEDINDOCUMENTID", documents);
                        DeleteRows(transaction, "TBLDOCUMENTATTRIBUTES", "DOCUMENTID", documents);
                        DeleteRows(transaction, "TBLDOCUMENT", "DOCUMENTID", documents);

                        // Only this call goes through the batching overload, 10 ids per SELECT,
                        // with an empty progress step. The next two copy every id in one IN list.
                        CopyDocuments(transaction, externalConnection, "TBLDOCUMENT", GetDocumentColumns(), "DOCUMENTID", documents,()=> { });
                        CopyDocuments(transaction, externalConnection, "TBLDOCUMENTREFERENCES", GetDocReferenceColumns(), "USEDINDOCUMENTID", documents);
                        CopyDocuments(transaction, externalConnection, "TBLDOCUMENTATTRIBUTES", GetDocAttributesColumns(), "DOCUMENTID", documents);
                        // Runs last, because it loads the translation table items from the
                        // destination rows copied just above.
                        CopyExternalTranslationTable(transaction, externalConnection, documents);

                        transaction.Commit();
                    }
                }
                catch (Exception)
                {
                    if(transaction != null)
                        transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// A destination item (not one of the copied ids) whose category and name an incoming item
        /// has gets a free name "name (n)", so names stay unique in their category after the copy.
        /// </summary>
        void RenameOldDocuments(IEnumerable<DocumentInfo> copiedDocs, IDbTransaction destinationTransaction)
        {
            // Names are grouped per category and compared without regard to case. Incoming names
            // are included, so a new name can't clash with an item about to arrive.
            var incoming = copiedDocs.ToList();
            var incomingIds = incoming.Select(d => d.Id).ToHashSet();
            var existing = GetDocuments(_destination, destinationTransaction).ToList();
            var names = existing.Concat(incoming)
                .GroupBy(d => d.Category)
                .ToDictionary(g => g.Key, g => new HashSet<string>(g.Select(d => d.Name), StringComparer.OrdinalIgnoreCase));
            // Only destination items that stay, and whose category and name match an incoming
            // item, are renamed. Category is compared exactly, name ignoring case.
            foreach (var old in existing.Where(e => !incomingIds.Contains(e.Id)
                && incoming.Any(d => d.Category == e.Category && string.Equals(d.Name, e.Name, StringComparison.OrdinalIgnoreCase))))
            {
                // Example: the destination has "Sales" and "Sales (1)", and "Sales" is incoming.
                // "Sales (1)" is taken, so the old item becomes "Sales (2)".
                var number = 1;
                string newName;
                do
                {
                    newName = string.Format("{0} ({1})", old.Name, number++);
                }
                while (names[old.Category].Contains(newName));
                // The new name is recorded at once, so a second renamed item in the same category
                // picks the next free number.
                names[old.Category].Add(newName);
                var update = new Update("TBLDOCUMENT");
                update.AddColumn("DOCUMENTNAME", new SQLParameter(DbType.String, newName));
                // Only DOCUMENTNAME changes; the item keeps its id, and rows that point to it stay
                // valid.
                update.Where.AddOperands(new SQLColumn(update.Table, "DOCUMENTID"), SQLOperator.Equal, new SQLParameter(DbType.Guid, old.Id));
                SQLQueryExecutor.ExecuteNonQuery(_destination, update, destinationTransaction);
            }
        }

        /// <summary>
        /// A destination item (not one of the copied ids) bound to a database name an incoming
        /// item has gets a free name "name_n": its table is renamed (when it exists) and the item
        /// saved with the new name, in the destination transaction.
        /// </summary>
        void RenameOldDBNames(IEnumerable<DocumentInfo> copiedDocs, IDbTransaction destinationTransaction)
        {
            var incoming = copiedDocs.ToList();
            var incomingIds = incoming.Select(d => d.Id).ToHashSet();
            // The external storage is used only to load the incoming items and read their database
            // names; it is closed in the finally block.
            var source = new DirectDocumentStorage(_external);
            var storage = new TransactionDocumentStorage(_destination, EStorageType.MSSQL);
            try
            {
                var incomingNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var doc in incoming)
                {
                    IIdentifiable document;
                    if (source.TryLoadDocument(doc.Id, doc.Name, out document, doc.Category) && !string.IsNullOrEmpty((document as IDBName)?.DBName))
                    {
                        incomingNames.Add(((IDBName)document).DBName);
                    }
                }
                // If no incoming item has a database name, the method returns before the
                // destination storage joins the transaction.
                if (incomingNames.Count == 0)
                {
                    return;
                }
                // Loads and saves through this storage run inside the merge transaction, so a
                // later failure undoes the renames as well.
                storage.BeginTransaction(destinationTransaction);
                var existing = new List<IIdentifiable>();
                foreach (var doc in GetDocuments(_destination, destinationTransaction).Where(d => !incomingIds.Contains(d.Id)))
                {
                    IIdentifiable document;
                    if (storage.TryLoadDocument(doc.Id, doc.Name, out document, doc.Category) && document is IDBName)
                    {
                        existing.Add(document);
                    }
                }
                // The taken set holds names from both sides, so a new name avoids every database
                // name present after the copy.
                var used = new HashSet<string>(incomingNames.Concat(existing.Select(d => ((IDBName)d).DBName).Where(n => n != null)), StringComparer.OrdinalIgnoreCase);
                // Example: an existing item and an incoming one both use "Orders", and "Orders_1"
                // is already taken. The existing item moves to "Orders_2".
                foreach (var document in existing.Where(d => ((IDBName)d).DBName != null && incomingNames.Contains(((IDBName)d).DBName)))
                {
                    var named = (IDBName)document;
                    var number = 1;
                    string newName;
                    do
                    {
                        newName = string.Format("{0}_{1}", named.DBName, number++);
                    }
                    while (used.Contains(newName));
                    used.Add(newName);
                    // The table is renamed only if it exists in the destination; the item's stored
                    // name is changed either way.
                    if (ConnectionManager.IsTableExist(_destination, named.DBName, destinationTransaction))
                    {
                        SQLQueryExecutor.ExecuteNonQuery(_destination, new RenameTable(named.DBName, newName), destinationTransaction);
                    }
                    named.DBName = newName;
                    storage.SaveDocument(document, null);
                }
            }
            finally
            {
                source.Close();
            }
        }

        void CopyExternalTranslationTable(IDbTransaction destinationTransaction, IDbConnection externalConnection, IEnumerable<DocumentInfo> copiedDocs)
        {
            // Only copied items of category TranslationTable count; the next line also keeps only
            // the dynamic kind.
            var newTranslationTables = copiedDocs.Where(d => d.Category == "TranslationTable").Select(d => d.Id).ToHashSet();
            var storage = new TransactionDocumentStorage(_destination, EStorageType.MSSQL);
            storage.BeginTransaction(destinationTransaction);

            // The items come from the destination storage, which sees the rows copied earlier in
            // the same transaction.
            var tranTables = storage.GetAllDocuments<TranslationTable>().Where(t => newTranslationTables.Contains(t.Id) && t.TableKind == ETranslationTableKind.Dynamic);
            foreach (var translationTable in tranTables)
            {
                // The dimension data is read from the destination's current table and passed to
                // Merge, which also runs in the destination transaction, before that table is
                // emptied.
                var dimensionData = TranslationTablesReader.ReadDimensionEvents(_destination, translationTable, null);
                BaseTranslationTablesDataProvider.Merge(translationTable, dimensionData, _destination, false, storage, destinationTransaction.Connection, destinationTransaction);
                // The destination table is cleared and then filled with every row of the external
                // table of the same name. No filter is used, and the columns are the items'
                // database names.
                var delete = new Delete(translationTable.DBName);
                SQLQueryExecutor.ExecuteNonQuery(_destination, delete, destinationTransaction);
                var columns = translationTable.Items.Select(dItem => new SQLColumn(null, dItem.DBName)).ToArray();
                CopyTable(destinationTransaction, externalConnection, translationTable.DBName, columns);
            }
        }

        /// <summary>
        /// Copies in batches so each SELECT's IN list has at most 10 ids, and calls stepProgress
        /// after each batch.
        /// </summary>
        void CopyDocuments(IDbTransaction destinationTransaction, IDbConnection externalConnection, string tableName, SQLColumn[] columns, string filterDocumentColumn, IEnumerable<DocumentInfo> documents, Action stepProgress)
        {
            var parts = Split(documents, 10);
			foreach (var part in parts)
            {
                CopyDocuments(destinationTransaction, externalConnection, tableName, columns, filterDocumentColumn, part);
                stepProgress();
            }
        }

        /// <summary>
        /// Groups items by index divided by partSize: 23 items with size 10 give groups of 10, 10
        /// and 3. An empty source gives no groups, and a partSize of 0 throws
        /// DivideByZeroException.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Split<T>(IEnumerable<T> source, int partSize)
        {
            return source.Select((x, i) => new { Index = i, Value = x })
                .GroupBy(x => x.Index / partSize)
                .Select(x => x.Select(v => v.Value));
        }
        
        void CopyDocuments(IDbTransaction destinationTransaction, IDbConnection externalConnection, string tableName, SQLColumn[] columns, string filterDocumentColumn, IEnumerable<DocumentInfo> documents)
        {
            // Narrows the SELECT to rows whose filterDocumentColumn is one of the given document
            // ids.
            CopyTable(destinationTransaction, externalConnection, tableName, columns, table => GetWherebyDocsList(table, documents, filterDocumentColumn)); 
        }

        /// <summary>
        /// One column array serves as the SELECT list and the INSERT list, so each row's values
        /// come back in the order the insert expects.
        /// </summary>
        void CopyTable(IDbTransaction destinationTransaction, IDbConnection externalConnection, string tableName,  SQLColumn[] columns,
           Func<SQLTable, SQLMathExpression> getWhereCondition = null)
        {
            // Prepare target sql statement
            var insert = new FastInsert(tableName, false);
            // The same column objects are bound first to the insert table and then to the select
            // table before each statement takes them.
            AddTableToColumn(columns, insert.Table);
            insert.Columns.AddRange(columns);

            // Prepare source sql statement
            var select = new Select (tableName);
            AddTableToColumn(columns, select.From);
            select.Columns.AddRange(columns);
            if (getWhereCondition != null)
                select.Where = getWhereCondition(select.From);

            // Copy data
            using (var reader = SQLQueryExecutor.ExecuteReader(_external, select, externalConnection, null))
            {
                // All matching rows are buffered into the insert first, then sent to the
                // destination in one statement within its transaction.
                while (reader.Read())
                {
                    var values = new object[columns.Length];
                    reader.GetValues(values);
                    insert.AddRow(values);
                }

                SQLQueryExecutor.ExecuteNonQuery(_destination, insert, destinationTransaction);
            }
        }

        static void AddTableToColumn(IEnumerable<SQLColumn> refColumns, SQLTable table)
        {
            foreach (var refColumn in refColumns)
            {
                refColumn.Table = table;
            }
        }

        /// <summary>
        /// The transaction is passed when reading the destination during Execute, so the read runs
        /// on the open transaction and sees its earlier changes.
        /// </summary>
        static IEnumerable<DocumentInfo> GetDocuments(ConnectionInformation connectionInfo, IDbTransaction transaction = null)
        {
            var columns = new[] 
                {
                    new SQLColumn(null, "DOCUMENTID", DbType.Guid), 
                    new SQLColumn(null, "DOCUMENTNAME", DbType.String) {Length = 255},
                    new SQLColumn(null, "DOCUMENTCATEGORY", DbType.String) {Length = 255}, 
                    new SQLColumn(null, "PARENTID", DbType.Guid), 
                };
            var select = new Select("TBLDOCUMENT", columns);
            AddTableToColumn(columns, select.From);
            var documentsNames = new List<DocumentInfo>();
            using (var reader = SQLQueryExecutor.ExecuteReader(connectionInfo, select, transaction))
            {
                while (reader.Read())
                {
                    // The id goes through ToString and Guid.Parse, so this works whether the
                    // provider returns a Guid or its text.
                    var id =Guid.Parse(reader.GetValue(0).ToString());
                    var name = reader.GetString(1);
                    var category = reader.GetString(2);
                    var value = reader.GetValue(3);
                    var parentId = Guid.Empty;
                    // A null PARENTID becomes Guid.Empty, which the rest of the class treats as
                    // "no parent".
                    if (value != DBNull.Value)
                    {
                        parentId = Guid.Parse(value.ToString());
                    }
                    documentsNames.Add(new DocumentInfo(id, name, category, parentId));
                }
            }

            return documentsNames;
        }

        /// <summary>
        /// Read-only snapshot of one TBLDOCUMENT row's id, name, category and parent, used for
        /// selection, filtering and renaming.
        /// </summary>
        class DocumentInfo
        {
            public DocumentInfo(Guid id, string name, string category, Guid parentId)
            {
                Id = id;
                Name = name;
                Category = category;
                ParentId = parentId;
            }

            public Guid Id { get; private set; }
            public string Name { get; private set; }
            public string Category { get; private set; }
            public Guid ParentId { get; private set; }
        }

        /// <summary>
        /// Example: a Folder item in the computed set whose parent is protected is rejected by the
        /// last condition.
        /// </summary>
        bool IsCopyDocument(DocumentInfo doc, HashSet<Guid> allSourceDocuemnts)
        {
            // An item is copied only if its category is listed, neither it nor its parent is
            // protected and, when there is a selection, it is in the computed set.
            return GetCopiedCategories().Contains(doc.Category) && (allSourceDocuemnts == null || allSourceDocuemnts.Contains(doc.Id))
                && (_notOverwriteDocuments == null || (!_notOverwriteDocuments.Contains(doc.Id) && !_notOverwriteDocuments.Contains(doc.ParentId)));
        }

        /// <summary>
        /// Builds "column IN (id, id, …)" with one constant per document, in document order.
        /// </summary>
        static SQLMathExpression GetWherebyDocsList(SQLTable table, IEnumerable<DocumentInfo> documents, string columnName)
        {
            return new SQLMathExpression(new SQLColumn(table, columnName, DbType.Guid),
                                          SQLOperator.In,
                                          new SQLList(documents.Select(item => new SQLConstant(item.Id))));
        }

        /// <summary>
        /// Deletes only in the destination, within the merge transaction.
        /// </summary>
        void DeleteRows(IDbTransaction destinationTransaction, string tableName, string keyColumn, IEnumerable<DocumentInfo> documents)
        {
            var sqlDelete = new Delete(tableName);
            sqlDelete.Where = GetWherebyDocsList(sqlDelete.From, documents, keyColumn);
            SQLQueryExecutor.ExecuteNonQuery(_destination, sqlDelete, destinationTransaction);
        }
        
        /// <summary>
        /// Builds a map from USEDINDOCUMENTID to the DOCUMENTIDs listed with it. An excluded
        /// DOCUMENTID is left out of the list, but its key is still created, so it may map to an
        /// empty list.
        /// </summary>
        static Dictionary<Guid, List<Guid>> LoadAllDocumentReferences(ConnectionInformation connectionInformation, HashSet<Guid> excludeDocuments = null)
        {
            var references = new Dictionary<Guid, List<Guid>>();
            var selectSQL = SQLGetAllUniqueDocumentReferences();
            using (var reader = SQLQueryExecutor.ExecuteReader(connectionInformation, selectSQL))
            {
                while (reader.Read())
                {
                    // The right join gives a row for each document with no reference row, and
                    // these rows hold nulls; they are skipped.
                    if (reader.IsDBNull(0) || reader.IsDBNull(1))
                        continue;
                    var documentId = new Guid(reader.GetValue(0).ToString());
                    var usedDocId = new Guid(reader.GetValue(1).ToString());
                    List<Guid> docIds;
                    if (!references.TryGetValue(usedDocId, out docIds))
                    {
                        docIds = new List<Guid>();
                        references.Add(usedDocId, docIds);
                    }
                    if (excludeDocuments == null || !excludeDocuments.Contains(documentId))
                        docIds.Add(documentId);
                }
            }
            return references;
        }

        public static Select SQLGetAllUniqueDocumentReferences()
        {
            // Reads reference rows right-joined to TBLDOCUMENT on DOCUMENTID.
            // LoadAllDocumentReferences reads only the first two columns; USINGTYPE and
            // DOCUMENTCATEGORY ride along.
            var selectSQL = new Select("TBLDOCUMENTREFERENCES");
            selectSQL.Columns.Add(new SQLColumn(selectSQL.From , "DOCUMENTID"));
            selectSQL.Columns.Add(new SQLColumn(selectSQL.From, "USEDINDOCUMENTID"));
            selectSQL.Columns.Add(new SQLColumn(selectSQL.From, "USINGTYPE"));
            //add additional document info for next processing
            var documentTable = selectSQL.GetTable("TBLDOCUMENT");
            selectSQL.Columns.Add(new SQLColumn(documentTable, "DOCUMENTCATEGORY"));
            selectSQL.AddJoin(EJoinType.RightJoin, documentTable, new SQLMathExpression(new SQLColumn(documentTable, "DOCUMENTID"), SQLOperator.Equal, new SQLColumn(selectSQL.From, "DOCUMENTID")));
            return selectSQL;
        }

        /// <summary>
        /// Column order sets both the SELECT and the INSERT order for TBLDOCUMENT, so both
        /// statements stay aligned whenever this list changes.
        /// </summary>
        static SQLColumn[] GetDocumentColumns()
        {
            return new SQLColumn[] 
                {
                                new SQLColumn(null, "DOCUMENTID", DbType.Guid),
                                new SQLColumn(null, "DOCUMENTNAME", DbType.String) { Length = 255 },
                                new SQLColumn(null, "DOCUMENTCATEGORY", DbType.String) { Length = 255 },
                                new SQLColumn(null, "DOCUMENTDATA", DbType.Binary),
                                new SQLColumn(null, "LASTCHANGEDTIME", DbType.DateTime),
                                new SQLColumn(null, "LASTAUTHORID", DbType.Guid),
                                new SQLColumn(null, "DOCUMENTDESCRIPTION", DbType.AnsiStringFixedLength),
                                new SQLColumn(null, "PARENTID", DbType.Guid),
                                new SQLColumn(null, "OWNERID", DbType.String) { Length = 750 }
                    };
        }

        /// <summary>
        /// The columns copied for TBLDOCUMENTATTRIBUTES, one array used for both the read and the
        /// write.
        /// </summary>
        static SQLColumn[] GetDocAttributesColumns()
        {
            return new SQLColumn[] 
                {
                                new SQLColumn(null, "DOCUMENTID", DbType.Guid),
                                new SQLColumn(null, "ATTRIBUTENAME", DbType.String) { Length = 750 },
                                new SQLColumn(null, "ATTRIBUTEVALUE", DbType.AnsiString),
                                new SQLColumn(null, "DOCUMENTPART", DbType.String, false, defaultValue:""){ Length = 500 }
                    };
        }

        /// <summary>
        /// The columns copied for TBLDOCUMENTREFERENCES, matched in Execute on USEDINDOCUMENTID.
        /// </summary>
        static SQLColumn[] GetDocReferenceColumns()
        {
            return new SQLColumn[]
                {
                    new SQLColumn(null, "DOCUMENTID", System.Data.DbType.Guid),
                    new SQLColumn(null, "USEDINDOCUMENTID", System.Data.DbType.String) { Length = 255 },
                    new SQLColumn(null, "DOCUMENTPART", System.Data.DbType.AnsiString),
                    new SQLColumn(null, "USINGTYPE", System.Data.DbType.String, false, defaultValue: "") { Length = 255 },
                    new SQLColumn(null, "COMMENT", System.Data.DbType.String, false, defaultValue: "") { Length = 255 }
                    
                };
        }

        #endregion       

        /// <summary>
        /// Maps each document to the DOCUMENTIDs listed under its id in the reference map, or to an
        /// empty array when it has no entry. No ids are excluded here.
        /// </summary>
        internal static Dictionary<DocumentDescriptor, Guid[]> GetProjectDocumentsWithReference(ConnectionInformation connectionInformation)
        {
            var refs = LoadAllDocumentReferences(connectionInformation);
            return GetDocuments(connectionInformation)
                .Select(d => new DocumentDescriptor(d.Id, d.Category, d.Name, false, d.ParentId))
                .ToDictionary(d => d, d => refs.ContainsKey(d.Id) ? refs[d.Id].ToArray() : new Guid[0]);
        }

        /// <summary>
        /// Document storage on the destination with auditing turned off. Callers hand it an open
        /// transaction through BeginTransaction before use, so its loads and saves join the merge.
        /// </summary>
        class TransactionDocumentStorage : DirectDocumentStorage
        {
            public TransactionDocumentStorage(ConnectionInformation information, EStorageType type) :base(information)
            {
                SetDataBaseType(type);
                UseAudit = false;
            }

            public void BeginTransaction(IDbTransaction transaction)
            {
                Repository.BeginTransaction(transaction);
            }
        }
    }
}
