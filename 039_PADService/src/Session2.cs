/*
 * Wraps one raw Session as a node in a batch's chain of sessions, building Document2, Page2 and
 * Field2 wrappers over its documents, pages and batch fields, and linking back to the previous
 * session. Compare(bool) works out each field's history: it pairs every field with the matching
 * field of the previous container, carries sticky flags forward, collects the fields changed in
 * this session and scores each change by edit distance. It runs first on the session's own batch
 * fields, then on each document, and finally Total fills in vendor and average confidence. The
 * Batch setter registers the session with its batch, and Prev and Next walk the chain.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PADService
{
  [Serializable]
  [DebuggerDisplay("Batch = {Session.BatchGuid}, ReceivedTime = {ReceivedTime}, EndTime = {SessionEndTime}")]
  public class Session2 : IFieldContainer
  {
    public readonly Session Session;
    /// <summary>
    /// One Document2 per raw document; the shared empty array when the session has none, so loops
    /// over Documents need no null check after either constructor with arguments.
    /// </summary>
    public Document2[] Documents;
    public readonly Page2[] Pages;
    /// <summary>
    /// The constructor always creates this list, and AddField creates it when it is null, so
    /// GetFields falls back to the empty array only after the parameterless constructor.
    /// </summary>
    public List<Field2> BatchFields;
    /// <summary>
    /// Filled by SetChangedFields when Compare runs on the session itself.
    /// </summary>
    public Field2[] ChangedBatchFields;
    private Batch _parent;
    /// <summary>
    /// Explicit predecessor in the chain; when it is null, Prev falls back to the split parent's
    /// last child session.
    /// </summary>
    private Session2 _prev;
    public bool Written;
    [NonSerialized] public bool Buffered;
    public bool IsFinished;
    public string IngestionField;

    /// <summary>
    /// Lets Compare treat a session and a document the same way through IFieldContainer.
    /// </summary>
    public IFieldContainer Previous => Prev;

    public ICollection<Field2> GetFields() => (ICollection<Field2>)BatchFields ?? emptyField2Array;

    public void SetChangedFields(Field2[] fields)
    {
      ChangedBatchFields = fields;
    }

    public void AddField(Field2 field)
    {
      if (BatchFields == null)
        BatchFields = new List<Field2>();
      BatchFields.Add(field);
    }

    /// <summary>
    /// At session level the touched and rejected flags are always false, so Compare never resets
    /// history for batch fields and never sets a touched flag on a session.
    /// </summary>
    public bool GetHasEverBeenTouched() => false;

    public void SetHasEverBeenTouched(bool value)
    {
    }

    public bool GetHasBeenTouched() => false;

    public bool GetHasBeenRejected() => false;

    /// <summary>
    /// Only a Session121 carries raw batch fields; the result is whether this exact raw field is in
    /// that array.
    /// </summary>
    public bool HasBeenReceivedInThisSession(Field field)
    {
      if (!(Session is Session121 session121) || session121.BatchFields == null)
        return false;
      return session121.BatchFields.Contains(field);
    }

    /// <summary>
    /// Pairs fields across sessions by row number plus table and field names compared with h.eqlIC.
    /// Returns the first match, or null when there are no batch fields or nothing matches.
    /// </summary>
    public Field2 GetField(Field2 pf)
    {
      if (BatchFields != null)
      {
        foreach (var batchField in BatchFields)
        {
          if (batchField.Field.RowNumber == pf.Field.RowNumber && h.eqlIC(batchField.Field.TableName, pf.Field.TableName) && h.eqlIC(batchField.Field.FieldName, pf.Field.FieldName))
            return batchField;
        }
      }
      return null;
    }

    public Session2()
    {
    }

    /// <summary>
    /// Chains to the main constructor with the batch's last session as the predecessor and final
    /// set to true, so the Batch setter attaches the session without adding its id to Sessions.
    /// When the batch already has a final session, that Id is reused, and if that session was
    /// already written the batch is flagged for a rewrite.
    /// </summary>
    public Session2(Batch parent, Session original)
      : this(original, parent.Last, true)
    {
      Batch = parent;
      var final = parent.Final;
      if (final == null)
        return;
      Session.Id = final.Session.Id;
      if (!final.Written)
        return;
      parent.finalSessionHasToBeRewritten = true;
    }

    /// <summary>
    /// Wraps every raw document and page and copies Session121 batch fields into Field2 objects
    /// with no parent document.
    /// </summary>
    public Session2(Session original, Session2 previous, bool final)
    {
      IsFinished = final;
      Session = original;
      var session121 = Session as Session121;
      if (Session.Documents == null || Session.Documents.Length == 0)
      {
        Documents = emptyDocument2Array;
      }
      else
      {
        Documents = new Document2[Session.Documents.Length];
        for (var index = 0; index < Documents.Length; ++index)
          Documents[index] = new Document2(Session.Documents[index], this);
      }
      if (Session.Pages == null || Session.Pages.Length == 0)
      {
        Pages = emptyPage2Array;
      }
      else
      {
        Pages = new Page2[Session.Pages.Length];
        // Each page keeps its position in the raw array.
        for (var index = 0; index < Pages.Length; ++index)
          Pages[index] = new Page2(Session.Pages[index], this, index);
      }
      BatchFields = new List<Field2>();
      if (session121?.BatchFields != null)
      {
        for (var index = 0; index < session121.BatchFields.Length; ++index)
          BatchFields.Add(new Field2(session121.BatchFields[index], null, this));
      }
      _prev = previous;
    }

    /// <summary>
    /// Numbered sessions are keyed as "N:" from SessionNumber (session 7 gives "7:"). Other
    /// sessions are keyed by start and end time, each written as yyyyMMddHHmmssfffffff and joined
    /// by a colon; a missing time gives an empty segment.
    /// </summary>
    public static string GetId(Session s)
    {
      var numberedSession = s as NumberedSession;
      return (numberedSession != null ? $"{numberedSession.SessionNumber}:" : "") + (numberedSession == null ? $"{s.StartTime:yyyyMMddHHmmssfffffff}:{s.EndTime:yyyyMMddHHmmssfffffff}" : "");
    }

    /// <summary>
    /// If the batch already lists this session's id, the setter returns without attaching, so Batch
    /// stays as it was. Otherwise it marks the batch changed and records the id only for unfinished
    /// sessions. TrackedFromCreated stays true once set, and CentralBatchId is filled only while it
    /// is still 0.
    /// </summary>
    public Batch Batch
    {
      get => _parent;
      set
      {
        var id = GetId(Session);
        if (value.Sessions.Contains(id))
          return;
        value.Changed = true;
        _parent = value;
        if (!IsFinished)
          value.Sessions.Add(id);
        if (!value.TrackedFromCreated)
          value.TrackedFromCreated = Session.BatchCreated > 0L;
        if (value.CentralBatchId != 0)
          return;
        value.CentralBatchId = CentralBatchId;
      }
    }

    /// <summary>
    /// For the first session of a split child batch, the predecessor is looked up through the split
    /// parent.
    /// </summary>
    public Session2 Prev
    {
      get
      {
        if (_prev != null)
          return _prev;
        return Batch != null && Batch.SplitParent != null ? Batch.SplitParent.GetChildLast(Batch) : null;
      }
    }

    /// <summary>
    /// After clearing, Prev uses only the split parent route, and IsSplitChild can become true.
    /// </summary>
    public void PrevClear() => _prev = null;

    /// <summary>
    /// Walks back from the batch's last session until it finds the one whose Prev is this. Returns
    /// null when this is the last session or is not in the chain.
    /// </summary>
    public Session2 Next
    {
      get
      {
        if (Batch == null || this == Batch.Last)
          return null;
        for (var last = Batch.Last; last != null; last = last.Prev)
        {
          if (last.Prev == this)
            return last;
        }
        return null;
      }
    }

    public Document2 GetDocument(string documentGuid)
    {
      foreach (var document in Documents)
      {
        if (document.Document.DocumentGuid == documentGuid)
          return document;
      }
      return null;
    }

    /// <summary>
    /// Page20 pages are matched by PageGUID, and only against Page20 candidates; any other page is
    /// matched by PageId.
    /// </summary>
    public Page2 GetPage(Page page)
    {
      if (!(page is Page20 page20))
      {
        foreach (var candidate in Pages)
        {
          if (candidate.Page.PageId == page.PageId)
            return candidate;
        }
      }
      else
      {
        foreach (var candidate in Pages)
        {
          if (candidate.Page is Page20 candidatePage20 && candidatePage20.PageGUID == page20.PageGUID)
            return candidate;
        }
      }
      return null;
    }

    public int GetPageCount(string documentGuid)
    {
      var pageCount = 0;
      foreach (var page in Pages)
      {
        if (page.Page.DocumentGuid == documentGuid)
          ++pageCount;
      }
      return pageCount;
    }

    /// <summary>
    /// An unfinished session reports its next state. A finished one is "Released" when its module
    /// is a release module, "Timeout" when the operator is "[TIMEOUT]", and otherwise "Deleted";
    /// IsDeleted uses the same rule.
    /// </summary>
    public string State
    {
      get
      {
        if (!IsFinished)
          return Session.NextState;
        if (IsReleased)
          return "Released";
        return Session.Operator == "[TIMEOUT]" ? "Timeout" : "Deleted";
      }
    }

    public bool IsReleased => h.moduleIsReleaseExe(Session.ModuleUniqueId);

    /// <summary>
    /// Counts document fields only; batch fields are not included.
    /// </summary>
    public int FieldCount
    {
      get
      {
        var fieldCount = 0;
        foreach (var document in Documents)
          fieldCount += document.GetFields().Count;
        return fieldCount;
      }
    }

    public int FieldsChanged
    {
      get
      {
        var fieldsChanged = 0;
        foreach (var document in Documents)
        {
          if (document.ChangedFields != null)
            fieldsChanged += document.ChangedFields.Length;
        }
        return fieldsChanged;
      }
    }

    public int CountDistinctBatchGuid => !IsSplitChild ? 0 : 1;

    public bool IsDeleted => IsFinished && !IsReleased && Session.Operator != "[TIMEOUT]";

    /// <summary>
    /// True only for the unfinished session where rejection begins: it goes to "Error" while its
    /// predecessor does not, or it has no predecessor.
    /// </summary>
    public bool HasBeenRejected
    {
      get
      {
        if (IsFinished)
          return false;
        return IsRejected && (Prev == null || !Prev.IsRejected);
      }
    }

    public bool HasBeenUnrejected => Prev != null && Prev.IsRejected && !IsRejected;

    public bool PriorityHasBeenChanged => h.v(PriorityPrevious) && PriorityPrevious != Session.Priority;

    /// <summary>
    /// A batch with a split parent whose session has no explicit predecessor. ParentBatchGuid reads
    /// Batch, so this needs Batch to be set.
    /// </summary>
    public bool IsSplitChild => ParentBatchGuid != null && _prev == null;

    public bool IsValidateModule => GaltarixCaptureDB.IsValidation(Session);

    public bool IsAutomaticModule => GaltarixCaptureDB.IsAutomatic(Session);

    public bool IsManualModule => !IsAutomaticModule;

    public bool IsRejected => Session.NextState == "Error";

    public string SessionID => Session.Id;

    public string ParentBatchGuid => Batch.SplitParentGuid;

    public string PriorityPrevious => Prev == null || !h.v(Prev.Session.Priority) ? null : Prev.Session.Priority;

    /// <summary>
    /// Nonzero only when IsRemoteSite is exactly "0" and ExternalBatchId parses as an int: "0" with
    /// "42" gives 42, while "1" with "42" gives 0.
    /// </summary>
    public int CentralBatchId => !(Session.IsRemoteSite == "0") || Session.ExternalBatchId == null || !int.TryParse(Session.ExternalBatchId, out var result) ? 0 : result;

    /// <summary>
    /// Null when the operator fails h.v; otherwise it expects both times to be set. The span is
    /// floored, so 90.7 seconds gives 90.
    /// </summary>
    public long? ProcessingSeconds
    {
      get
      {
        if (!h.v(Session.Operator))
          return new long?();
        var endTime = Session.EndTime;
        var startTime = Session.StartTime;
        var timeSpan = endTime.HasValue & startTime.HasValue ? new TimeSpan?(endTime.GetValueOrDefault() - startTime.GetValueOrDefault()) : new TimeSpan?();
        return new long?((long) Math.Floor(timeSpan.Value.TotalSeconds));
      }
    }

    /// <summary>
    /// The gap between the previous session's end and this start. Math.Abs makes the order
    /// irrelevant and the cast truncates, so -12.5 seconds gives 12.
    /// </summary>
    public long? WaitingSeconds
    {
      get
      {
        if (!h.v(Session.Operator) || Prev == null)
          return new long?();
        var startTime = Session.StartTime;
        var endTime = Prev.Session.EndTime;
        var timeSpan = !startTime.HasValue || !endTime.HasValue ? new TimeSpan?() : new TimeSpan?(startTime.GetValueOrDefault() - endTime.GetValueOrDefault());
        return new long?((long) Math.Abs(timeSpan.Value.TotalSeconds));
      }
    }

    public DateTime? FinishTime => !IsFinished ? new DateTime?() : Session.EndTime;

    /// <summary>
    /// These read Nullable.Value, so they throw InvalidOperationException when the time is missing.
    /// </summary>
    public DateTime SessionEndTime => Session.EndTime.Value;

    public DateTime SessionStartTime => Session.StartTime.Value;

    public DateTime ReceivedTime => Session.SessionReceivedTime.Value;

    public DateTime? BatchCreatedDatetime => Session.BatchCreationDateTime;

    private DateTime LocalEndTime => (DateTime) InsightDataDB.Writer.ToInsightTime(Session.EndTime.Value);

    /// <summary>
    /// DayOfWeek counts from Sunday as 0, so this gives 1 for Sunday through 7 for Saturday.
    /// </summary>
    public int DayOfWeek => 1 + (int) LocalEndTime.DayOfWeek;

    public int HourOfDay => LocalEndTime.Hour;

    /// <summary>
    /// Takes the vendor from the first non-blank special batch field and stops scanning there, so
    /// ingestion fields after it are not read; before that, the last non-blank ingestion field
    /// wins. Each document starts with that vendor, and its own last non-blank special field
    /// overrides it. Average confidence divides the sum of the parseable confidences by the count
    /// of all fields, so "80", "90" and "x" give 170 / 3 ≈ 56.67.
    /// </summary>
    private void Total()
    {
      string vendor = null;
      if (BatchFields != null)
      {
        foreach (var batchField in BatchFields)
        {
          if (batchField.Field.FieldName == InsightDataDBSpecialField.Field && !string.IsNullOrWhiteSpace(batchField.Field.Value))
          {
            vendor = batchField.Field.Value;
            break;
          }
          if (batchField.Field.FieldName == InsightDataDBIngestionField.Field && !string.IsNullOrWhiteSpace(batchField.Field.Value))
            IngestionField = batchField.Field.Value;
        }
      }
      foreach (var document in Documents)
      {
        double confidenceSum = 0.0;
        document.Vendor = vendor;
        foreach (var field in document.GetFields())
        {
          if (double.TryParse(field.Field.Confidence, out var result))
            confidenceSum += result;
          if (field.Field.FieldName == InsightDataDBSpecialField.Field && !string.IsNullOrWhiteSpace(field.Field.Value))
            document.Vendor = field.Field.Value;
        }
        var averageConfidence = document.GetFields().Count == 0 ? 0.0 : confidenceSum / document.GetFields().Count;
        document.AverageConfidence = averageConfidence;
      }
    }

    /// <summary>
    /// Shared by batch fields (fc is this) and documents; cfo is the changed-fields-only mode.
    /// Fields gathered into changedFields are scored at the end and become fc's changed fields.
    /// </summary>
    public void Compare(IFieldContainer fc, bool final, bool cfo, bool allBatchFields)
    {
      var previous = fc.Previous;
      List<Field2> changedFields = null;
      if (IsAutomaticModule)
      {
        foreach (var field in fc.GetFields())
          field.ValueIsFromAutomaticModule = true;
      }
      // A rejected container loses its validity and change history.
      if (fc.GetHasBeenRejected())
      {
        foreach (var field in fc.GetFields())
        {
          field.HasEverBeenValidInAutomatic = new bool?();
          field.HasEverBeenChanged = false;
        }
      }
      if (previous != null && previous.GetFields() != null)
      {
        if (cfo)
        {
          foreach (var current in fc.GetFields())
          {
            var field121 = current.Field as Field121;
            // Counts as a user change when batch field saving in automatic modules applies, when
            // the flag is ignored, or when the field has no UserChanged value; otherwise the flag
            // itself decides.
            var userChanged = Processor.SaveBatchFieldChangesInAutomaticModules && current.Field.IsBatchField || Processor.IgnoreUserChangedFlag || field121?.UserChanged == null || field121.UserChanged.Value;
            if (h.asterisks(current.Field.Value) && (IsManualModule & userChanged || Processor.SaveBatchFieldChangesInAutomaticModules && current.Field.IsBatchField) && !final)
            {
              if (changedFields == null)
                changedFields = new List<Field2>();
              if (!changedFields.Contains(current))
                changedFields.Add(current);
            }
          }
        }
        // Fields present earlier but missing now are added to fc as the same Field2 instances and
        // re-pointed at this session. Parent becomes null when fc is not a Document2.
        if (!allBatchFields)
        {
          foreach (var field in previous.GetFields())
          {
            if (fc.GetField(field) == null)
            {
              fc.AddField(field);
              field.Parent = fc as Document2;
              field.Session = this;
            }
          }
        }
        // A rejected container stops here, so any fields collected in cfo mode are discarded and
        // the final and touched steps are skipped.
        if (fc.GetHasBeenRejected())
          return;
        foreach (var current in fc.GetFields())
        {
          var previousField = previous.GetField(current);
          current.Prev = previousField;
          var field121 = current.Field as Field121;
          var userChanged = Processor.SaveBatchFieldChangesInAutomaticModules && current.Field.IsBatchField || Processor.IgnoreUserChangedFlag || field121?.UserChanged == null || field121.UserChanged.Value;
          // The recognized and validated flags stay true once set. Validity and change history are
          // copied forward, and the character counts only when they are positive.
          if (previousField != null)
          {
            if (current.HasBeenRecognized || previousField.HasEverBeenRecognized)
              current.HasEverBeenRecognized = true;
            if (current.HasBeenValidated || previousField.HasEverBeenValidated)
              current.HasEverBeenValidated = true;
            current.HasEverBeenValidInAutomatic = previousField.HasEverBeenValidInAutomatic;
            current.HasEverBeenValidInManual = previousField.HasEverBeenValidInManual;
            if (previousField.ChangedCharacterCount > 0)
              current.ChangedCharacterCount = previousField.ChangedCharacterCount;
            if (previousField.TotalChangedCharacterCount > 0)
              current.TotalChangedCharacterCount = previousField.TotalChangedCharacterCount;
            current.HasEverBeenChanged = previousField.HasEverBeenChanged;
          }
          if (IsAutomaticModule)
          {
            var validatedField = current.Field as ValidatedField;
            // Validity is recorded only for fields received in this session, so carried fields
            // keep their inherited verdict.
            if (validatedField?.IsValid.HasValue == true && fc.HasBeenReceivedInThisSession(current.Field))
              current.HasEverBeenValidInAutomatic = new bool?(validatedField.IsValid.Value);
            if (Processor.SaveBatchFieldChangesInAutomaticModules && current.Field.IsBatchField && current.HasBeenChanged && userChanged && !final)
            {
              if (changedFields == null)
                changedFields = new List<Field2>();
              if (!changedFields.Contains(current))
                changedFields.Add(current);
            }
          }
          else
          {
            // The first manual module turns the automatic verdict into a manual one and resets
            // change history, so manual edits are counted from zero.
            if (current.HasEverBeenValidInAutomatic.HasValue)
            {
              current.HasEverBeenValidInManual = new bool?(current.HasEverBeenValidInAutomatic.Value);
              current.HasEverBeenChanged = false;
              current.HasEverBeenValidInAutomatic = new bool?();
              current.TotalChangedCharacterCount = current.ChangedCharacterCount = 0;
            }
            // Unchanged fields keep the earlier values from the previous field, so the chain of
            // previous values survives sessions without edits.
            if (current.HasBeenChanged && userChanged && !final)
            {
              if (changedFields == null)
                changedFields = new List<Field2>();
              if (!changedFields.Contains(current))
                changedFields.Add(current);
            }
            else if (previousField != null)
            {
              if (previousField.ValuePrevious != null)
                current.ValuePrevious = previousField.ValuePrevious;
              if (previousField.ValuePreviousManual != null)
                current.ValuePreviousManual = previousField.ValuePreviousManual;
            }
          }
        }
      }
      else
      {
        // No previous container: only this session's own flags and changes count.
        foreach (var current in fc.GetFields())
        {
          var field121 = current.Field as Field121;
          var userChanged = Processor.SaveBatchFieldChangesInAutomaticModules && current.Field.IsBatchField || Processor.IgnoreUserChangedFlag || field121?.UserChanged == null || field121.UserChanged.Value;
          if (current.HasBeenRecognized)
            current.HasEverBeenRecognized = true;
          if (current.HasBeenValidated)
            current.HasEverBeenValidated = true;
          if (IsAutomaticModule)
          {
            var validatedField = current.Field as ValidatedField;
            if (validatedField?.IsValid.HasValue == true)
              current.HasEverBeenValidInAutomatic = new bool?(validatedField.IsValid.Value);
            if (Processor.SaveBatchFieldChangesInAutomaticModules && current.Field.IsBatchField && current.HasBeenChanged && userChanged && !final)
            {
              if (changedFields == null)
                changedFields = new List<Field2>();
              if (!changedFields.Contains(current))
                changedFields.Add(current);
            }
          }
          else if (current.HasBeenChanged && !final && (userChanged || allBatchFields))
          {
            if (changedFields == null)
              changedFields = new List<Field2>();
            if (!changedFields.Contains(current))
              changedFields.Add(current);
          }
        }
      }
      // The total is reset to the current value's length. The predecessor's value becomes
      // ValuePrevious when it came from an automatic module; otherwise it becomes
      // ValuePreviousManual and the older automatic value is kept. For example, "1234" changed to
      // "1243" scores 2.
      if (changedFields != null)
      {
        foreach (var field in changedFields)
        {
          field.HasEverBeenChanged = true;
          field.TotalChangedCharacterCount = field.Value?.Length ?? 0;
          string valueB = null;
          if (field.Prev != null)
          {
            var prev = field.Prev;
            valueB = prev.Value;
            if (prev.ValueIsFromAutomaticModule)
            {
              field.ValuePrevious = valueB;
              field.ValuePreviousManual = null;
            }
            else
            {
              field.ValuePreviousManual = valueB;
              field.ValuePrevious = prev.ValuePrevious;
            }
          }
          field.ChangedCharacterCount = WagnerFisherEditDistance(field.Value, valueB);
        }
        // Only set when something changed, so fc keeps its earlier changed fields otherwise.
        fc.SetChangedFields(changedFields.ToArray());
      }
      // In a final session, every field whose IsChanged is false has both counts zeroed.
      if (final)
      {
        foreach (var field in fc.GetFields())
        {
          if (!field.IsChanged)
            field.ChangedCharacterCount = field.TotalChangedCharacterCount = 0;
        }
      }
      if ((previous == null || !previous.GetHasEverBeenTouched()) && !fc.GetHasBeenTouched())
        return;
      fc.SetHasEverBeenTouched(true);
    }

    /// <summary>
    /// ChangedFieldsOnly comes from numbered sessions. The custom flag that includes all batch
    /// fields is read only on session number 1. Documents are processed after the batch fields, and
    /// Total runs last so it sees every carried field.
    /// </summary>
    public void Compare(bool final)
    {
      var changedFieldsOnly = false;
      var allBatchFields = false;
      if (Session is NumberedSession numberedSession)
      {
        changedFieldsOnly = numberedSession.ChangedFieldsOnly;
        if (numberedSession.SessionNumber == 1 && Session.Customs != null)
        {
          foreach (var custom in Session.Customs)
          {
            if (custom.Name == "CreationSesionIncludesAllBatchFields" && custom.Value == "1")
            {
              allBatchFields = true;
              break;
            }
          }
        }
      }
      Compare(this, final, changedFieldsOnly, allBatchFields);
      foreach (var document in Documents)
      {
        document.SetRecursiveProperties();
        var moduleUniqueId = Session.ModuleUniqueId;
        // Falls back to the split document when the document has no own predecessor but its parent
        // has one.
        var previousDocument = document.Prev ?? (document.Parent != null && document.Parent.Prev != null ? document.GetSplitDocument() : null);
        if (previousDocument != null)
        {
          document.ClassificationHasEverBeenValidInAutomatic = previousDocument.ClassificationHasEverBeenValidInAutomatic;
          document.ClassificationHasEverBeenValidInManual = previousDocument.ClassificationHasEverBeenValidInManual;
          document.ClassificationHasEverBeenChanged = previousDocument.ClassificationHasEverBeenChanged;
        }
        // A document first seen in a scan or QC module with a valid doc type counts as correctly
        // classified automatically.
        if (previousDocument == null && (h.moduleIsScanExe(moduleUniqueId) || h.moduleIsQCExe(moduleUniqueId)) && Document2.IsValidDocType(document.DocType))
        {
          document.ClassificationHasEverBeenValidInAutomatic = true;
          document.ClassificationHasEverBeenValidInManual = new bool?();
          document.ClassificationHasEverBeenChanged = false;
        }
        else if (IsAutomaticModule && document.HasBeen_Re_Classified)
        {
          document.ClassificationHasEverBeenValidInAutomatic = new bool?(document.Document.KtmClassificationIsConfident);
          document.ClassificationHasEverBeenValidInManual = new bool?();
          document.ClassificationHasEverBeenChanged = false;
        }
        else if (!IsAutomaticModule)
        {
          if (document.ClassificationHasEverBeenValidInAutomatic.HasValue)
          {
            document.ClassificationHasEverBeenValidInManual = document.ClassificationHasEverBeenValidInAutomatic;
            document.ClassificationHasEverBeenValidInAutomatic = new bool?();
          }
          if (document.ClassificationHasEverBeenValidInManual.HasValue && !document.ClassificationHasEverBeenChanged && !final)
            document.ClassificationHasEverBeenChanged = document.HasBeen_Re_Classified;
        }
        Compare(document, final, changedFieldsOnly, false);
        // For a reclassified Session20 document, fields outside the new class's published field
        // list are removed; ToArray takes a snapshot so removing during the loop is allowed.
        if (Session is Session20 session20 && document.HasBeenReclassified)
        {
          var fieldList = PublishDocumentClassField.GetFieldList(session20.PublishGuid, document.Document.DocClass);
          if (fieldList != null)
          {
            foreach (var field in document.Fields.Where(x => !fieldList.Contains(x.Field.FieldName)).ToArray())
              document.Fields.Remove(field);
          }
        }
      }
      Total();
    }

    /// <summary>
    /// Counts one for a null or empty side; for example, null against "abc" gives 3. The common
    /// prefix and suffix are trimmed, a difference of at most two after trimming is returned
    /// directly, and only the remaining middle goes through the dynamic-programming matrix.
    /// </summary>
    private static int WagnerFisherEditDistance(string a, string b)
    {
      if (string.IsNullOrEmpty(b))
        return a != null ? a.Length : 0;
      if (string.IsNullOrEmpty(a))
        return b != null ? b.Length : 0;
      var minLength = Math.Min(a.Length, b.Length);
      var prefix = 0;
      var suffix = 0;
      for (; prefix < minLength && a[prefix] == b[prefix]; ++prefix)
      {
      }
      // One string starts with the other, so the distance is the length difference: "abc" against
      // "abcde" gives 2.
      if (prefix >= minLength)
        return Math.Max(a.Length, b.Length) - prefix;
      var endA = a.Length - 1;
      var endB = b.Length - 1;
      // The suffix is bounded so it cannot overlap the prefix within the shorter string.
      while (suffix < minLength - prefix && a[endA] == b[endB])
      {
        ++suffix;
        --endA;
        --endB;
      }
      var distance = Math.Max(a.Length, b.Length) - suffix - prefix;
      if (distance <= 2)
        return distance;
      // Each side is capped at 25000 so indices and counts fit in short; longer middles are
      // compared only on their first 25000 characters.
      short lengthA = (short) Math.Min(a.Length - prefix - suffix, 25000);
      short lengthB = (short) Math.Min(b.Length - prefix - suffix, 25000);
      var matrix = new short[lengthA + 1, lengthB + 1];
      for (short index = 1; index < lengthA + 1; ++index)
        matrix[index, 0] = index;
      for (short index = 1; index < lengthB + 1; ++index)
        matrix[0, index] = index;
      var column = 0;
      for (var indexB = prefix; column < lengthB; ++indexB)
      {
        var row = 0;
        var indexA = prefix;
        while (row < lengthA)
        {
          // Equal characters take the diagonal cost; otherwise the cell is one plus the cheapest
          // of deletion, insertion or substitution.
          if (a[indexA] == b[indexB])
            matrix[row + 1, column + 1] = matrix[row, column];
          else
            matrix[row + 1, column + 1] = (short) Math.Min(Math.Min(matrix[row, column + 1] + 1, matrix[row + 1, column] + 1), matrix[row, column] + 1);
          ++row;
          ++indexA;
        }
        ++column;
      }
      return matrix[lengthA, lengthB];
    }

    /// <summary>
    /// Shared zero-length arrays used for sessions with no documents, pages or fields.
    /// </summary>
    private static Document2[] emptyDocument2Array = new Document2[0];
    private static Page2[] emptyPage2Array = new Page2[0];
    private static Field2[] emptyField2Array = new Field2[0];
  }
}
