/*
 * Persists documents across three tables (document rows with their body, attribute rows and
 * reference rows) and reads them back as DocumentContainer objects. The current connection and
 * transaction live in _connectionStorage, and every query helper runs in that transaction when one
 * is set, otherwise on a connection of its own for that single call. Public writes go through
 * InTransaction, which joins an open transaction or opens, commits and rolls back its own, so that
 * a Save or Delete lands its document, attribute and reference statements together. Reads fold
 * several result rows per document into one container and then fill references with a separate
 * query. An optional in-memory id/name index shortens existence checks, and Save and Delete keep
 * it up to date.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.Common.Exceptions;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using log4net;

namespace IxbeDor.Insight.Storage.Repository
{
    /// <summary>
    /// Stores documents as rows of TBLDOCUMENT with their attributes in TBLDOCUMENTATTRIBUTES and the
    /// references they hold in TBLDOCUMENTREFERENCES. Work runs in the open transaction when there is
    /// one (BeginTransaction / TryBeginTransaction), otherwise each call uses its own connection.
    /// </summary>
    public class DBRepository : IDisposable
    {
        private const string DocumentTable = "TBLDOCUMENT";
        private const string AttributesTable = "TBLDOCUMENTATTRIBUTES";
        private const string ReferencesTable = "TBLDOCUMENTREFERENCES";

        private static readonly ILog Logger = LogManager.GetLogger(typeof(DBRepository));

        private readonly ConnectionInformation _information;
        private readonly AuditEngine _auditEngine;
        /// <summary>
        /// Null while no transaction is open; it holds the connection and the transaction that all
        /// helpers use while one is open.
        /// </summary>
        private ConnectionStorage _connectionStorage;
        /// <summary>
        /// A new value is made each time a transaction begins and is stamped into every audit
        /// entry, so the entries written in one transaction share it.
        /// </summary>
        private Guid _transactionId = Guid.NewGuid();
        /// <summary>
        /// Null means no index is in use and every existence check goes to the database.
        /// </summary>
        private Dictionary<Guid, string> _documentIndex;

        public DBRepository(ConnectionInformation information)
        {
            _information = information;
            _auditEngine = new AuditEngine(information);
        }

        public ConnectionInformation ConnectionInformation
        {
            get { return _information; }
        }

        public AuditEngine AuditEngine
        {
            get { return _auditEngine; }
        }

        public bool UseAudit
        {
            get { return _auditEngine.UseAudit; }
            set { _auditEngine.UseAudit = value; }
        }

        private IDbTransaction Transaction
        {
            // Returns null both when no storage is set and after EndTransaction has cleared the
            // storage's transaction.
            get { return _connectionStorage == null ? null : _connectionStorage.Transaction; }
        }

        #region Transactions

        /// <summary>
        /// Joins a transaction owned by the caller; Commit and Rollback finish it, Close leaves it.
        /// </summary>
        public void BeginTransaction(IDbTransaction transaction)
        {
            // Marking the connection as external makes EndTransaction and Close only drop this
            // storage, so the caller's connection is never disposed here; Commit and Rollback
            // still act on the caller's transaction. An existing storage is replaced, not closed.
            _connectionStorage = new ConnectionStorage(transaction.Connection, this)
            {
                Transaction = transaction,
                ExternalConnection = true
            };
            // A fresh id keeps the audit entries of this transaction apart from earlier ones.
            _transactionId = Guid.NewGuid();
        }

        /// <summary>
        /// Opens a connection with a transaction unless one is open already; only a call that
        /// returned true should commit or roll back.
        /// </summary>
        public bool TryBeginTransaction()
        {
            // Returning false when a transaction is already open lets nested calls leave the
            // commit or rollback to the outermost caller that got true.
            if (Transaction != null)
            {
                return false;
            }
            IDbConnection connection = ConnectionManager.GetDBConnection(_information);
            ConnectionManager.OpenConnection(connection, _information);
            // Unlike BeginTransaction, this does not set ExternalConnection, so EndTransaction
            // disposes this storage together with the connection opened just above.
            _connectionStorage = new ConnectionStorage(connection, this)
            {
                Transaction = connection.BeginTransaction()
            };
            _transactionId = Guid.NewGuid();
            return true;
        }

        public void Commit()
        {
            ConnectionStorage storage = _connectionStorage;
            // With nothing open, Commit does nothing.
            if (storage == null)
            {
                return;
            }
            if (storage.Transaction != null)
            {
                storage.Transaction.Commit();
            }
            // If the commit itself throws, this line is not reached and the storage stays set;
            // inside InTransaction, the catch then calls Rollback, which ends it.
            EndTransaction(storage);
        }

        public void Rollback()
        {
            ConnectionStorage storage = _connectionStorage;
            if (storage == null)
            {
                return;
            }
            try
            {
                // A transaction whose Connection is null has already been finished under ADO.NET,
                // so it is not rolled back a second time.
                if (storage.Transaction != null && storage.Transaction.Connection != null)
                {
                    storage.Transaction.Rollback();
                }
            }
            finally
            {
                // In finally, so the storage is released even when the rollback itself throws.
                EndTransaction(storage);
            }
        }

        private void EndTransaction(ConnectionStorage storage)
        {
            // Clearing the transaction first makes the Transaction property return null from here
            // on, so the next TryBeginTransaction opens a new one.
            storage.Transaction = null;
            if (storage.ExternalConnection)
            {
                // Only this repository's reference is dropped; the caller's connection stays open.
                RemoveConnectionStorage();
            }
            else
            {
                storage.Dispose();
            }
        }

        internal void RemoveConnectionStorage()
        {
            _connectionStorage = null;
        }

        /// <summary>
        /// Rolls back a transaction this repository opened itself and closes its connection.
        /// </summary>
        public void Close()
        {
            ConnectionStorage storage = _connectionStorage;
            if (storage == null)
            {
                return;
            }
            // A joined transaction is neither rolled back nor closed; it stays with its owner.
            if (storage.ExternalConnection)
            {
                RemoveConnectionStorage();
                return;
            }
            // Anything not committed yet is rolled back, and Rollback then disposes the storage of
            // the repository's own connection; Dispose relies on this, so a using block that ends
            // without Commit discards the work.
            Rollback();
        }

        public void Dispose()
        {
            Close();
        }

        #endregion

        #region Query helpers

        private int ExecuteNonQuery(ISQLQuery query)
        {
            IDbTransaction transaction = Transaction;
            // Without a transaction, each statement runs on its own and takes effect immediately.
            return transaction != null
                ? SQLQueryExecutor.ExecuteNonQuery(_information, query, transaction)
                : SQLQueryExecutor.ExecuteNonQuery(_information, query);
        }

        private ReaderWrapper ExecuteReader(ISQLQuery query)
        {
            IDbTransaction transaction = Transaction;
            // Without a transaction, the reader owns its connection and closes it when disposed;
            // every caller in this class disposes readers in a using block.
            return transaction != null
                ? SQLQueryExecutor.ExecuteReader(_information, query, transaction)
                : SQLQueryExecutor.ExecuteReaderWithCloseConnection(_information, query);
        }

        /// <summary>
        /// Runs the action in the open transaction, or in one of its own that is committed at the
        /// end and rolled back on error.
        /// </summary>
        private T InTransaction<T>(Func<T> action)
        {
            // A false result means the call is nested inside an open transaction, so commit or
            // rollback is left to the outer owner and any exception simply propagates to it.
            bool own = TryBeginTransaction();
            try
            {
                T result = action();
                if (own)
                {
                    Commit();
                }
                return result;
            }
            catch
            {
                if (own)
                {
                    Rollback();
                }
                // Rethrown with throw; so the caller sees the original exception and its stack
                // trace.
                throw;
            }
        }

        /// <summary>
        /// Normalizes id values coming from the provider: a Guid is used as it is, a 16-byte array
        /// goes through the Guid byte constructor, and anything else is parsed as text. Null,
        /// DBNull and unparseable values all become Guid.Empty, so the caller cannot tell them
        /// apart from a stored empty id.
        /// </summary>
        private static Guid ToGuid(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return Guid.Empty;
            }
            if (value is Guid guid)
            {
                return guid;
            }
            if (value is byte[] bytes && bytes.Length == 16)
            {
                return new Guid(bytes);
            }
            Guid result;
            return Guid.TryParse(Convert.ToString(value), out result) ? result : Guid.Empty;
        }

        private static string ToText(object value)
        {
            return value == null || value == DBNull.Value ? null : Convert.ToString(value);
        }

        private static DateTime ToDateTime(object value)
        {
            // Null times become DateTime.MinValue, the same value the callers use for "not found".
            return value == null || value == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(value);
        }

        /// <summary>
        /// Reads rows of the document columns (SQLFactory.InsertDocumentColumn) followed by the three
        /// attribute columns; the rows of one document are folded into one container.
        /// </summary>
        private static List<DocumentContainer> ReadContainers(ReaderWrapper reader, bool withData)
        {
            // Rows carry document columns 0 to 8 (id, name, category, body, last change, unread
            // column 5, description, parent, owner) and attribute columns 9 to 11 (name, value,
            // part). A document with several attributes comes back as several rows; the dictionary
            // folds them into one container, and the list keeps the order in which each document
            // first appears.
            var containers = new List<DocumentContainer>();
            var byId = new Dictionary<Guid, DocumentContainer>();
            // The buffer is reused for every row, and GetValues fills only as many slots as the
            // result has columns, so slots past count can still hold the previous row's values.
            var row = new object[12];
            while (reader.Read())
            {
                int count = reader.GetValues(row);
                Guid id = ToGuid(row[0]);
                DocumentContainer container;
                if (!byId.TryGetValue(id, out container))
                {
                    var descriptor = new DocumentDescriptor(id, ToText(row[2]), ToText(row[1]), false, ToGuid(row[7]))
                    {
                        LastChangedTime = ToDateTime(row[4]),
                        DocumentDescription = ToText(row[6]),
                        OwnerId = ToText(row[8])
                    };
                    // When withData is false the body is not kept, so descriptor-only loads don't
                    // hold blobs in memory.
                    container = new DocumentContainer(descriptor, withData ? row[3] as byte[] : null)
                    {
                        References = new List<DocumentReference>()
                    };
                    byId.Add(id, container);
                    containers.Add(container);
                }
                // The count check skips slots that may be stale; a row with a null attribute name
                // adds nothing, so a document without attributes still yields its container.
                string attributeName = count > 9 ? ToText(row[9]) : null;
                if (attributeName != null)
                {
                    container.Descriptor.AddAttributes(new[] { new DocumentAttribute(attributeName, ToText(row[10]), ToText(row[11])) });
                }
            }
            return containers;
        }

        private List<DocumentContainer> LoadContainers(ISQLQuery query, bool withData)
        {
            using (ReaderWrapper reader = ExecuteReader(query))
            {
                return ReadContainers(reader, withData);
            }
        }

        /// <summary>
        /// Fills References of the containers with the references each of them holds.
        /// </summary>
        private void LoadHeldReferences(List<DocumentContainer> containers)
        {
            if (containers.Count == 0)
            {
                return;
            }
            // GroupBy and First keep ToDictionary from throwing when the same container id appears
            // twice in the list.
            var byId = containers.GroupBy(c => c.Id).ToDictionary(g => g.Key, g => g.First());
            var select = new Select(ReferencesTable, "DOCUMENTID", "USEDINDOCUMENTID", "DOCUMENTPART", "USINGTYPE", "COMMENT");
            using (ReaderWrapper reader = ExecuteReader(select))
            {
                while (reader.Read())
                {
                    DocumentContainer container;
                    // Column 1 (USEDINDOCUMENTID) is the document that holds the reference,
                    // matching what SaveReferences writes. The whole references table is read, and
                    // rows whose holder is not in the list are dropped.
                    if (byId.TryGetValue(ToGuid(reader.GetValue(1)), out container))
                    {
                        container.References.Add(ReadReference(reader));
                    }
                }
            }
        }

        private static DocumentReference ReadReference(IDataRecord reader)
        {
            // Column order is target, holder, part, using type and comment; any query whose rows
            // are passed here, as in GetDocumentReferences, must return that same order.
            return new DocumentReference(ToGuid(reader.GetValue(0)), ToGuid(reader.GetValue(1)), ToText(reader.GetValue(2)),
                ParsePartType(ToText(reader.GetValue(3))), ToText(reader.GetValue(4)));
        }

        private static EPartType ParsePartType(string value)
        {
            EPartType partType;
            // Case-insensitive; a null or unknown value falls back to EPartType.Document.
            return Enum.TryParse(value, true, out partType) ? partType : EPartType.Document;
        }

        private static bool InCategories(DocumentDescriptor descriptor, string[] categories)
        {
            // A null or empty category list means any category is accepted.
            return categories == null || categories.Length == 0 || categories.Contains(descriptor.Category);
        }

        #endregion

        #region Reading

        public List<DocumentContainer> GetContainers(params string[] category)
        {
            // A null category list is turned into an empty array before it reaches SQLFactory.
            List<DocumentContainer> containers = LoadContainers(SQLFactory.SqlSelectDocument(true, category ?? new string[0]), true);
            LoadHeldReferences(containers);
            return containers;
        }

        public DocumentDescriptor[] LoadDescriptors(params string[] categories)
        {
            // Descriptors only: bodies are not kept and references are not loaded.
            return LoadContainers(SQLFactory.SqlSelectDocument(true, categories ?? new string[0]), false)
                .Select(c => c.Descriptor).ToArray();
        }

        public DocumentDescriptor[] GetDocuments()
        {
            return LoadDescriptors();
        }

        /// <summary>
        /// Finds a document by id, or by name when the id is empty; with categories given, a
        /// document of another category is not found.
        /// </summary>
        public bool TryGetContainerById(Guid id, string name, out DocumentContainer container, params string[] category)
        {
            container = null;
            List<DocumentContainer> found;
            if (id != Guid.Empty)
            {
                found = LoadContainers(SQLFactory.SqlSelectDocument(id, name, category), true);
            }
            else if (!string.IsNullOrEmpty(name))
            {
                // An empty id with a name loads every document in the categories, bodies included,
                // and matches names ignoring case, so "report" finds "Report".
                found = LoadContainers(SQLFactory.SqlSelectDocument(true, category ?? new string[0]), true)
                    .Where(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            else
            {
                return false;
            }
            // The category check runs again on the rows found; when several documents share the
            // name, the first one in query order wins.
            container = found.FirstOrDefault(c => InCategories(c.Descriptor, category));
            if (container == null)
            {
                return false;
            }
            // References are loaded only for the one container returned.
            LoadHeldReferences(new List<DocumentContainer> { container });
            return true;
        }

        public bool TryGetDocument(Guid id, string name, out DocumentContainer container, params string[] category)
        {
            return TryGetContainerById(id, name, out container, category);
        }

        public DocumentContainer GetContainerById(Guid id, string name, params string[] category)
        {
            return GetContainerById(id, name, false, category);
        }

        /// <summary>
        /// With createNew, a document not stored yet comes back as a new container (a fresh id when
        /// the id is empty, the first category); otherwise it is an error.
        /// </summary>
        public DocumentContainer GetContainerById(Guid id, string name, bool createNew, params string[] category)
        {
            DocumentContainer container;
            if (TryGetContainerById(id, name, out container, category))
            {
                return container;
            }
            if (!createNew)
            {
                throw new RepositoryIOException(string.Format("Document id={0} name={1} does not exists", id, name));
            }
            // Example: id empty, name "Plan", categories {"A","B"}: no stored match, so a new Guid
            // is generated and the container gets category "A" and name "Plan"; with no
            // categories, the category is null.
            string documentCategory = category != null && category.Length > 0 ? category[0] : null;
            return new DocumentContainer(new DocumentDescriptor(id == Guid.Empty ? Guid.NewGuid() : id, documentCategory, name, true))
            {
                References = new List<DocumentReference>()
            };
        }

        public bool IsDocumentExists(Guid id, string name, params string[] category)
        {
            // The index stores no categories, so it is used only when there is no category filter;
            // a hit returns true, while a miss still falls through to a query, so the index alone
            // never answers false.
            if (_documentIndex != null && _documentIndex.ContainsKey(id) && (category == null || category.Length == 0))
            {
                return true;
            }
            DocumentContainer container;
            return TryGetContainerById(id, name, out container, category);
        }

        public List<DocumentDescriptor> FindChildDocuments(DocumentDescriptor descriptor)
        {
            var result = new List<DocumentDescriptor>();
            // The starting document is marked as seen, so a parent chain that loops back to it
            // does not add it as its own child.
            var visited = new HashSet<Guid> { descriptor.Id };
            CollectChildren(descriptor.Id, result, visited);
            return result;
        }

        /// <summary>
        /// Depth first: each child is followed by its own children.
        /// </summary>
        private void CollectChildren(Guid parentId, List<DocumentDescriptor> result, HashSet<Guid> visited)
        {
            foreach (DocumentContainer child in LoadContainers(SQLFactory.SqlSelectDocumentByParentId(parentId), false))
            {
                // A document reached twice is listed and searched only once, which also stops
                // loops in the parent chain.
                if (!visited.Add(child.Id))
                {
                    continue;
                }
                result.Add(child.Descriptor);
                CollectChildren(child.Id, result, visited);
            }
        }

        /// <summary>
        /// Rows carry attribute name, value and part in columns 0 to 2, then the owning document's
        /// id, name, category, change time, description, parent and owner. The part filter is
        /// applied here in memory, and null means every part. Each row gets its own descriptor,
        /// even when several rows come from the same document.
        /// </summary>
        public List<DocumentAttribute> GetDocumentAttributes(string attributeName, string category, string documentPart = null)
        {
            var result = new List<DocumentAttribute>();
            using (ReaderWrapper reader = ExecuteReader(SQLFactory.SQLLoadDocumentsAttributes(attributeName, category)))
            {
                while (reader.Read())
                {
                    string part = ToText(reader.GetValue(2));
                    if (documentPart != null && part != documentPart)
                    {
                        continue;
                    }
                    var descriptor = new DocumentDescriptor(ToGuid(reader.GetValue(3)), ToText(reader.GetValue(5)), ToText(reader.GetValue(4)), false, ToGuid(reader.GetValue(10)))
                    {
                        LastChangedTime = ToDateTime(reader.GetValue(7)),
                        DocumentDescription = ToText(reader.GetValue(9)),
                        OwnerId = ToText(reader.GetValue(11))
                    };
                    result.Add(new DocumentAttribute(descriptor, ToText(reader.GetValue(0)))
                    {
                        Value = ToText(reader.GetValue(1)),
                        DocumentPart = part
                    });
                }
            }
            return result;
        }

        public DateTime GetLastModifiedTime(Guid id, string category)
        {
            var select = new Select(DocumentTable, "LASTCHANGEDTIME");
            select.Where.AddOperands(new SQLColumn(select.From, "DOCUMENTID"), SQLOperator.Equal, new SQLParameter(DbType.Guid, id));
            using (ReaderWrapper reader = ExecuteReader(select))
            {
                // No row and a null time both give DateTime.MinValue.
                return reader.Read() ? ToDateTime(reader.GetValue(0)) : DateTime.MinValue;
            }
        }

        /// <summary>
        /// The last change per category: the newest document time, or a later audited change
        /// (a deletion leaves no document row).
        /// </summary>
        public SerializableDictionary<string, DateTime> GetLastModifiedTime()
        {
            var result = new SerializableDictionary<string, DateTime>();
            // Documents are read first and the audit trail second, so a later audited change, such
            // as a deletion, replaces the newest document time. Example: category "X" with its
            // newest document at 10:00 and a deletion audited at 11:00 gives 11:00.
            ReadLastTimes(result, DocumentTable, "LASTCHANGEDTIME");
            if (ConnectionManager.IsTableExist(_information, "AUDITDATA"))
            {
                ReadLastTimes(result, "AUDITDATA", "DATE");
            }
            return result;
        }

        private void ReadLastTimes(Dictionary<string, DateTime> result, string table, string timeColumn)
        {
            var select = new Select(table);
            // One row per category, each carrying the maximum time in timeColumn (column 0) and
            // the category (column 1).
            select.AddColumn(new SQLFunction("MAX", new SQLColumn(select.From, timeColumn)));
            select.AddColumn("DOCUMENTCATEGORY");
            select.GroupBy.Add(new SQLColumn(select.From, "DOCUMENTCATEGORY"));
            using (ReaderWrapper reader = ExecuteReader(select))
            {
                while (reader.Read())
                {
                    string category = ToText(reader.GetValue(1));
                    // Rows without a category are ignored.
                    if (category == null)
                    {
                        continue;
                    }
                    DateTime time = ToDateTime(reader.GetValue(0));
                    DateTime known;
                    // Keeps the later of the value already known and this table's value.
                    if (!result.TryGetValue(category, out known) || known < time)
                    {
                        result[category] = time;
                    }
                }
            }
        }

        public string GetDocumentDescription(Guid id)
        {
            using (ReaderWrapper reader = ExecuteReader(SQLFactory.SqlGetDocumentDescription(id)))
            {
                return reader.Read() ? ToText(reader.GetValue(0)) : null;
            }
        }

        public IEnumerable<DocumentDescriptor> GetDocumentsByString(string name)
        {
            return LoadContainers(SQLFactory.SqlGetDocumentsByFilterString(name, DocumentTable), false).Select(c => c.Descriptor).ToList();
        }

        #endregion

        #region References

        /// <summary>
        /// Where the document is used: one item per referencing document part.
        /// </summary>
        public DocumentReference FindUsages(Guid documentId, string category)
        {
            // Each row adds one item: the referencing document's id, the part, the using type and
            // the comment, plus its category, name and parent id from columns 5 to 7.
            var result = new DocumentReference(documentId) { Documentcategory = category };
            using (ReaderWrapper reader = ExecuteReader(SQLFactory.SqlSelectReferences(documentId, category)))
            {
                while (reader.Read())
                {
                    result.References.Add(new DocumentReferenceItem(ToGuid(reader.GetValue(1)), ToText(reader.GetValue(2)),
                        ParsePartType(ToText(reader.GetValue(3))), ToText(reader.GetValue(4)))
                    {
                        UsedInDocumentCategory = ToText(reader.GetValue(5)),
                        UsedInDocumentName = ToText(reader.GetValue(6)),
                        UsedInDocumentParentId = ToGuid(reader.GetValue(7))
                    });
                }
            }
            return result;
        }

        public DocumentDescriptor[] GetDocumentsReferencedTo(Guid documentId)
        {
            return LoadContainers(SQLFactory.SqlSelectDocumentDescriptorReferencedTo(documentId), false)
                .Select(c => c.Descriptor).ToArray();
        }

        /// <summary>
        /// The references the document holds, all of them or only those whose target is missing
        /// (Dead) or present (Alive).
        /// </summary>
        public IEnumerable<DocumentReference> GetDocumentReferences(DocumentDescriptor container, ELoadReferenceOptions options)
        {
            var result = new List<DocumentReference>();
            using (ReaderWrapper reader = ExecuteReader(SQLFactory.SQLGetDocumentReferences(container.Id, options)))
            {
                while (reader.Read())
                {
                    result.Add(ReadReference(reader));
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the first of documentIds from which usedInDocumentId can be reached along stored
        /// references (so letting usedInDocumentId use it would close a cycle), or Guid.Empty.
        /// </summary>
        public Guid CheckCyclicRelations(Guid usedInDocumentId, params Guid[] documentIds)
        {
            // Builds a map from each holder document (column 1) to the documents it uses (column
            // 0), from the whole stored references table.
            var uses = new Dictionary<Guid, List<Guid>>();
            using (ReaderWrapper reader = ExecuteReader(SQLFactory.SQLGetAllUniqueDocumentReferences()))
            {
                while (reader.Read())
                {
                    Guid used = ToGuid(reader.GetValue(0));
                    Guid user = ToGuid(reader.GetValue(1));
                    List<Guid> usedIds;
                    if (!uses.TryGetValue(user, out usedIds))
                    {
                        uses[user] = usedIds = new List<Guid>();
                    }
                    usedIds.Add(used);
                }
            }
            // Example: stored A uses B and B uses C, asked with usedInDocumentId C and candidate
            // A. The walk goes A, then B, then reaches C and returns A, because C using A would
            // close the loop C, A, B, C. A candidate equal to usedInDocumentId is returned at
            // once.
            foreach (Guid documentId in documentIds)
            {
                // Visited is reset for each candidate, and each document is expanded at most once
                // per candidate, so cycles already stored end the walk rather than looping.
                var visited = new HashSet<Guid>();
                var stack = new Stack<Guid>();
                stack.Push(documentId);
                while (stack.Count > 0)
                {
                    Guid current = stack.Pop();
                    if (current == usedInDocumentId)
                    {
                        return documentId;
                    }
                    List<Guid> next;
                    if (visited.Add(current) && uses.TryGetValue(current, out next))
                    {
                        next.ForEach(stack.Push);
                    }
                }
            }
            return Guid.Empty;
        }

        private void SaveReferences(Guid id, List<DocumentReference> references)
        {
            // All references held by the document are deleted first, so the list replaces them
            // completely and an empty list just clears them.
            ExecuteNonQuery(SQLFactory.SqlDeleteReferences(id));
            foreach (DocumentReference reference in references)
            {
                var insert = new Insert(ReferencesTable, "DOCUMENTID", "USEDINDOCUMENTID", "DOCUMENTPART", "USINGTYPE", "COMMENT");
                // The referenced document goes into DOCUMENTID and the holder into
                // USEDINDOCUMENTID, the layout that LoadHeldReferences and ReadReference expect.
                insert.Values.Add(new SQLParameter(DbType.Guid, reference.ReferencedDocumentId));
                insert.Values.Add(new SQLParameter(DbType.Guid, id));
                insert.Values.Add(new SQLParameter(DbType.String, (object)reference.DocumentPart ?? DBNull.Value));
                // The part type is stored by name, and ParsePartType reads it back
                // case-insensitively.
                insert.Values.Add(new SQLParameter(DbType.String, reference.PartType.ToString()));
                insert.Values.Add(new SQLParameter(DbType.String, (object)reference.Comment ?? DBNull.Value));
                ExecuteNonQuery(insert);
            }
        }

        /// <summary>
        /// Replaces the references the container holds, in the given transaction when the
        /// repository has none of its own open.
        /// </summary>
        public void UpdateDocumentReferences(DocumentContainer container, IDbTransaction transaction)
        {
            // The caller's transaction is joined only when the repository has none open; if one is
            // open, the given transaction is ignored and the open one is used.
            bool joined = Transaction == null && transaction != null;
            if (joined)
            {
                BeginTransaction(transaction);
            }
            try
            {
                // After joining, InTransaction finds a transaction open and does not commit, so
                // the caller's transaction is left for the caller to finish. With no transaction
                // at all, InTransaction opens one of its own and commits it.
                InTransaction(() =>
                {
                    SaveReferences(container.Id, container.References ?? new List<DocumentReference>());
                    return true;
                });
            }
            finally
            {
                if (joined)
                {
                    // Drops the joined transaction afterwards, so later calls on this repository
                    // do not keep using the caller's transaction.
                    RemoveConnectionStorage();
                }
            }
        }

        #endregion

        #region Writing

        /// <summary>
        /// Inserts or updates the document row, its attributes and, when References is not null, the
        /// references it holds; the body is written for a new row or when it changed. Returns the
        /// change time stored.
        /// </summary>
        public DateTime Save(DocumentContainer container, User user)
        {
            return InTransaction(() =>
            {
                DocumentDescriptor descriptor = container.Descriptor;
                DateTime now = DateTime.Now;
                // Drops the sub-second ticks: 10:15:30.742 becomes 10:15:30. That value is what is
                // stored, set on the descriptor, written to the audit entry and returned.
                DateTime time = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond, now.Kind);
                string userId = user == null ? null : user.ID;
                // The existence check runs inside the transaction and chooses between update and
                // insert.
                bool exists = Exists(descriptor.Id);
                // An update passes IsDataChanged so the body is rewritten only when it changed,
                // while an insert always writes the body or DBNull. The owner id is passed only on
                // insert.
                ISQLQuery query = exists
                    ? SQLFactory.UpdateDocument(descriptor.Id, descriptor.Name, descriptor.Category, userId, descriptor.Id, container.IsDataChanged,
                        container.Data, descriptor.ParentId, DocumentTable, descriptor.DocumentDescription, _information, time)
                    : SQLFactory.InsertDocument(descriptor.Id, descriptor.Name, descriptor.Category, userId, true,
                        (object)container.Data ?? DBNull.Value, descriptor.ParentId, descriptor.OwnerId, DocumentTable, descriptor.DocumentDescription, _information, time);
                ExecuteNonQuery(query);
                // Attributes are always replaced, and a null list removes all of them.
                WriteAttributes(descriptor.Id, descriptor.Attributes);
                // Null References keeps the stored references as they are, while an empty list
                // clears them.
                if (container.References != null)
                {
                    SaveReferences(descriptor.Id, container.References);
                }
                descriptor.LastChangedTime = time;
                container.IsNew = false;
                if (_documentIndex != null)
                {
                    _documentIndex[descriptor.Id] = descriptor.Name;
                }
                // The audit entry's operation follows the existence check: Update for an existing
                // row, Create for a new one.
                StoreActivity(descriptor, exists ? EOperationType.Update : EOperationType.Create, user, time);
                return time;
            });
        }

        /// <summary>
        /// Writes the descriptor (name, category, parent, description, attributes) and leaves the
        /// stored body as it is.
        /// </summary>
        public void SaveDescriptor(DocumentDescriptor descriptor, User user)
        {
            Save(new DocumentContainer(descriptor), user);
        }

        /// <summary>
        /// Replaces the attributes stored for the document.
        /// </summary>
        public void SaveAttributes(DocumentDescriptor descriptor, List<DocumentAttribute> attributes)
        {
            // Runs in a transaction so the delete and the inserts in WriteAttributes land
            // together.
            InTransaction(() =>
            {
                WriteAttributes(descriptor.Id, attributes);
                return true;
            });
        }

        private void WriteAttributes(Guid id, List<DocumentAttribute> attributes)
        {
            // The delete comes first, so a null list leaves the document with no attributes.
            ExecuteNonQuery(SQLFactory.SQLDeleteDocumentAttributes(id, AttributesTable));
            if (attributes == null)
            {
                return;
            }
            foreach (DocumentAttribute attribute in attributes)
            {
                var insert = new Insert(AttributesTable, "DOCUMENTID", "ATTRIBUTENAME", "ATTRIBUTEVALUE", "DOCUMENTPART");
                insert.Values.Add(new SQLParameter(DbType.Guid, id));
                insert.Values.Add(new SQLParameter(DbType.String, attribute.Name));
                insert.Values.Add(new SQLParameter(DbType.String, (object)attribute.Value ?? DBNull.Value));
                insert.Values.Add(new SQLParameter(DbType.String, (object)attribute.DocumentPart ?? DBNull.Value));
                ExecuteNonQuery(insert);
            }
        }

        public void SetDocumentDescription(Guid id, string description)
        {
            ExecuteNonQuery(SQLFactory.SqlSetDocumentDescription(id, description));
        }

        private bool Exists(Guid id)
        {
            using (ReaderWrapper reader = ExecuteReader(SQLFactory.SQLGetDocumentsExists(new[] { id }, DocumentTable, ELoadReferenceOptions.All)))
            {
                // Any returned row counts as existing.
                return reader.Read();
            }
        }

        /// <summary>
        /// Deletes the document and the documents below it (by parent id), with their attributes
        /// and every reference they take part in; returns the descriptors deleted.
        /// </summary>
        public List<DocumentDescriptor> Delete(Guid id, User user)
        {
            return InTransaction(() =>
            {
                var deleted = new List<DocumentDescriptor>();
                DocumentContainer container;
                // An id that is not stored returns an empty list, and nothing is deleted or
                // audited.
                if (!TryGetContainerById(id, null, out container))
                {
                    return deleted;
                }
                deleted.Add(container.Descriptor);
                // The root comes first, then its descendants depth first, which is the order in
                // which the deletes and audit entries follow.
                deleted.AddRange(FindChildDocuments(container.Descriptor));
                // A single untruncated timestamp is shared by all audit entries of this delete.
                DateTime now = DateTime.Now;
                foreach (DocumentDescriptor descriptor in deleted)
                {
                    // For each document, attributes and references are deleted before the document
                    // row itself.
                    ExecuteNonQuery(SQLFactory.SQLDeleteDocumentAttributes(descriptor.Id, AttributesTable));
                    ExecuteNonQuery(SQLFactory.SQLDeleteFromReferences(descriptor.Id));
                    ExecuteNonQuery(SQLFactory.SQLDeleteFromDocument(descriptor.Id, DocumentTable));
                    if (_documentIndex != null)
                    {
                        _documentIndex.Remove(descriptor.Id);
                    }
                    StoreActivity(descriptor, EOperationType.Delete, user, now);
                }
                return deleted;
            });
        }

        public List<DocumentDescriptor> Delete(DocumentDescriptor descriptor, User user)
        {
            return Delete(descriptor.Id, user);
        }

        #endregion

        #region Audit and index

        private void StoreActivity(DocumentDescriptor descriptor, EOperationType operation, User user, DateTime time)
        {
            Guid userGuid;
            var entry = new AuditEntry
            {
                Date = time,
                UserId = user != null && Guid.TryParse(user.ID, out userGuid) ? userGuid : Guid.Empty,
                UserName = user == null ? null : user.Name,
                DocumentCategory = descriptor.Category,
                DocumentName = descriptor.Name,
                OperationType = operation,
                TransactionId = _transactionId
            };
            IDbTransaction transaction = Transaction;
            // Hands the audit engine the current connection and transaction, or nulls when none is
            // open.
            _auditEngine.StoreActivity(entry, descriptor, transaction == null ? null : transaction.Connection, transaction);
        }

        public void SaveAuditData()
        {
            IDbTransaction transaction = Transaction;
            _auditEngine.SaveAuditData(transaction == null ? null : transaction.Connection, transaction);
        }

        /// <summary>
        /// Keeps the known documents (id and name) in memory, so existence checks during a bulk
        /// import need no query; saves and deletes keep it current.
        /// </summary>
        public void SetDocumentIndex(Dictionary<Guid, string> documents)
        {
            // Copies the dictionary, so later edits by the caller and the index updates made by
            // Save and Delete stay apart.
            _documentIndex = new Dictionary<Guid, string>(documents);
        }

        public void ClearDocumentIndex()
        {
            // Without an index, IsDocumentExists queries the database for every check.
            _documentIndex = null;
        }

        #endregion
    }
}
