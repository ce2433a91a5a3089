/*
 * Buffers rows for a set of reporting tables in the "InsightData" database and flushes them inside
 * a caller's transaction. Each static Writer reads its table's schema once. It turns objects into
 * rows by matching their field and property names to normalized column names, and it remembers
 * which rows to delete, either by a key column or as a whole table. Buffer(Session2, bool) is the
 * main entry: from a session's state it picks which history, last-version and queue tables get
 * batch, document, field and page rows, and it stamps the rows it buffers with one new batch id.
 * WriteBuffers then runs each writer's deletes before its inserts, and ClearBuffers discards what
 * is pending.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Reflection;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Query;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Expressions;
using IxbeDor.Insight.DataBaseManager.SQLLayer.QueryElements;
using IxbeDor.Insight.DBCore.SQLLayer.Expressions;
using IxbeDor.Insight.DBCore;

namespace PADService
{
    /// <summary>
    /// Holds one static Writer per target table plus the session logic; all state is static, so
    /// buffered rows and the current batch id are shared by every caller.
    /// </summary>
    public class InsightDataDB
    {
        /// <summary>
        /// Columns the writers fill themselves rather than from the buffered objects: Buffer
        /// presets __IsValidValue to 1 and __BatchId to InsightBatchId, while __ItemId and __Name
        /// are the only columns BufferTT sets.
        /// </summary>
        public const string __IsValidValue = "__IsValidValue";
        public const string __BatchId = "__BatchId";
        public const string __ItemId = "__ItemId";
        public const string __Name = "__Name";

        /// <summary>
        /// Column names used as delete keys and in the history select; a Writer whose table has no
        /// column with its key name falls back to deleting the whole table on BufferDelete.
        /// </summary>
        public const string SessionID = "SessionID";
        public const string ReceivedTime = "ReceivedTime";
        public const string EndTime = "EndTime";
        public const string SessionEndTime = "SessionEndTime";
        public const string BatchGuid = "BatchGuid";
        public const string DocumentGuid = "DocumentGuid";
        public const string SessionNumber = "SessionNumber";
        public const string BatchReferenceId = "BatchReferenceId";
        public const string ModuleName = "ModuleName";
        public const string BatchClassName = "BatchClassName";

        /// <summary>
        /// Regenerated on each Buffer(Session2, bool) call; every row buffered through
        /// Writer.Buffer or FieldWriter.Buffer afterwards carries it in __BatchId until the next
        /// call, so the rows of one session share one id.
        /// </summary>
        static Guid InsightBatchId;

        /// <summary>
        /// History tables are keyed by SessionID, so HistoryDelete can drop all rows of one
        /// session; the Timeout variants take finished sessions whose operator is "[TIMEOUT]"
        /// instead of the regular tables.
        /// </summary>
        static Writer HistoryOfBatch = new Writer("HistoryOfBatch", SessionID);
        static Writer HistoryOfBatchTimeout = new Writer("HistoryOfBatchTimeout", SessionID);
        static Writer HistoryOfDocument = new Writer("HistoryOfDocument", SessionID);
        static Writer HistoryOfDocumentTimeout = new Writer("HistoryOfDocumentTimeout", SessionID);
        /// <summary>
        /// Field tables use FieldWriter, which fills columns from a Field2 by fixed names; the
        /// declared type stays Writer, which is what the reflection loops in ClearBuffers and
        /// WriteBuffers filter on.
        /// </summary>
        static Writer HistoryOfField = new FieldWriter("HistoryOfField", SessionID);
        static Writer HistoryOfFieldTimeout = new FieldWriter("HistoryOfFieldTimeout", SessionID);
        static Writer HistoryOfPage = new Writer("HistoryOfPage", SessionID);
        static Writer HistoryOfPageTimeout = new Writer("HistoryOfPageTimeout", SessionID);

        /// <summary>
        /// Keyed by BatchGuid; Buffer and BufferQueue always delete a batch's queue row before
        /// adding it again, so a batch has at most one buffered row here.
        /// </summary>
        public static Writer InstantQueue = new Writer("InstantQueue", BatchGuid);
        /// <summary>
        /// Last-version tables are kept as a replace: every buffering call deletes by guid first,
        /// then adds the current row.
        /// </summary>
        static Writer LastVersionOfBatch = new Writer("LastVersionOfBatch", BatchGuid);
        static Writer LastVersionOfDocument = new Writer("LastVersionOfDocument", DocumentGuid);

        /// <summary>
        /// A null key means no key column, so BufferDelete on these writers marks the whole table
        /// for deletion and discards their pending rows.
        /// </summary>
        static Writer FieldDictionary = new Writer("FieldDictionary", null);

        /// <summary>
        /// Keyed by __ItemId and filled through BufferTT with only the id and the name.
        /// </summary>
        static Writer Operator = new Writer("Operator", __ItemId);
        static Writer ModuleOrder = new Writer("ModuleOrder", ModuleName);
        static Writer ModuleBatchClass = new Writer("ModuleWithBatchClass_01", ModuleName);
        static Writer ModuleOperator = new Writer("ModuleOperator", null);

        public static Writer StationInfo = new Writer("StationInfo", null);

        /// <summary>
        /// Replaces the whole ModuleOperator table. BufferDelete(null) on this keyless writer
        /// clears pending rows and sets the table-delete flag, so it has to run before the loop or
        /// the new rows would be lost; at Write the table delete runs before the insert.
        /// </summary>
        public static void SaveModuleOperator(List<GaltarixCaptureDB.ModuleOperator> data)
        {
            ModuleOperator.BufferDelete(null);
            foreach (var data1 in data)
            {
                ModuleOperator.Buffer(data1);
            }
        }
        /// <summary>
        /// Replaces the batch-class rows of one module: rows with that module key are deleted and
        /// one row per class name is added, matched to the ModuleName and BatchClassName columns
        /// through the anonymous object's properties. With a null module no rows are buffered.
        /// </summary>
        public static void SaveModuleBatchClass(string module, List<string> classes)
        {
            ModuleBatchClass.BufferDelete(module);
            foreach (var className in classes)
            {
                if (module != null)
                {
                    ModuleBatchClass.Buffer(new { ModuleName = module, BatchClassName = className });
                }
            }
        }
        /// <summary>
        /// Replaces one module's order row; calling it twice for a module before Write leaves only
        /// the second row, because BufferDelete also removes the pending first one.
        /// </summary>
        public static void SaveModuleOrder(string module, int order)
        {
            ModuleOrder.BufferDelete(module);
            ModuleOrder.Buffer(new { ModuleName = module, Order = order });
        }
        /// <summary>
        /// Replaces one operator row: id is the __ItemId key, and BufferTT sets only the id and
        /// name columns, leaving batch id and validity unset.
        /// </summary>
        public static void SaveOperator(string id, string name)
        {
            Operator.BufferDelete(id);
            Operator.BufferTT(id, name);
        }
        /// <summary>
        /// Marks the rows of one session id for deletion in the four regular history tables; the
        /// Timeout tables are not touched.
        /// </summary>
        public static void HistoryDelete(Session2 s)
        {
            HistoryOfBatch.BufferDelete(s.Session.Id);
            HistoryOfDocument.BufferDelete(s.Session.Id);
            HistoryOfField.BufferDelete(s.Session.Id);
            HistoryOfPage.BufferDelete(s.Session.Id);
        }
        /// <summary>
        /// Marks the InstantQueue row of the session's batch for deletion and drops any pending row
        /// for it.
        /// </summary>
        public static void InstantQueueDelete(Session2 s)
        {
            InstantQueue.BufferDelete(s.Session.BatchGuid);
        }
        /// <summary>
        /// Queues a delete of the batch's last-version row, then a new row built from the batch,
        /// the session wrapper and the session, searched in that order for each column.
        /// </summary>
        public static void LastVersionOfBatchBuffer(Session2 s)
        {
            LastVersionOfBatch.BufferDelete(s.Session.BatchGuid);
            LastVersionOfBatch.Buffer(s.Batch, s, s.Session);
        }
        /// <summary>
        /// Same replace pattern per document; the Document2 wrapper is searched before the
        /// Document, then the two session objects.
        /// </summary>
        public static void LastVersionOfDocumentBuffer(Document2 d, Session2 s)
        {
            LastVersionOfDocument.BufferDelete(d.Document.DocumentGuid);
            LastVersionOfDocument.Buffer(d, d.Document, s, s.Session);
        }

        /// <summary>
        /// Built once by CreateHistoryOfBatchSelect and reused; the stored column objects let
        /// BatchExists and HasBeenWritten build their Where clauses against this same select.
        /// </summary>
        static IxbeDor.Insight.DataBaseManager.SQLLayer.Query.Select _historyOfBatchSelect = null;
        static IxbeDor.Insight.DataBaseManager.SQLLayer.QueryElements.SQLColumn _historyOfBatchSessionEndTime = null;
        static IxbeDor.Insight.DataBaseManager.SQLLayer.QueryElements.SQLColumn _historyOfBatchBatchGuid = null;
        static IxbeDor.Insight.DataBaseManager.SQLLayer.QueryElements.SQLColumn _historyOfBatchSessionNumber = null;
        /// <summary>
        /// Lazily builds a select over the HistoryOfBatch table with the BatchGuid, SessionEndTime
        /// and SessionNumber columns; later calls leave it as it is.
        /// </summary>
        static void CreateHistoryOfBatchSelect()
        {
            if (_historyOfBatchSelect == null)
            {
                _historyOfBatchSelect = new IxbeDor.Insight.DataBaseManager.SQLLayer.Query.Select(InsightDataDB.HistoryOfBatch.Insert.Table.Name);
                _historyOfBatchSelect.AddColumn(_historyOfBatchBatchGuid = new SQLColumn(_historyOfBatchSelect.From, InsightDataDB.BatchGuid));
                _historyOfBatchSelect.AddColumn(_historyOfBatchSessionEndTime = new SQLColumn(_historyOfBatchSelect.From, InsightDataDB.SessionEndTime));
                _historyOfBatchSelect.AddColumn(_historyOfBatchSessionNumber = new SQLColumn(_historyOfBatchSelect.From, InsightDataDB.SessionNumber));
            }
        }
        // Returns true if the batch exists in the batch history of the database
        //
        public static bool BatchExists(string batchGuid)
        { 
            CreateHistoryOfBatchSelect();
            // The Where clause is replaced on every call, so the shared select carries only this
            // batch guid; a history row from any session of the batch makes the result true.
            _historyOfBatchSelect.Where = new SQLMathExpression(_historyOfBatchBatchGuid, SQLOperator.Equal, 
                new SQLConstant(DbType.String, batchGuid));
            return sql.Table(_historyOfBatchSelect, "InsightData").Rows.Count > 0;
        }
        // Returns true if the session has already been written to the database
        //
        static bool HasBeenWritten(Session2 s2)
        { 
            CreateHistoryOfBatchSelect();

            // A NumberedSession is matched by batch guid and session number, any other session by
            // batch guid and an exact match of its EndTime against SessionEndTime, passed as a
            // DateTime parameter. Example: batch G with session number 3 gives BatchGuid = G AND
            // SessionNumber = 3.
            var numberedSession = s2.Session as NumberedSession;
            _historyOfBatchSelect.Where = new SQLMathExpression(
                new SQLMathExpression(_historyOfBatchBatchGuid, SQLOperator.Equal, new SQLConstant(DbType.String, s2.Session.BatchGuid)),
                SQLOperator.And,
                numberedSession == null ? 
                    new SQLMathExpression(_historyOfBatchSessionEndTime, SQLOperator.Equal, new SQLParameter(DbType.DateTime, s2.Session.EndTime.Value))
                    :
                    new SQLMathExpression(_historyOfBatchSessionNumber, SQLOperator.Equal, new SQLConstant(DbType.Int64, numberedSession.SessionNumber)));
            return sql.Table(_historyOfBatchSelect, "InsightData").Rows.Count > 0;
        }
        /// <summary>
        /// Refreshes a batch's queue entry: the row for its last session's batch guid is deleted,
        /// and it is added again only while the batch has no Final session, so a finished batch
        /// leaves the queue. A batch without a Last session is left as is.
        /// </summary>
        public static void BufferQueue(Batch b)
        {
            if (b.Last != null)
            {
                InstantQueueDelete(b.Last);
            }
            if (b.Final == null && b.Last != null)
            {
                InstantQueue.Buffer(b, b.Last, b.Last.Session);
            }
        }
        // Returns true if Session was put on database, otherwise Session was put on InstantQueue
        //
        static public bool Buffer(Session2 s, bool doCleanup)
        {
            s.Compare(s.IsFinished);

            // With doCleanup, a session already present in HistoryOfBatch (see HasBeenWritten) is
            // skipped and the method returns false without buffering anything.
            if (doCleanup && HasBeenWritten(s))
            {
                Log.Trace("SkipWritten", s.Session.BatchGuid, s.ReceivedTime, s.SessionEndTime, s.Session is NumberedSession ? (int?)((NumberedSession)s.Session).SessionNumber : null);
                return false;
            }

            // Do not reopen finished batches
            if (s.Batch.Last == null && BatchExists(s.Batch.Final.Session.BatchGuid))
            {
                // Reached when the batch has no open last session and its final session's batch
                // guid already has history rows; nothing is buffered and false is returned.
                Log.Trace("BatchExists", s.Session.BatchGuid);
                return false;
            }

            // Test-client markers are cut off the operator before anything is stored, so the
            // stored operator and the "[TIMEOUT]" checks below see the plain value. Example:
            // "<SENT_BY_TEST_CLIENT, FINAL>[TIMEOUT]" becomes "[TIMEOUT]".
            if (s.Session.Operator.StartsWith("<SENT_BY_TEST_CLIENT, REGULAR>"))
                s.Session.Operator = s.Session.Operator.Substring("<SENT_BY_TEST_CLIENT, REGULAR>".Length);
            else if (s.Session.Operator.StartsWith("<SENT_BY_TEST_CLIENT, FINAL>"))
                s.Session.Operator = s.Session.Operator.Substring("<SENT_BY_TEST_CLIENT, FINAL>".Length);

            // Only the main instance saves station data for unfinished sessions and passes every
            // document field to InsightDataDBSecureField.Save together with the FieldDictionary
            // writer.
            if (StageDB.IsMainInstance)
            {
                if (!s.IsFinished)
                    InsightDataDBStation.Save(s.Session);

                foreach (var d in s.Documents)
                {
                    foreach (var f in d.Fields)
                        InsightDataDBSecureField.Save(f, FieldDictionary);
                }
            }

            // Set before the first row of this session is buffered, so every history, queue and
            // last-version row written below shares this id.
            InsightBatchId = System.Guid.NewGuid();

            // A finished timeout session goes only to HistoryOfBatchTimeout and never replaces the
            // LastVersionOfBatch row.
            if (s.IsFinished && s.Session.Operator == "[TIMEOUT]")
            {
                HistoryOfBatchTimeout.Buffer(s.Batch, s, s.Session);
            }
            else
            {
                HistoryOfBatch.Buffer(s.Batch, s, s.Session);

                // && binds tighter than ||: the last-version row is replaced when this is the
                // latest session of a batch that has no Final session, or when this session is the
                // batch's Final session.
                if (s.Next == null && s.Batch.Final == null || s.Batch.Final == s)
                {
                    // LastVersionOfBatches must be restricted to return the last version of each batch,
                    // hence truncating whole batches which have a Final Session signaling they are done
                    LastVersionOfBatchBuffer(s);
                }
            }

            // The queue row for this batch is always dropped here; the unfinished branch below
            // adds it again with this session's data.
            InstantQueueDelete(s);

            // A finished session writes full snapshots: every kept document, all its fields and
            // every page. An unfinished one, in the else branch, writes only what changed.
            if (s.IsFinished)
            {
                // Document, field and page tables switch together to their Timeout variants when
                // the operator is "[TIMEOUT]".
                var hd = s.Session.Operator != "[TIMEOUT]" ? HistoryOfDocument : HistoryOfDocumentTimeout;
                var hf = s.Session.Operator != "[TIMEOUT]" ? HistoryOfField : HistoryOfFieldTimeout;
                
                // Exported properties are only put in session fields because they are not related to the document layer
                if (s.BatchFields != null)
                {
                    // FieldWriter reads its session columns through f.Session, so it is set before
                    // each batch field is buffered.
                    foreach (var f in s.BatchFields)
                    {
                        f.Session = s;
                        hf.Buffer(f);
                    }
                }

                // Only applies when the batch has child batches and its last session holds
                // documents; the null checks guard the lookups below.
                if (s.Batch != null && s.Batch.Last != null && s.Batch.Children != null && 
                    s.Batch.Last.Documents != null && s.Batch.Children.Count > 0 && s.Batch.Last.Documents.Length > 0)
                {
                    // It is possible that the source process is done,
                    // but the multi-batch target process is running into errors or delays,
                    // hence we don't want to import the source documents out of both the source and target batch.

                    var childs = new List<Batch>();

                    // Children for which Processor.BatchQueue returns null are ignored.
                    foreach (var id in s.Batch.Children)
                    {
                        Batch childBatch = Processor.BatchQueue[id];
                        if (childBatch != null)
                            childs.Add(childBatch);
                    }

                    // remove the child's split documents from the list of documents to be saved
                    List<Document2> ds = null;

                    // A document found in any child's split session is dropped from what this
                    // session saves. The copy ds is made only on the first match, so s.Documents
                    // is replaced only when something was removed; the loop enumerates the
                    // original array, which the removals do not change.
                    foreach (var d in s.Documents)
                    {
                        bool merge = false;

                        foreach (var child in childs)
                        {
                            if (child.SplitSession.GetDocument(d.Document.DocumentGuid) != null)
                            {
                                merge = true;
                                break;
                            }
                        }

                        if (merge)
                        {
                            if (ds == null)
                                ds = new List<Document2>(s.Documents);
                            ds.Remove(d);
                        }
                    }

                    if (ds != null)
                        s.Documents = ds.ToArray();
                }

                // SessionEndTime is stamped on the document before buffering, so both the
                // last-version and the history row pick it up through member matching.
                foreach (var d in s.Documents)
                {
                    // Remember timestamp in each last document session
                    d.Document.SessionEndTime = (DateTime?)s.SessionEndTime;

                    LastVersionOfDocumentBuffer(d, s);

                    hd.Buffer(d, d.Document, s, s.Session);

                    // Parent and Session are set on each field because FieldWriter takes its
                    // document and session columns from them.
                    foreach (var f in d.Fields)
                    {
                        f.Parent = d;
                        f.Session = s;
                        hf.Buffer(f);
                    }
                }

                // Every page of the finished session goes to page history, with the timeout switch
                // applied.
                var hp = s.Session.Operator != "[TIMEOUT]" ? HistoryOfPage : HistoryOfPageTimeout;
                foreach (var p in s.Pages)
                {
                    hp.Buffer(p, p.Page, s, s.Session);
                }
            }
            else
            {
                // Re-adds the batch's queue row, deleted above, built from the batch, the session
                // wrapper and the session.
                InstantQueue.Buffer(s.Batch, s, s.Session);

                // Only changed batch fields are written here, always to the regular
                // HistoryOfField.
                if (s.ChangedBatchFields != null)
                {
                    foreach (var f in s.ChangedBatchFields)
                    {
                        f.Session = s;
                        HistoryOfField.Buffer(f);
                    }
                }

                foreach (var d in s.Documents)
                {
                    // A document counts as new when the previous session had pages and documents
                    // but not this document's guid. If GetSplitDocument finds the document it came
                    // from, the previous doc type is derived from it, SeparationType becomes 2 and
                    // MergedDocumentGuid points to that source.
                    if (s.Prev != null && s.Prev.Pages.Length > 0 && s.Prev.Documents.Length > 0 && s.Prev.GetDocument(d.Document.DocumentGuid) == null)
                    {
                        var splitDocument = d.GetSplitDocument();
                        if (splitDocument != null)
                        {
                            // When eqlIC reports both doc types equal, the source's own previous
                            // type is carried over (null if it equals its current type) with true;
                            // otherwise the source's current type becomes the previous type, with
                            // false.
                            if (StringHelper.eqlIC(d.DocType, splitDocument.DocType))
                                d.SetDocTypePrevious(splitDocument.DocTypePrevious == splitDocument.DocType ? null : splitDocument.DocTypePrevious, true);
                            else
                                d.SetDocTypePrevious(splitDocument.DocType, false);
                            d.SeparationType = 2;
                            d.MergedDocumentGuid = splitDocument.Document.DocumentGuid;
                        }
                    }
                    // Only changed documents are written: a changed document, the review module,
                    // changed fields, or a separation type above zero. For these, only
                    // ChangedFields go to field history, not all fields.
                    if (d.HasBeenChanged || d.IsReviewModule ||
                        (d.ChangedFields != null && d.ChangedFields.Length > 0) ||
                        (d.SeparationType != null && d.SeparationType > 0))
                    {
                        // Remember timestamp in each last document session
                        d.Document.SessionEndTime = (DateTime?)s.SessionEndTime;

                        HistoryOfDocument.Buffer(d, d.Document, s, s.Session);

                        LastVersionOfDocumentBuffer(d, s);

                        if (d.ChangedFields != null)
                        {
                            foreach (var f in d.ChangedFields)
                            {
                                f.Parent = d;
                                f.Session = s;
                                HistoryOfField.Buffer(f);
                            }
                        }
                    }
                }
                foreach (var p in s.Pages)
                {
                    // A page is written only after a reject, unreject, note change, separation or
                    // move.
                    if (p.HasBeenRejected || p.HasBeenUnrejected || p.NoteHasBeenChanged ||
                        p.HasBeenSeparated ||
                        p.HasBeenMoved > 0)
                    {
                        // A page whose previous version belonged to another batch is left out, so
                        // a move between batches alone does not create a history row.
                        if (p.Prev == null || p.Prev.Parent.Session.BatchGuid == s.Session.BatchGuid)
                            // We do not want the page in the history just because it was moved from another batch
                            HistoryOfPage.Buffer(p, p.Page, s, s.Session);
                    }
                }

                // Disappearances are read from the previous session's documents and pages, and
                // only when that session's Next is this session, so s directly follows it.
                if (s.Prev != null && s.Prev.Next == s)
                {
                    foreach (var d in s.Prev.Documents)
                        if (d.HasDisappearedInNextSession)
                        {
                            // A vanished document that was merged into another takes its doc type
                            // rule, the Ktm values and FormType from the merged document and gets
                            // SeparationType 1 with the merged guid; otherwise it is marked
                            // deleted with no separation data.
                            var mergedDocument = d.GetMergedDocument();
                            if (mergedDocument != null)
                            {
                                if (StringHelper.eqlIC(d.DocType, mergedDocument.DocType))
                                    d.SetDocTypePrevious(d.DocTypePrevious == d.DocType ? null : d.DocTypePrevious, true);
                                else
                                    d.SetDocTypePrevious(d.DocType, false);
                                d.Document.KtmDocumentType = mergedDocument.Document.KtmDocumentType;
                                d.Document.KtmBestSuggestedClass = mergedDocument.Document.KtmBestSuggestedClass;
                                d.Document.FormType = mergedDocument.Document.FormType;
                                d.SeparationType = 1;
                                d.MergedDocumentGuid = mergedDocument.Document.DocumentGuid;
                            }
                            else // Document deleted in this session
                            {
                                d.IsDeleted = true;

                                d.SeparationType = null;
                                d.MergedDocumentGuid = null;
                            }
                            // The old document is stamped with this session's end time and
                            // re-parented to it, so its history, last-version and all field rows
                            // are written as part of this session.
                            d.Document.SessionEndTime = (DateTime?)s.SessionEndTime;
                            d.Parent = s;

                            HistoryOfDocument.Buffer(d, d.Document, s, s.Session);
                            LastVersionOfDocumentBuffer(d, s);

                            foreach (var f in d.Fields)
                            {
                                f.Parent = d;
                                f.Session = s;
                                HistoryOfField.Buffer(f);
                            }
                        }

                    // Pages that vanished since the previous session are marked deleted and
                    // recorded under this session.
                    foreach (var p in s.Prev.Pages)
                        if (p.HasDisappearedInNextSession)
                        {
                            p.IsDeleted = true;

                            p.Page.SessionEndTime = (DateTime?)s.SessionEndTime;
                            p.Parent = s;

                            HistoryOfPage.Buffer(p, p.Page, s, s.Session);
                        }
                }
            }

            // true means rows were buffered: history for a finished session, or the queue row plus
            // changes for an unfinished one.
            return true;
        }

        /// <summary>
        /// Walks every static field of this class whose declared type is exactly Writer, public or
        /// not, and discards its pending rows and deletes without touching the database.
        /// </summary>
        public static void ClearBuffers()
        {
            foreach (var fi in typeof(InsightDataDB).GetFields(
                System.Reflection.BindingFlags.Static |
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            {
                if (fi.FieldType != typeof(Writer))
                    continue;

                var w = (Writer)fi.GetValue(null);
                if (w != null)
                {
                    w.ClearBuffers();
                }
            }
        }
        /// <summary>
        /// Flushes each writer inside the caller's transaction t, each running its deletes before
        /// its inserts; the same reflection filter as ClearBuffers decides which writers take part.
        /// </summary>
        public static void WriteBuffers(System.Data.IDbTransaction t)
        {
            foreach (var fi in typeof(InsightDataDB).GetFields(
                System.Reflection.BindingFlags.Static |
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            {
                if (fi.FieldType != typeof(Writer))
                    continue;

                var w = (Writer)fi.GetValue(null);
                if (w != null)
                {
                    w.Write(t);
                }
            }
        }

        /// <summary>
        /// Buffers rows for one table: the constructor reads the schema, Buffer and BufferTT build
        /// rows, BufferDelete records deletes, and Write sends deletes then inserts.
        /// </summary>
        public class Writer
        {
            /// <summary>
            /// _delete has no condition of its own; _deleteKey exists only when the key column was
            /// found, and _deleteFlag marks a pending whole-table delete.
            /// </summary>
            public Delete _delete;
            protected SQLColumn _deleteKey;
            protected bool _deleteFlag;

            public FastInsert Insert;
            /// <summary>
            /// Parallel arrays per column: _fieldIndex holds the column position, _fieldName its
            /// normalized name for member matching, and _fieldLength the string length limit or -1.
            /// </summary>
            protected List<DataSourceField> _columns;
            protected string[] _fieldName;
            protected int[] _fieldIndex;
            protected int[] _fieldLength;

            protected static Dictionary<string, string> _normalizedNameCache = new Dictionary<string, string>();
            /// <summary>
            /// Lowercases letters and digits, turns '(', ')' and '_' into '_', drops every other
            /// character, and caches the result per input. Example: "Batch Class(Name)" gives
            /// "batchclass_name_", and "__ItemId" gives "__itemid".
            /// </summary>
            protected static string GetNormalizedName(string n)
            {
                if (n == null)
                {
                    return null;
                }
                string normalizedName;
                if (_normalizedNameCache.TryGetValue(n, out normalizedName))
                {
                    return normalizedName;
                }
                var s = new StringBuilder(n.Length);
                for (int i = 0; i < n.Length; i++)
                {
                    if (Char.IsLetterOrDigit(n[i]))
                        s.Append(Char.ToLower(n[i]));
                    else if (n[i] == '(' || n[i] == ')' || n[i] == '_')
                        s.Append('_');
                }
                normalizedName = s.ToString();
                _normalizedNameCache.Add(n, normalizedName);
                return normalizedName;
            }

            /// <summary>
            /// Maps the schema type to the insert parameter type; Decimal, String, a null type and
            /// any kind not listed are all sent as String.
            /// </summary>
            protected static DbType GetDbType(ETypeKind? type)
            {
                if (type == null)
                    return DbType.String;

                switch (type.Value)
                {
                    case ETypeKind.Decimal:
                        return DbType.String;
                    case ETypeKind.String:
                        return DbType.String;
                    case ETypeKind.Integer:
                        return DbType.Int32;
                    case ETypeKind.DateTime:
                        return DbType.DateTime;
                    case ETypeKind.Float:
                        return DbType.Double;
                    case ETypeKind.Boolean:
                        return DbType.Boolean;
                    case ETypeKind.Guid:
                        return DbType.Guid;
                }
                return DbType.String;
            }
            /// <summary>
            /// Per-type caches from normalized name to member; only matches are stored, so a name
            /// that matches nothing is searched again on every call.
            /// </summary>
            protected static Dictionary<Type, Dictionary<string, FieldInfo>> _fields = new Dictionary<Type, Dictionary<string, FieldInfo>>();
            protected static Dictionary<Type, Dictionary<string, PropertyInfo>> _properties = new Dictionary<Type, Dictionary<string, PropertyInfo>>();
            /// <summary>
            /// Finds the value for a normalized column name on o, checking instance fields, public
            /// and non-public, before public properties; a field match wins over a property with
            /// the same normalized name. Returns false with a null value when nothing matches.
            /// </summary>
            protected static bool FindMember(object o, string nameToFind, out object memberValue)
            {
                Type t = o.GetType();

                // the fast way
                Dictionary<string, FieldInfo> fields;
                if (!_fields.TryGetValue(t, out fields))
                {
                    _fields.Add(t, fields = new Dictionary<string, FieldInfo>());
                }
                FieldInfo field;
                if (!fields.TryGetValue(nameToFind, out field))
                {
                    foreach (FieldInfo member in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                    {
                        if (nameToFind == GetNormalizedName(member.Name))
                        {
                            fields.Add(nameToFind, field = member);
                            break;
                        }
                    }
                }
                if (field != null)
                {
                    memberValue = field.GetValue(o);
                    return true;
                }

                // fall back to the slow way
                Dictionary<string, PropertyInfo> properties;
                if (!_properties.TryGetValue(t, out properties))
                {
                    _properties.Add(t, properties = new Dictionary<string, PropertyInfo>());
                }
                PropertyInfo property;
                if (!properties.TryGetValue(nameToFind, out property))
                {
                    foreach (PropertyInfo member in t.GetProperties())
                    {
                        if (nameToFind == GetNormalizedName(member.Name))
                        {
                            properties.Add(nameToFind, property = member);
                            break;
                        }
                    }
                }
                if (property != null)
                {
                    memberValue = property.GetValue(o);
                    return true;
                }

                memberValue = null;
                return false;
            }

            /// <summary>
            /// Empties pending rows, queued key deletes and the table-delete flag.
            /// </summary>
            public void ClearBuffers()
            {
                if (Insert.Rows != null && Insert.Rows.Count > 0)
                {
                    Insert.ClearAllValues();
                }
                if (_deleteKeyValues != null && _deleteKeyValues.Count > 0)
                {
                    _deleteKeyValues.Clear();
                }
                _deleteFlag = false;
            }
            /// <summary>
            /// Without a usable key, a flagged delete removes every row of the table; with a key,
            /// all queued key values go to sql.Multi. Deletes run before the insert, so rows added
            /// after BufferDelete are not removed by it. Write itself does not empty
            /// _deleteKeyValues; ClearBuffers does.
            /// </summary>
            public void Write(IDbTransaction t)
            {
                if (_deleteKey == null || _keyFieldIndex < 0)
                {
                    if (_deleteFlag)
                    {
                        Log.Trace("Delete", _delete.From.Name);
                        sql.Delete(_delete, "InsightData", t);
                        _deleteFlag = false;
                    }
                }
                else
                {
                    if (_deleteKeyValues != null && _deleteKeyValues.Count > 0)
                    {
                        Log.Trace("Delete", _delete.From.Name, _deleteKeyValues.Count);
                        if (Log.InsightDataDBDebugLevel)
                            Log.Trace(typeof(InsightDataDB), _delete.From.Name, string.Join("|", _deleteKeyValues));
                        sql.Multi(_delete, "InsightData", _deleteKey, _deleteKeyValues, null, t);
                    }
                }

                if (Insert.Rows != null && Insert.Rows.Count > 0)
                {
                    Log.Trace("Write", Insert.Table.Name, Insert.Rows.Count);
                    if (Log.InsightDataDBDebugLevel)
                    {
                        foreach (var r in Insert.Rows)
                            Log.Trace(typeof(InsightDataDB), Insert.Table.Name, string.Join("|", r));
                    }
                    sql.Insert(Insert, "InsightData", t);
                }
            }

            protected int _keyFieldIndex = -1;
            protected List<string> _deleteKeyValues = new List<string>();
            protected int _itemIdColumnIndex = -1;
            protected int _nameColumnIndex = -1;
            /// <summary>
            /// Reads the table's column list once; every column is added to the insert in schema
            /// order, and the positions of the four special columns are recorded.
            /// </summary>
            public Writer(string table, string deleteKeyField)
            {
                Insert = new FastInsert(table, false);
                _columns = sql.Schema(table, "InsightData");

                for (int i = 0; i < _columns.Count; i++)
                {
                    {
                        Insert.AddColumn(_columns[i].DBName, GetDbType(_columns[i].Type));
                        if (_columns[i].DBName == __IsValidValue)
                        {
                            _isValidValueColumnIndex = i;
                            continue;
                        }
                        if (_columns[i].DBName == __BatchId)
                        {
                            _batchIdColumnIndex = i;
                            continue;
                        }
                        if (_columns[i].DBName == __ItemId)
                        {
                            _itemIdColumnIndex = i;
                            continue;
                        }
                        if (_columns[i].DBName == __Name)
                        {
                            _nameColumnIndex = i;
                            continue;
                        }
                    }
                }

                bool[] done = new bool[_columns.Count];
                for (int i = 0; i < done.Length; i++)
                    done[i] = false;
                
                if (_isValidValueColumnIndex >= 0)
                    done[_isValidValueColumnIndex] = true;
                if (_batchIdColumnIndex >= 0)
                    done[_batchIdColumnIndex] = true;
                if (_itemIdColumnIndex >= 0)
                    done[_itemIdColumnIndex] = true;
                if (_nameColumnIndex >= 0)
                    done[_nameColumnIndex] = true;

                _fieldIndex = new int[_columns.Count];
                _fieldLength = new int[_fieldIndex.Length];
                _fieldName = new string[_fieldIndex.Length];
                
                // Each column gets an entry at its own position, so c equals i, and Truncate can
                // be given either the loop counter or a column index.
                int c = 0;
                for (int i = 0; i < done.Length; i++)
                {
                    _fieldIndex[c] = i;
                    _fieldName[c] = GetNormalizedName(_columns[i].DBName);
                    // String columns keep their schema length as the truncation limit; other
                    // columns get -1, which Truncate treats as no limit.
                    _fieldLength[c] = _columns[i].Type != null && _columns[i].Type.Value == ETypeKind.String ? _columns[i].Length : -1;
                    c++;
                }

                // The delete key is the first column named exactly deleteKeyField; with a null
                // name or no such column, _keyFieldIndex stays -1 and the writer deletes by table
                // instead.
                for (int i = 0; i < _columns.Count; i++)
                {
                    if (_columns[i].DBName == deleteKeyField)
                    {
                        _keyFieldIndex = i;
                        break;
                    }
                }

                _delete = new Delete(Insert.Table.Name);
                if (_keyFieldIndex >= 0)
                {
                    _deleteKey = new SQLColumn(_delete.From, deleteKeyField);
                }
            }

            /// <summary>
            /// Builds a row holding only the __ItemId and __Name columns, each cut to its column
            /// length; both columns must exist in the table.
            /// </summary>
            public void BufferTT(string id, string name)
            {
                object[] r = new object[_columns.Count];
                r[_itemIdColumnIndex] = Truncate(id, _itemIdColumnIndex);
                r[_nameColumnIndex] = Truncate(name, _nameColumnIndex);
                Insert.AddRow(r);
            }
            
            /// <summary>
            /// With a key column, pending rows with this key are dropped and the key's string form
            /// is queued for deletion, once per call. Without one, the whole table is flagged and
            /// all pending rows are discarded, so new rows have to be buffered after this call.
            /// </summary>
            public void BufferDelete(object keyValue)
            {
                if (_keyFieldIndex >= 0)
                {
                    RemoveRowFromBuffer(keyValue);

                    // need a list for delete
                    _deleteKeyValues.Add(keyValue.ToString());
                }
                else
                {
                    _deleteFlag = true;
                    Insert.ClearAllValues();
                }
            }

            /// <summary>
            /// Removes every pending row whose key cell equals keyValue, where two nulls also
            /// match, restarting the scan after each removal because the list cannot change while
            /// it is enumerated. The match uses Equals, so keyValue must be of the same type as the
            /// stored cell.
            /// </summary>
            public void RemoveRowFromBuffer(object keyValue)
            {
                object[] row = null;
                while (true)
                {
                    foreach (var r in Insert.Rows)
                    {
                        if (keyValue == null && r[_keyFieldIndex] == null || keyValue != null && keyValue.Equals(r[_keyFieldIndex]))
                        {
                            row = r;
                            break;
                        }
                    }
                    if (row != null)
                    {
                        Insert.Rows.Remove(row);
                        row = null;
                        continue;
                    }
                    break;
                }
            }
            
            protected int _batchIdColumnIndex = -1;
            protected int _isValidValueColumnIndex = -1;
            /// <summary>
            /// -1 means the offset to database time has not been measured yet; ToInsightTime fills
            /// it on first use.
            /// </summary>
            public static int InsightTimeOffset = -1;
            /// <summary>
            /// Chosen once per process: ASCII unless the database is Oracle with a UTF8 character
            /// set.
            /// </summary>
            static Encoding _insightDataOracleEncoding = null;
            /// <summary>
            /// Cuts a value to the length limit of column i. Nulls, DBNull and values of columns
            /// without a limit pass through unchanged; anything else comes back as a string, cut or
            /// not.
            /// </summary>
            public object Truncate(object v, int i)
            {
                int length = _fieldLength[i];

                if (length <= 0 || v == null || v == DBNull.Value)
                    return v;

                string s = v.ToString();
                
                if (s == null || s.Length == 0)
                    return s;

                if (_insightDataOracleEncoding == null)
                {
                    // Oracle's character set is asked from four sources in turn until one answers,
                    // and each failure is logged. Databases other than Oracle, or any other
                    // character set, keep ASCII.
                    _insightDataOracleEncoding = Encoding.ASCII;

                    string NLS_CHARACTERSET = null;
                    var ci = sql.GetConnectionInformation("InsightData");
                    if (ci.DatabaseType == EDatabaseType.Oracle)
                    {
                        if (NLS_CHARACTERSET == null)
                        {
                            try
                            {
                                NLS_CHARACTERSET = sql.Query(@"SELECT VALUE FROM v$nls_parameters WHERE PARAMETER = 'NLS_CHARACTERSET'", "InsightData")[0][0].ToString();
                            }
                            catch (Exception e)
                            {
                                Log.Info(e, "Failed to query Oracle NLS_CHARACTERSET from v$nls_parameters");
                            }
                        }
                        if (NLS_CHARACTERSET == null)
                        {
                            try
                            {
                                NLS_CHARACTERSET = sql.Query(@"select VALUE from nls_database_parameters WHERE PARAMETER = 'NLS_CHARACTERSET'", "InsightData")[0][0].ToString();
                            }
                            catch (Exception e)
                            {
                                Log.Info(e, "Failed to query Oracle NLS_CHARACTERSET from nls_database_parameters");
                            }
                        }
                        if (NLS_CHARACTERSET == null)
                        {
                            try
                            {
                                NLS_CHARACTERSET = sql.Query(@"select PROPERTY_VALUE from database_properties WHERE PROPERTY_NAME = 'NLS_CHARACTERSET'", "InsightData")[0][0].ToString();
                            }
                            catch (Exception e)
                            {
                                Log.Info(e, "Failed to query Oracle NLS_CHARACTERSET from database_properties");
                            }
                        }
                        if (NLS_CHARACTERSET == null)
                        {
                            try
                            {
                                NLS_CHARACTERSET = sql.Query(@"SELECT value$ FROM sys.props$ WHERE name = 'NLS_CHARACTERSET'", "InsightData")[0][0].ToString();
                            }
                            catch (Exception e)
                            {
                                Log.Info(e, "Failed to query Oracle NLS_CHARACTERSET from sys.props$");
                            }
                        }

                        Log.Trace("NLS_CHARACTERSET", NLS_CHARACTERSET);

                        if (NLS_CHARACTERSET == "AL32UTF8" || NLS_CHARACTERSET == "UTF8")
                            _insightDataOracleEncoding = Encoding.UTF8;
                    }
                }

                // In ASCII mode one character counts as one byte, so the string is cut at the
                // column length.
                if (_insightDataOracleEncoding == Encoding.ASCII)
                {
                    if (s.Length > length)
                        return s.Substring(0, length);
                }
                else
                {
                    // The bytes/chars ratio can't be predicted,
                    // hence the cut length is searched until the byte count fits:

                    // First check whether the whole string fits
                    int l = _insightDataOracleEncoding.GetByteCount(s);
                    // A byte count equal to the character count means every character is one byte,
                    // so a plain character cut fits.
                    if (l <= length)
                    {
                        return s;
                    }
                    else if (s.Length == l)
                    {
                        return s.Substring(0, length);
                    }

                    char[] charArray = s.ToCharArray();

                    // Otherwise chars moves up or down by half the bound window until the prefix's
                    // byte count equals the limit or the window closes. Example: 10 two-byte
                    // characters with limit 7: chars 10→5 (10 bytes, upper 5) →3 (6 bytes, lower
                    // 3) →4 (8 bytes, upper 4); dif 0 returns the first 3 characters, 6 bytes.
                    int lowerBound = 0;
                    int upperBound = s.Length;

                    int chars = s.Length;

                    while (true)
                    {
                        // for faster run, split difference in half
                        int dif = (upperBound - lowerBound) / 2;
                        if (dif == 0)
                        {
                            return s.Substring(0, lowerBound);
                        }

                        if (l < length)
                        {
                            chars += dif;
                        }
                        else
                        {
                            chars -= dif;
                        }

                        l = _insightDataOracleEncoding.GetByteCount(charArray, 0, chars);

                        // We hit the max. bytes
                        if (l == length)
                        {
                            break;
                        }
                        else if (l > length)
                        {
                            upperBound = chars;
                        }
                        else
                        {
                            // unless too small difference
                            if (dif <= 1)
                                break;

                            lowerBound = chars;
                        }
                    }

                    return s.Substring(0, chars);
                }
                
                return s;
            }
            /// <summary>
            /// Shifts DateTime values by the minute offset between the database clock and UTC,
            /// measured once by selecting CURRENT_DATETIME from SessionEvent. Example: a database
            /// time of 14:00:10 while UtcNow is 12:00:00 gives 120. A null result sets the offset
            /// to 0, and non-DateTime values are returned unchanged.
            /// </summary>
            public static object ToInsightTime(object v)
            {
                if (InsightTimeOffset == -1)
                {
                    Select s = new Select("SessionEvent");
                    s.TopRecordsCount = 1;
                    s.AddColumn(new SQLFunction("CURRENT_DATETIME"));
                    DateTime? d = sql.DateTime(s, "InsightData");
                    InsightTimeOffset = d != null ? Convert.ToInt32(Math.Round(((DateTime)d).Subtract(DateTime.UtcNow).TotalMinutes)) : 0;
                }
                if (InsightTimeOffset == 0)
                {
                    return v;
                }
                
                DateTime? d2 = (v is DateTime) ? (DateTime?)v : (v is DateTime?) ? (DateTime?)v : null;
                if (d2 == null)
                {
                    return v;
                }
                return ((DateTime)d2).AddMinutes(InsightTimeOffset);
            }

            /// <summary>
            /// For each column the objects are searched in argument order, skipping nulls, and the
            /// first one with a matching member supplies the value, which is truncated and then
            /// time-shifted. Columns that no object matches stay null, and with no arguments the
            /// row holds only the preset batch id and validity.
            /// </summary>
            public virtual void Buffer(params object[] oo)
            {
                object[] row = new object[_columns.Count];

                if (_batchIdColumnIndex >= 0)
                {
                    row[_batchIdColumnIndex] = InsightBatchId;
                }
                
                if (_isValidValueColumnIndex >= 0)
                {
                    row[_isValidValueColumnIndex] = 1;
                }

                int first = 0;

                if (first < oo.Length)
                {
                    for (int c = 0; c < _fieldIndex.Length; c++)
                    {
                        int i = _fieldIndex[c];

                        // _fieldName.Length == _fieldIndex.Length

                        Object member = null;

                        bool found = false;
                        for (int j = first; j < oo.Length; j++)
                        {
                            object o = oo[j];

                            if (o == null)
                                continue;

                            if (!FindMember(o, _fieldName[c], out member))
                                continue;

                            found = true;
                            break;
                        }
                        if (found)
                        {
                            row[i] = ToInsightTime(Truncate(member, c));
                        }
                    }
                }

                Insert.AddRow(row);
            }
        }
        /// <summary>
        /// Builds field rows from one Field2 through a fixed name table instead of reflection.
        /// </summary>
        public class FieldWriter : Writer
        {
            public FieldWriter(string table, string deleteKeyField)
                : base(table, deleteKeyField)
            {}

            /// <summary>
            /// oo[0] must be a Field2 whose Session is set; when its Parent is null the document
            /// columns stay null. Only receivedtime and endtime are shifted by ToInsightTime, names
            /// not listed stay null, and non-null values are cut to the column length.
            /// </summary>
            public override void Buffer(params object[] oo)
            {
                Field2 f2 = oo[0] as Field2;
                Field f = f2.Field;
                Document2 d2 = f2.Parent;
                Document d = d2 != null ? d2.Document : null;
                Session2 s2 = f2.Session;
                Session s = s2.Session;

                object[] row = new object[_columns.Count];

                if (_batchIdColumnIndex >= 0)
                {
                    row[_batchIdColumnIndex] = InsightBatchId;
                }

                if (_isValidValueColumnIndex >= 0)
                {
                    row[_isValidValueColumnIndex] = 1;
                }
                
                for (int c = 0; c < _fieldIndex.Length; c++)
                {
                    int i = _fieldIndex[c];
                    string n = _fieldName[c];

                    // _fieldName.Length == _fieldIndex.Length
                    Object v = null;

                    if (n == "receivedtime") {
                        v = Writer.ToInsightTime(s.SessionReceivedTime);
                    } else if (n == "documentguid") {
                        v = d2 != null ? d.DocumentGuid : null;
                    } else if (n == "endtime") {
                        v = Writer.ToInsightTime(s.EndTime);
                    } else if (n == "fieldname") {
                        v = f.FieldName;
                    } else if (n == "hasbeenchanged") {
                        v = f2.HasBeenChanged;
                    } else if (n == "id") {
                        v = f.Id;
                    } else if (n == "rownumber") {
                        v = f.RowNumber;
                    } else if (n == "tablename") {
                        v = f.TableName;
                    } else if (n == "value") {
                        v = f2.Value;
                    } else if (n == "valueprevious") {
                        v = f2.ValuePrevious;
                    } else if (n == "valuepreviousmanual") {
                        v = f2.ValuePreviousManual;
                    } else if (n == "sessionid") {
                        v = s.Id;
                    } else if (n == "siteid") {
                        v = s.SiteId;
                    } else if (n == "sitename") {
                        v = s.SiteName;
                    } else if (n == "batchclassname") {
                        v = s.BatchClassName;
                    } else if (n == "batchguid") {
                        v = s.BatchGuid;
                    } else if (n == "hasbeendeleted") {
                        v = d2 != null ? (bool?)d2.HasBeenDeleted : null;
                    } else if (n == "hasbeenfinished") {
                        v = s2.IsFinished;
                    } else if (n == "operator") {
                        v = s.Operator;
                    } else if (n == "confidence") {
                        v = f2.Confidence;
                    } else if (n == "docnumber") {
                        v = d2 != null ? d.DocNumber : null;
                    } else if (n == "doctype") {
                        v = d2 != null ? d2.DocType : null;
                    } else if (n == "ischanged") {
                        v = f2.IsChanged;
                    } else if (n == "fieldtype") {
                        v = f2.FieldType;
                    } else if (n == "ordernumber") {
                        v = d2 != null ? (int?)d.OrderNumber : null;
                    } else if (n == "hasbeenrecognized") {
                        v = f2.HasBeenRecognized;
                    } else if (n == "isrecognized") {
                        v = f2.IsRecognized;
                    } else if (n == "isvalidated") {
                        v = f2.IsValidated;
                    } else if (n == "doclabel") {
                        v = f2.DocLabel;
                    } else if (n == "folderclass") {
                        v = f.FolderClass;
                    } else if (n == "modulename") {
                        v = s.ModuleName;
                    } else if (n == "stationid") {
                        v = s.StationId;
                    } else if (n == "isvalid") {
                        v = f2.IsValid;
                    } else if (n == "changedcharactercount") {
                        v = f2.ChangedCharacterCount;
                    } else if (n == "totalchangedcharactercount") {
                        v = f2.TotalChangedCharacterCount;
                    } else if (n == "docclass") {
                        v = d2 != null ? d.DocClass : null;
                    }
                    if (v != null)
                    {
                        row[i] = Truncate(v, c);
                    }
                }

                Insert.AddRow(row);
            }
        }
    }
}
