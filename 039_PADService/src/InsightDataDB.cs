/*
 * Buffers rows describing capture sessions, their documents, fields and pages into one Writer per
 * "InsightData" table, then flushes them all inside a transaction the caller supplies.
 * Buffer(Session2, bool) first decides whether a session is skipped. A finished session writes
 * every document, field and page. An unfinished one writes an instant-queue snapshot, its changed
 * items, and documents or pages that vanished since the previous session. Each Writer reads its
 * table schema when it is built, fills columns by matching them to members of the passed objects
 * by normalized name, and holds pending deletes and inserts until WriteBuffers. The static
 * InsightBatchId is shared state stamped into every __BatchId column at buffer time.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;

namespace PADService
{
  public class InsightDataDB
  {
    /// <summary>
    /// Buffer assigns a new Guid here before buffering any row of a session, so all rows from one
    /// Buffer call share it; rows buffered by other methods take whatever value was assigned last.
    /// </summary>
    public static Guid InsightBatchId;

    /// <summary>
    /// ModuleOperator has a null delete key, so BufferDelete(null) sets its delete-all flag and
    /// drops pending rows; at write time the table is emptied and then refilled with exactly this
    /// list.
    /// </summary>
    public static void SaveModuleOperator(List<GaltarixCaptureDB.ModuleOperator> data)
    {
      ModuleOperator.BufferDelete(null);
      foreach (GaltarixCaptureDB.ModuleOperator op in data) {
        ModuleOperator.Buffer(op);
      }
    }

    /// <summary>
    /// The anonymous object's ModuleName and Order properties reach the columns through name
    /// matching in Writer.Buffer; any earlier buffered row for the same module is dropped first.
    /// </summary>
    public static void SaveModuleOrder(string module, int order)
    {
      ModuleOrder.BufferDelete(module);
      ModuleOrder.Buffer(new { ModuleName = module, Order = order });
    }

    /// <summary>
    /// Operator is keyed on __ItemId, so the id's stored row is deleted and BufferTT queues a row
    /// that fills only __ItemId and __Name.
    /// </summary>
    public static void SaveOperator(string id, string name)
    {
      Operator.BufferDelete(id);
      Operator.BufferTT(id, name);
    }

    /// <summary>
    /// History writers are keyed by SessionID so HistoryDelete can remove one session's rows; each
    /// Timeout twin receives the rows of finished sessions whose operator is "[TIMEOUT]".
    /// </summary>
    private static Writer HistoryOfBatch = new Writer("HistoryOfBatch", "SessionID");
    private static Writer HistoryOfBatchTimeout = new Writer("HistoryOfBatchTimeout", "SessionID");

    private static Writer HistoryOfDocument = new Writer("HistoryOfDocument", "SessionID");
    private static Writer HistoryOfDocumentTimeout = new Writer("HistoryOfDocumentTimeout", "SessionID");

    /// <summary>
    /// Field tables use FieldWriter, which maps columns explicitly instead of by reflection.
    /// </summary>
    private static Writer HistoryOfField = new FieldWriter("HistoryOfField", "SessionID");
    private static Writer HistoryOfFieldTimeout = new FieldWriter("HistoryOfFieldTimeout", "SessionID");

    private static Writer HistoryOfPage = new Writer("HistoryOfPage", "SessionID");
    private static Writer HistoryOfPageTimeout = new Writer("HistoryOfPageTimeout", "SessionID");

    /// <summary>
    /// InstantQueue is keyed by BatchGuid and holds at most one current snapshot per unfinished
    /// batch.
    /// </summary>
    public static Writer InstantQueue = new Writer("InstantQueue", "BatchGuid");
    private static Writer LastVersionOfBatch = new Writer("LastVersionOfBatch", "BatchGuid");
    private static Writer LastVersionOfDocument = new Writer("LastVersionOfDocument", "DocumentGuid");

    /// <summary>
    /// A null key field means deletes on these writers clear the whole table; FieldDictionary is
    /// only handed to InsightDataDBSecureField.Save.
    /// </summary>
    private static Writer FieldDictionary = new Writer("FieldDictionary", null);
    private static Writer Operator = new Writer("Operator", "__ItemId");

    private static Writer ModuleOrder = new Writer("ModuleOrder", "ModuleName");
    private static Writer ModuleOperator = new Writer("ModuleOperator", null);

    public static Writer StationInfo = new Writer("StationInfo", null);

    /// <summary>
    /// Only the four non-timeout history tables are cleared for the session id.
    /// </summary>
    public static void HistoryDelete(Session2 s)
    {
      HistoryOfBatch.BufferDelete(s.Session.Id);
      HistoryOfDocument.BufferDelete(s.Session.Id);
      HistoryOfField.BufferDelete(s.Session.Id);
      HistoryOfPage.BufferDelete(s.Session.Id);
    }

    public static void InstantQueueDelete(Session2 s)
    {
      InstantQueue.BufferDelete(s.Session.BatchGuid);
    }

    /// <summary>
    /// Deleting by BatchGuid before buffering keeps one row per batch; Batch is searched before
    /// Session2 and Session when filling columns, so its members win on name clashes.
    /// </summary>
    public static void LastVersionOfBatchBuffer(Session2 s)
    {
      LastVersionOfBatch.BufferDelete(s.Session.BatchGuid);
      LastVersionOfBatch.Buffer(s.Batch, s, s.Session);
    }

    /// <summary>
    /// Same delete-then-buffer pattern keyed by DocumentGuid; the Document2 wrapper is matched
    /// before the inner Document and the session objects.
    /// </summary>
    public static void LastVersionOfDocumentBuffer(Document2 d, Session2 s)
    {
      LastVersionOfDocument.BufferDelete(d.Document.DocumentGuid);
      LastVersionOfDocument.Buffer(d, d.Document, s, s.Session);
    }

    /// <summary>
    /// Built once and reused by BatchExists and HasBeenWritten; its Where clause is replaced on
    /// every call, so each caller sets it right before running the query.
    /// </summary>
    private static Select _historyOfBatchSelect = null;
    private static SQLColumn _historyOfBatchSessionEndTime = null;
    private static SQLColumn _historyOfBatchBatchGuid = null;
    private static SQLColumn _historyOfBatchSessionNumber = null;

    /// <summary>
    /// The table name comes from the HistoryOfBatch writer, so the select always reads the same
    /// table that history rows are written to.
    /// </summary>
    private static void CreateHistoryOfBatchSelect()
    {
      if (_historyOfBatchSelect == null) {
        _historyOfBatchSelect = new Select(HistoryOfBatch.Insert.Table.Name);
 
        _historyOfBatchSelect.AddColumn(_historyOfBatchBatchGuid = new SQLColumn(_historyOfBatchSelect.From, "BatchGuid"));
        _historyOfBatchSelect.AddColumn(_historyOfBatchSessionEndTime = new SQLColumn(_historyOfBatchSelect.From, "SessionEndTime"));
        _historyOfBatchSelect.AddColumn(_historyOfBatchSessionNumber = new SQLColumn(_historyOfBatchSelect.From, "SessionNumber"));
      }
    }

    /// <summary>
    /// True when any HistoryOfBatch row already carries the given BatchGuid.
    /// </summary>
    public static bool BatchExists(string batchGuid)
    {
      CreateHistoryOfBatchSelect();
      _historyOfBatchSelect.Where = new SQLMathExpression(_historyOfBatchBatchGuid, SQLOperator.Equal, new SQLConstant(DbType.String, batchGuid));
      return sql.Table(_historyOfBatchSelect, "InsightData").Rows.Count > 0;
    }

    /// <summary>
    /// Matches on BatchGuid plus SessionNumber for a NumberedSession, otherwise plus the session's
    /// EndTime, so one session is recognised even when the batch has many rows.
    /// </summary>
    private static bool HasBeenWritten(Session2 s2)
    {
      CreateHistoryOfBatchSelect();

      NumberedSession s = s2.Session as NumberedSession;
      SQLMathExpression be1 = new SQLMathExpression(_historyOfBatchBatchGuid, SQLOperator.Equal, new SQLConstant(DbType.String, s2.Session.BatchGuid));
      SQLMathExpression be2 = s != null ?
            new SQLMathExpression(_historyOfBatchSessionNumber, SQLOperator.Equal, new SQLConstant(DbType.Int64, s.SessionNumber)) :
            new SQLMathExpression(_historyOfBatchSessionEndTime, SQLOperator.Equal, new SQLParameter(DbType.DateTime, s2.Session.EndTime.Value));

      _historyOfBatchSelect.Where = new SQLMathExpression(be1, SQLOperator.And, be2);

      return sql.Table(_historyOfBatchSelect, "InsightData").Rows.Count > 0;
    }

    /// <summary>
    /// Always removes the batch's queued snapshot, and re-buffers it from the last session only
    /// while the batch has no Final session.
    /// </summary>
    public static void BufferQueue(Batch b)
    {
      if (b.Last != null) {
        InstantQueueDelete(b.Last);
      }

      if (b.Final == null && b.Last != null) {
        InstantQueue.Buffer(b, b.Last, b.Last.Session);
      }
    }

    /// <summary>
    /// Returns false when the session is skipped as already written or as belonging to a batch
    /// already stored, and true once its rows are buffered.
    /// </summary>
    public static bool Buffer(Session2 s, bool doCleanup)
    {
      // Runs before both skip checks, so it happens even for sessions that end up not buffered.
      s.Compare(s.IsFinished);

      // With doCleanup, a session already in HistoryOfBatch is traced and skipped; the trace
      // passes a null session number for non-numbered sessions.
      if (doCleanup && HasBeenWritten(s)) {
        Log.Trace("SkipWritten",
          s.Session.BatchGuid,
          s.ReceivedTime,
          s.SessionEndTime,
          s.Session is NumberedSession ? ((NumberedSession)s.Session).SessionNumber : (int?)null);
        return false;
      }

      // With no Last session, the batch is judged by its Final session, whose BatchGuid is then
      // looked up.
      if (s.Batch.Last == null && BatchExists(s.Batch.Final.Session.BatchGuid)) {
        Log.Trace("BatchExists", s.Session.BatchGuid);
        return false;
      }

      // The test-client prefix is stripped so stored operators and the "[TIMEOUT]" checks below
      // see the bare name; for example "<SENT_BY_TEST_CLIENT, FINAL>[TIMEOUT]" becomes
      // "[TIMEOUT]".
      if (s.Session.Operator.StartsWith("<SENT_BY_TEST_CLIENT, REGULAR>")) {
        s.Session.Operator = s.Session.Operator.Substring("<SENT_BY_TEST_CLIENT, REGULAR>".Length);
      }
      else if (s.Session.Operator.StartsWith("<SENT_BY_TEST_CLIENT, FINAL>")) {
        s.Session.Operator = s.Session.Operator.Substring("<SENT_BY_TEST_CLIENT, FINAL>".Length);
      }

      // Only the main instance saves station data and secure fields; station data is saved only
      // for unfinished sessions.
      if (StageDB.IsMainInstance) {
        if (!s.IsFinished) {
          InsightDataDBStation.Save(s.Session);
        }
        foreach (Document2 d in s.Documents) {
          foreach (Field2 f in d.GetFields()) {
            InsightDataDBSecureField.Save(f, FieldDictionary);
          }
        }
      }

      // Generated before the first history row so every row of this session gets the same
      // __BatchId.
      InsightBatchId = Guid.NewGuid();

      if (s.IsFinished && s.Session.Operator == "[TIMEOUT]") {
        HistoryOfBatchTimeout.Buffer(s.Batch, s, s.Session);
      }
      else {
        HistoryOfBatch.Buffer(s.Batch, s, s.Session);
      }

      // A last-version row is written when this is the newest session of a batch that has no final
      // session yet, or when it is the final session itself.
      if ((s.Next == null && s.Batch.Final == null) || s.Batch.Final == s) {
        LastVersionOfBatchBuffer(s);
      }

      // The instant snapshot is removed in both branches; only the unfinished branch buffers a new
      // one.
      InstantQueueDelete(s);

      // Finished session: every remaining document, field and page is written, to the Timeout
      // tables when the operator is "[TIMEOUT]".
      if (s.IsFinished) {
        Writer DocWriter = s.Session.Operator == "[TIMEOUT]" ? HistoryOfDocumentTimeout : HistoryOfDocument;
        Writer FieldWriter = s.Session.Operator == "[TIMEOUT]" ? HistoryOfFieldTimeout : HistoryOfField;

        if (s.BatchFields != null) {
          foreach (Field2 f in s.BatchFields) {
            // FieldWriter reads session columns through f.Session, so it is set first; batch
            // fields have no Parent, which leaves document columns null.
            f.Session = s;
            FieldWriter.Buffer(f);
          }
        }

        // When the batch has child batches and its last session has documents, documents owned by
        // a child batch are taken out of this session so they are saved only under that child.
        if (s.Batch != null && s.Batch.Last != null
          && s.Batch.Children != null && s.Batch.Last.Documents != null
          && s.Batch.Children.Count != 0 && s.Batch.Last.Documents.Length != 0)
        {
          //save the final documents from child batches only in their respective batches
          List<Batch> embeddedBatches = new List<Batch>();
          foreach (BatchDescriptor b in s.Batch.Children) {
            // Children whose batch is not found in Processor.BatchQueue are ignored.
            Batch refBatch = Processor.BatchQueue[b];
            if (refBatch != null) {
              embeddedBatches.Add(refBatch);
            }
          }

          // The list is copied only when the first removal is needed, so a session with no child
          // documents keeps its original array.
          List<Document2> l = null;
          foreach (Document2 d in s.Documents) {
            bool foundInEmbeddedBatch = false;
            foreach (Batch em in embeddedBatches) {
              if (em.SplitSession.GetDocument(d.Document.DocumentGuid) != null) {
                foundInEmbeddedBatch = true;
                break;
              }
            }

            if (foundInEmbeddedBatch) {
              if (l == null) {
                l = new List<Document2>(s.Documents);
              }
              // Items are removed from the copy, not from the array being enumerated, so the loop
              // stays valid; for example documents A, B, C with B in a child batch leave
              // s.Documents as [A, C].
              l.Remove(d);
            }
          }

          if (l != null) {
            s.Documents = l.ToArray();
          }
        }

        foreach (Document2 d in s.Documents) {
          // SessionEndTime is stamped on the Document before buffering so name matching copies it
          // into the row.
          d.Document.SessionEndTime = s.SessionEndTime;
          LastVersionOfDocumentBuffer(d, s);
          DocWriter.Buffer(d, d.Document, s, s.Session);
          foreach (Field2 f in d.GetFields()) {
            // Parent and Session are set so FieldWriter can fill the document and session columns
            // for each field.
            f.Parent = d;
            f.Session = s;
            FieldWriter.Buffer(f);
          }
        }

        Writer PageWriter = s.Session.Operator == "[TIMEOUT]" ? HistoryOfPageTimeout : HistoryOfPage;
        foreach (Page2 p in s.Pages) {
          PageWriter.Buffer(p, p.Page, s, s.Session);
        }
      }
      else {
        //save instant copy
        InstantQueue.Buffer(s.Batch, s, s.Session);

        // Only changed batch fields are written, always to the non-timeout field table.
        if (s.ChangedBatchFields != null) {
          foreach (Field2 f in s.ChangedBatchFields) {
            f.Session = s;
            HistoryOfField.Buffer(f);
          }
        }

        foreach (Document2 d in s.Documents) {
          //if couldn't find a document with exaclty the same id, see if any other of the pages
          //of this document is in the previous session
          if (s.Prev != null && s.Prev.Pages.Length > 0 && s.Prev.Documents.Length > 0 && (s.Prev.GetDocument(d.Document.DocumentGuid) == null)) {
            Document2 splitDoc = d.GetSplitDocument();
            if (splitDoc != null) {
              //we need to do this b/c when KC splits a doc, the last page of the split doc stake the doctype of the
              //new one. This works around the problem.
              if (h.eqlIC(d.DocType, splitDoc.DocType)) {
                d.SetDocTypePrevious(splitDoc.DocTypePrevious == splitDoc.DocType ? null : splitDoc.DocTypePrevious, true);
              }
              else {
                d.SetDocTypePrevious(splitDoc.DocType, false);
              }
              // SeparationType 2 with MergedDocumentGuid marks a split and names the document it
              // came from.
              d.SeparationType = 2;
              d.MergedDocumentGuid = splitDoc.Document.DocumentGuid;
            }
          }
          // Documents are skipped unless changed, in a review module, processed, or with a
          // positive SeparationType; a null SeparationType counts as 0, so a split document is
          // always written.
          if (!d.HasBeenChanged
            && !d.IsReviewModule
            && !d.HasBeenProcessed
            && (d.SeparationType ?? 0) <= 0) {
            //not changed, ignore
            continue;
          }

          d.Document.SessionEndTime = s.SessionEndTime;
          HistoryOfDocument.Buffer(d, d.Document, s, s.Session);

          LastVersionOfDocumentBuffer(d, s);
          if (d.ChangedFields != null) {
            foreach (Field2 f in d.ChangedFields) {
              f.Parent = d;
              f.Session = s;
              HistoryOfField.Buffer(f);
            }
          }
        }

        foreach (Page2 p in s.Pages) {
          // A page is written when any of its change flags is set, unless its previous version
          // belonged to another batch.
          if (p.HasBeenRejected || p.HasBeenUnrejected || p.NoteHasBeenChanged
            || p.HasBeenSeparated || p.HasBeenMoved > 0) {
            if (p.Prev == null || p.Prev.Parent.Session.BatchGuid == s.Session.BatchGuid) {
              HistoryOfPage.Buffer(p, p.Page, s, s.Session);
            }
          }
        }

        // Runs only when the previous session links forward to this one, so disappearances are
        // measured between consecutive sessions.
        if (s.Prev != null && s.Prev.Next == s) {
          foreach (Document2 d in s.Prev.Documents) {
            if (d.HasDisappearedInNextSession) {
              //find a document that looks like the deleted one
              Document2 mergedDoc = d.GetMergedDocument();
              if (mergedDoc != null) {
                //we need to do this b/c when KC splits a doc, the last page of the split doc stake the doctype of the
                //new one. This works around the problem.
                if (h.eqlIC(d.DocType, mergedDoc.DocType)) {
                  d.SetDocTypePrevious(d.DocTypePrevious == d.DocType ? null : d.DocTypePrevious, true);
                }
                else {
                  d.SetDocTypePrevious(d.DocType, false);
                }

                d.Document.KtmDocumentType = mergedDoc.Document.KtmDocumentType;
                d.Document.KtmBestSuggestedClass = mergedDoc.Document.KtmBestSuggestedClass;
                d.Document.FormType = mergedDoc.Document.FormType;
                d.SeparationType = 1;
                d.MergedDocumentGuid = mergedDoc.Document.DocumentGuid;
              }
              else {
                d.IsDeleted = true;
                d.SeparationType = null;
                d.MergedDocumentGuid = null;
              }

              d.Document.SessionEndTime = s.SessionEndTime;
              // Re-parenting to the current session makes the rows carry this session's data
              // rather than the previous one's.
              d.Parent = s;
              HistoryOfDocument.Buffer(d, d.Document, s, s.Session);
              LastVersionOfDocumentBuffer(d, s);
              foreach (Field2 f in d.GetFields()) {
                f.Parent = d;
                f.Session = s;
                HistoryOfField.Buffer(f);
              }
            }
          }

          foreach (Page2 p in s.Prev.Pages) {
            if (p.HasDisappearedInNextSession) {
              // Vanished pages are recorded as deleted rows stamped with the current session's end
              // time.
              p.IsDeleted = true;

              p.Page.SessionEndTime = s.SessionEndTime;
              p.Parent = s;
              HistoryOfPage.Buffer(p, p.Page, s, s.Session);
            }
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Finds every static field declared as Writer by reflection, including those holding a
    /// FieldWriter, so a new Writer field is covered without editing this method.
    /// </summary>
    public static void ClearBuffers()
    {
      foreach (FieldInfo f in typeof(InsightDataDB).GetFields(BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public)) {
        if (f.FieldType != typeof(Writer)) continue;

        Writer w = (Writer)f.GetValue(null);
        if (w != null) w.ClearBuffers();
      }
    }

    /// <summary>
    /// All writers use the same transaction; Write does not empty keyed deletes or buffered rows,
    /// so ClearBuffers is needed before buffering the next set.
    /// </summary>
    public static void WriteBuffers(IDbTransaction t)
    {
      foreach (FieldInfo f in typeof(InsightDataDB).GetFields(BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public)) {
        if (f.FieldType != typeof(Writer)) continue;

        Writer w = (Writer)f.GetValue(null);
        if (w != null) w.Write(t);
      }
    }

    #region ---- inner ----
    public class Writer
    {
      /// <summary>
      /// Lower-cases letters and digits, turns '(', ')' and '_' into '_', and drops all other
      /// characters; for example "Document Guid" becomes "documentguid" and "Order(1)" becomes
      /// "order_1_". Results are cached for the life of the process.
      /// </summary>
      protected static string GetNormalizedName(string n)
      {
        if (n == null) return null;
        string r;
        if (_normalizedNameCache.TryGetValue(n, out r)) return r;

        StringBuilder sb = new StringBuilder(n.Length);
        for (int i = 0; i < n.Length; i++) {
          if (char.IsLetterOrDigit(n[i])) {
            sb.Append(char.ToLower(n[i]));
          }
          else if (n[i] == '(' || n[i] == ')' || n[i] == '_') {
            sb.Append('_');
          }
        }
        r = sb.ToString();
        _normalizedNameCache.Add(n, r);
        return r;
      }

      /// <summary>
      /// Null, Binary and unlisted kinds all map to DbType.String.
      /// </summary>
      protected static DbType GetDbType(ETypeKind? type)
      {
        if (type == null) return DbType.String;

        switch (type) {
          case ETypeKind.String: return DbType.String;
          case ETypeKind.Binary: return DbType.String; //binary not supported
          case ETypeKind.Int: return DbType.Int32;
          case ETypeKind.DateTime: return DbType.DateTime;
          case ETypeKind.Float: return DbType.Double;
          case ETypeKind.Bool: return DbType.Boolean;
          case ETypeKind.Guid: return DbType.Guid;
          default: return DbType.String;
        }
      }

      public FastInsert Insert;
      public Delete _delete;
      protected SQLColumn _deleteKey;
      protected bool _deleteFlag;
      protected List<IxbeDor.Insight.DataDefs.DocumentModels.DataSourceField> _columns;

      /// <summary>
      /// Stays -1 when the table has no column named like the delete key, which makes every delete
      /// clear the whole table.
      /// </summary>
      protected int _keyFieldIndex = -1;
      protected List<string> _deleteKeyValues = new List<string>();

      protected int _batchIdColumnIndex = -1;
      protected int _isValidValueColumnIndex = -1;

      protected int _itemIdColumnIndex = -1;
      protected int _nameColumnIndex = -1;

      protected string[] _fieldName;
      /// <summary>
      /// Holds each string column's length, or -1 for non-string columns, so Truncate leaves those
      /// alone.
      /// </summary>
      protected int[] _fieldLength;

      /// <summary>
      /// -1 means the offset, in minutes, between the database clock and UTC has not been measured
      /// yet.
      /// </summary>
      public static int InsightTimeOffset = -1;

      protected static Dictionary<string, string> _normalizedNameCache = new Dictionary<string, string>();
      /// <summary>
      /// Per-type caches keyed by normalized name; only hits are cached, so a name with no member
      /// is rescanned on each lookup.
      /// </summary>
      protected static Dictionary<Type, Dictionary<string, FieldInfo>> _fields = new Dictionary<Type, Dictionary<string, FieldInfo>>();
      protected static Dictionary<Type, Dictionary<string, PropertyInfo>> _properties = new Dictionary<Type, Dictionary<string, PropertyInfo>>();
      /// <summary>
      /// Instance fields, public or not, are searched before public properties, each compared after
      /// normalization; true with a null value means the member exists but is null.
      /// </summary>
      protected static bool FindMember(object o, string nameToFind, out object memberValue)
      {
        Type t = o.GetType();
        Dictionary<string, FieldInfo> fd;
        if (!_fields.TryGetValue(t, out fd)) {
          _fields.Add(t, fd = new Dictionary<string, FieldInfo>());
        }

        FieldInfo fi;
        if (!fd.TryGetValue(nameToFind, out fi)) {
          foreach (FieldInfo f in t.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)) {
            if (nameToFind == GetNormalizedName(f.Name)) {
              fd.Add(nameToFind, fi = f);
              break;
            }
          }
        }

        if (fi != null) {
          memberValue = fi.GetValue(o);
          return true;
        }

        Dictionary<string, PropertyInfo> pd;
        if (!_properties.TryGetValue(t, out pd)) {
          _properties.Add(t, pd = new Dictionary<string, PropertyInfo>());
        }

        PropertyInfo pi;
        if (!pd.TryGetValue(nameToFind, out pi)) {
          foreach (PropertyInfo p in t.GetProperties()) {
            if (nameToFind == GetNormalizedName(p.Name)) {
              pd.Add(nameToFind, pi = p);
              break;
            }
          }
        }

        if (pi != null) {
          memberValue = pi.GetValue(o);
          return true;
        }

        memberValue = null;
        return false;
      }

      /// <summary>
      /// Reads the table's schema from "InsightData" when built, so the static writers above query
      /// the database when the class is first used.
      /// </summary>
      public Writer(string table, string deleteKeyField)
      {
        Insert = new FastInsert(table);
        _columns = sql.Schema(table, "InsightData");

        for (int i = 0; i < _columns.Count; i++) {
          Insert.AddColumn(_columns[i].DBName, GetDbType(_columns[i].Type));
          // Remembers the special columns that Buffer, FieldWriter and BufferTT fill directly.
          if (_columns[i].DBName == "__IsValidValue") _isValidValueColumnIndex = i;
          else if (_columns[i].DBName == "__BatchId") _batchIdColumnIndex = i;
          else if (_columns[i].DBName == "__ItemId") _itemIdColumnIndex = i;
          else if (_columns[i].DBName == "__Name") _nameColumnIndex = i;
        }

        _fieldLength = new int[_columns.Count];
        _fieldName = new string[_columns.Count];
        for (int i = 0; i < _columns.Count; i++) {
          _fieldLength[i] = _columns[i].Type == ETypeKind.String ? _columns[i].Length : -1;
          _fieldName[i] = GetNormalizedName(_columns[i].DBName);
        }

        for (int i = 0; i < _columns.Count; i++) {
          // The delete key is matched on the exact column name; a null key field never matches.
          if (_columns[i].DBName == deleteKeyField) {
            _keyFieldIndex = i;
            break;
          }
        }

        _delete = new Delete(Insert.Table.Name);
        if (_keyFieldIndex >= 0) {
          _deleteKey = new SQLColumn(_delete.From, deleteKeyField);
        }
      }

      public void ClearBuffers()
      {
        // Clears the delete-all flag, pending rows and queued keyed deletes.
        _deleteFlag = false;
        if (Insert.Rows != null && Insert.Rows.Count > 0) {
          Insert.ClearAllValues();
        }

        if (_deleteKeyValues != null && _deleteKeyValues.Count > 0) {
          _deleteKeyValues.Clear();
        }
      }

      /// <summary>
      /// Order matters: a whole-table delete runs first, then keyed deletes through a temporary
      /// table, then inserts, so a buffered delete-then-insert replaces the stored row.
      /// </summary>
      public void Write(IDbTransaction t)
      {
        if (_deleteKey == null || _keyFieldIndex < 0) {
          if (_deleteFlag) {
            Log.Trace("Delete", _delete.From.Name);
            sql.Delete(_delete, "InsightData", t);
            _deleteFlag = false;
          }
        }
        if (_deleteKeyValues != null && _deleteKeyValues.Count > 0) {
          Log.Trace("Delete", _delete.From.Name, _deleteKeyValues.Count);
          if (Log.InsightDataDBDebugLevel) {
            Log.Trace(typeof(InsightDataDB), _delete.From.Name, string.Join("|", _deleteKeyValues));
          }
          sql.DeleteWithTempTable(_delete, "InsightData", _deleteKey, _deleteKeyValues, t);
        }

        if (Insert.Rows != null && Insert.Rows.Count > 0) {
          Log.Trace("Write", Insert.Table.Name, Insert.Rows.Count);
          if (Log.InsightDataDBDebugLevel) {
            foreach (var r in Insert.Rows) {
              Log.Trace(typeof(InsightDataDB), Insert.Table.Name, string.Join("|", r));
            }
          }
          sql.Insert(Insert, "InsightData", t);
        }
      }

      public void BufferDelete(object keyValue)
      {
        // With a key column, pending rows with that key are dropped and the key queued as a
        // string; a null key here would reach ToString and throw a NullReferenceException.
        if (_keyFieldIndex >= 0) {
          RemoveRowFromBuffer(keyValue);
          _deleteKeyValues.Add(keyValue.ToString());
        }
        else {
          // Without a key column, the whole table is marked for deletion and pending rows are
          // discarded.
          _deleteFlag = true;
          Insert.ClearAllValues();
        }
      }

      public void RemoveRowFromBuffer(object keyValue)
      {
        object[] remove = null;
        // The scan restarts after each removal because the list cannot change during foreach; a
        // null key removes every row whose key column is not null.
        do {
          remove = null;
          foreach (object[] p in Insert.Rows) {
            if ((keyValue == null && p[_keyFieldIndex] != null)
              || (keyValue != null && keyValue.Equals(p[_keyFieldIndex]))) {
              remove = p;
              break;
            }
          }
          if (remove != null) Insert.Rows.Remove(remove);
        }
        while (remove != null);
      }

      public void BufferTT(string id, string name)
      {
        // Fills only __ItemId and __Name; a table lacking either column leaves its index at -1,
        // and the assignment then throws IndexOutOfRangeException.
        object[] pp = new object[_columns.Count];
        pp[_itemIdColumnIndex] = Truncate(id, _itemIdColumnIndex);
        pp[_nameColumnIndex] = Truncate(name, _nameColumnIndex);
        Insert.AddRow(pp);
      }

      public object Truncate(object v, int i)
      {
        // Only string columns with a positive length are cut, and any value stored in them is
        // turned into a string first; with length 10, "ABCDEFGHIJKLM" becomes "ABCDEFGHIJ".
        if (_fieldLength[i] > 0 && v != null && v != DBNull.Value) {
          string s = v.ToString();
          if (s != null && s.Length > _fieldLength[i])
            s = s.Substring(0, _fieldLength[i]);
          return s;
        }
        return v;
      }

      public static object ToInsightTime(object v)
      {
        // Measured once per process: the database time from SessionEvent minus UtcNow, rounded to
        // minutes, so a database two hours ahead gives 120; a null result gives 0.
        if (InsightTimeOffset == -1) {
          Select sel = new Select("SessionEvent");
          sel.TopRecordsCount = 1;
          sel.AddColumn(new SQLFunction("CURRENT_DATETIME"));
          DateTime? d = sql.DateTime(sel, "InsightData");
          InsightTimeOffset = d != null ? Convert.ToInt32(Math.Round(((DateTime)d).Subtract(DateTime.UtcNow).TotalMinutes)) : 0;
        }

        // With a zero offset, or for non-DateTime values, the value is returned unchanged.
        if (InsightTimeOffset == 0) return v;

        DateTime? dt = v is DateTime ? (DateTime?)v : (v is DateTime? ? (DateTime?)v : null);
        if (dt == null) return v;

        return ((DateTime)dt).AddMinutes(InsightTimeOffset);
      }

      public virtual void Buffer(params object[] oo)
      {
        // __BatchId and __IsValidValue are preset, and each other column takes its value from the
        // first passed object with a matching member; columns with no match stay null.
        object[] pp = new object[_columns.Count];
        if (_batchIdColumnIndex >= 0) {
          pp[_batchIdColumnIndex] = InsightBatchId;
        }
        if (_isValidValueColumnIndex >= 0) {
          pp[_isValidValueColumnIndex] = 1;
        }

        if (oo.Length > 0) {
          for (int c = 0; c < _columns.Count; c++) {
            object found;
            for (int o = 0; o < oo.Length; o++) {
              if (oo[o] != null && FindMember(oo[o], _fieldName[c], out found)) {
                // Values are truncated before the time shift, so DateTime values reach the shift
                // only when their column is not a string column.
                pp[c] = ToInsightTime(Truncate(found, c));
                break;
              }
            }
          }
        }

        Insert.AddRow(pp);
      }
    }

    /// <summary>
    /// Expects a Field2 with a non-null Session as the first argument; Parent may be null, which
    /// leaves the document columns null.
    /// </summary>
    public class FieldWriter : Writer
    {
      public FieldWriter(string table, string deleteKeyField) : base(table, deleteKeyField)
      {
      }

      public override void Buffer(params object[] oo)
      {
        Field2 f = oo[0] as Field2;
        Field ff = f.Field;
        Document2 d = f.Parent;
        Document dd = d != null ? d.Document : null;
        Session2 s = f.Session;
        Session ss = s.Session;

        // Each column is matched by its normalized name; names not listed here stay null.
        object[] pp = new object[_columns.Count];
        for (int i = 0; i < _columns.Count; i++) {
          string n = _fieldName[i];
          object v = null;

          if (i == _batchIdColumnIndex) {
            v = InsightBatchId;
          }
          else if (i == _isValidValueColumnIndex) {
            v = 1;
          }
          else if (n == "receivedtime") {
            // Only the two time columns are shifted to database time.
            v = ToInsightTime(ss.SessionReceivedTime);
          }
          else if (n == "documentguid") {
            v = d != null ? dd.DocumentGuid : null;
          }
          else if (n == "endtime") {
            v = ToInsightTime(ss.EndTime);
          }
          else if (n == "fieldname") {
            v = ff.FieldName;
          }
          else if (n == "hasbeenchanged") {
            v = f.HasBeenChanged;
          }
          else if (n == "id") {
            v = ff.Id;
          }
          else if (n == "rownumber") {
            v = ff.RowNumber;
          }
          else if (n == "tablename") {
            v = ff.TableName;
          }
          else if (n == "value") {
            v = f.Value;
          }
          else if (n == "valueprevious") {
            v = f.ValuePrevious;
          }
          else if (n == "valuepreviousmanual") {
            v = f.ValuePreviousManual;
          }
          else if (n == "sessionid") {
            v = ss.Id;
          }
          else if (n == "siteid") {
            v = ss.SiteId;
          }
          else if (n == "sitename") {
            v = ss.SiteName;
          }
          else if (n == "batchclassname") {
            v = ss.BatchClassName;
          }
          else if (n == "batchguid") {
            v = ss.BatchGuid;
          }
          else if (n == "hasbeendeleted") {
            v = f.HasBeenDeleted;
          }
          else if (n == "hasbeenfinished") {
            v = s.IsFinished;
          }
          else if (n == "operator") {
            v = ss.Operator;
          }
          else if (n == "confidence") {
            v = f.Confidence;
          }
          else if (n == "docnumber") {
            v = d != null ? dd.DocNumber : null;
          }
          else if (n == "doctype") {
            v = d != null ? d.DocType : null;
          }
          else if (n == "ischanged") {
            v = f.IsChanged;
          }
          else if (n == "fieldtype") {
            v = f.FieldType;
          }
          else if (n == "ordernumber") {
            v = d != null ? (int?)dd.OrderNumber : null;
          }
          else if (n == "hasbeenrecognized") {
            v = f.HasBeenRecognized;
          }
          else if (n == "isrecognized") {
            v = f.IsRecognized;
          }
          else if (n == "isvalidated") {
            v = f.IsValidated;
          }
          else if (n == "doclabel") {
            v = f.DocLabel;
          }
          else if (n == "folderclass") {
            v = ff.FolderClass;
          }
          else if (n == "modulename") {
            v = ss.ModuleName;
          }
          else if (n == "stationid") {
            v = ss.StationId;
          }
          else if (n == "isvalid") {
            v = f.IsValid;
          }
          else if (n == "changedcharactercount") {
            v = f.ChangedCharacterCount;
          }
          else if (n == "totalchangedcharactercount") {
            v = f.TotalChangedCharacterCount;
          }
          else if (n == "docclass") {
            v = d != null ? dd.DocClass : null;
          }
          // Every value, including the batch id and flags, passes through Truncate, so string
          // columns keep their length limit.
          pp[i] = Truncate(v, i);
        }

        Insert.AddRow(pp);
      }
    }
    #endregion
  }

}
