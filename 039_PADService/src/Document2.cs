/*
 * Wraps one Document as received in one Session2, together with Field2 wrappers and its Parent
 * session. Most indicators compare the document with the one that has the same DocumentGuid in the
 * previous session, reached through Prev. Merge and split detection compare which document each
 * page belongs to in adjacent sessions. Doc-type history lives in _docTypePrevious and
 * _docTypePreviousInherited. SetDocTypePrevious reads these from the previous document, so that
 * document must be processed first. HasDisappearedInNextSession also looks into split child
 * batches through Processor.BatchQueue.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PADService
{
  [System.Diagnostics.DebuggerDisplay("Document = {Document.DocumentGuid}")]
  [System.Serializable]
  public class Document2: IFieldContainer
  {
    // Constructors

    public const string UnclassifiedDocType = "[unclassified]";

    public Document2()
    {
    }
    /// <summary>
    /// A document with no fields gets an empty list, so Fields is never null after this
    /// constructor.
    /// </summary>
    public Document2(Document d, Session2 s)
    {
      this.Document = d;
      Parent = s;
      Fields = new List<Field2>();
      if (d.Fields != null) foreach (var _ in d.Fields) Fields.Add(new Field2(_, this, s));
    }

    #region IFieldContainer interface
    /// <summary>
    /// Null when the parent session has no previous session or the document is absent there.
    /// </summary>
    public Document2 Prev { get { return Parent.Prev == null ? null : Parent.Prev.GetDocument(Document.DocumentGuid); } }
    public IFieldContainer Previous { get { return Prev; } }
    public ICollection<Field2> GetFields() { return Fields; }
    public void SetChangedFields(Field2[] fields) { this.ChangedFields = fields; }
    public void AddField(Field2 field) { Fields.Add(field); }

    public bool GetHasEverBeenTouched()
    {
      return this.HasEverBeenTouched;
    }

    public void SetHasEverBeenTouched(bool value)
    {
      this.HasEverBeenTouched = value;
    } 

    public bool GetHasBeenTouched()
    {
      return this.HasBeenTouched;
    }

    public void SetRecursiveProperties()
    {
      this.SetDocTypePrevious();
    }

    public bool GetHasBeenRejected()
    {
      return this.HasBeenRejected;
    }

    public bool HasBeenReceivedInThisSession(Field field)
    {
      return Document.Fields != null && Document.Fields.Contains(field);
    }
    #endregion

    /// <summary>
    /// Fields are matched on row number, table name and field name rather than by reference, and
    /// the first match wins.
    /// </summary>
    public Field2 GetField(Field2 pf)
    {
      if (Fields == null) return null;

      foreach (Field2 f in Fields)
      {
        if (f.Field.RowNumber == pf.Field.RowNumber && h.eqlIC(f.Field.TableName, pf.Field.TableName) && h.eqlIC(f.Field.FieldName, pf.Field.FieldName))
          return f;
      }
      return null;
    }

    #region Document Properties, from Session level
    public DateTime? EndTime { get { return Document.SessionEndTime; } }
    public string Operator { get { return Parent.Session.Operator; } }
    public bool Exported { get { return Document.Exported || Parent.IsReleased; } }
    public double FieldsConfidence { get { return AverageConfidence; } }
    /// <summary>
    /// The stored confidence is a percentage, so 85 becomes 0.85. It is null unless this session
    /// KTM-classified the document.
    /// </summary>
    public double? KtmConfidence { get { return HasBeenKtmClassified ? Document.KtmClassificationConfidence / 100.0 : (double?)null; } }
    public double KtmClassificationConfidence { get { return Document.KtmClassificationConfidence / 100.0; } }
    public string Class { get { return DocType; } }
    public string DocType
    {
      get
      {
        // The first populated value wins: KtmDocumentType, then KtmBestSuggestedClass, then
        // FormType.
        var t = h.v(Document.KtmDocumentType) ? Document.KtmDocumentType : h.v(Document.KtmBestSuggestedClass) ? Document.KtmBestSuggestedClass : Document.FormType;
        // A blank type becomes "[unclassified]" only for a KTM-classified document whose session
        // next goes to Ready or Completed.
        return string.IsNullOrWhiteSpace(t) && HasBeenKtmClassified && (Parent.Session.NextState == "Ready" || Parent.Session.NextState == "Completed") ? UnclassifiedDocType : t;
      }
    }
    public static bool IsValidDocType(string t) { return !string.IsNullOrWhiteSpace(t); }
    public string ClassCompressed { get { return HasBeenClassified || HasBeenReclassified ? Class : null; } }
    public string ClassPrevious { get { return (HasBeenClassified || HasBeenReclassified) && Prev != null ? Prev.Class : null; } }
    public void SetDocTypePrevious(string docTypePrevious, bool inherited)
    {
      _docTypePrevious = docTypePrevious;
      _docTypePreviousInherited = inherited;
    }
    /// <summary>
    /// Example: previous type "Invoice" and current "Order" stores "Invoice", not inherited. With
    /// both "Invoice" and the previous document holding "Memo", "Memo" is stored and marked
    /// inherited. The inherited flag suppresses HasBeenClassified and HasBeenReclassified.
    /// </summary>
    public void SetDocTypePrevious()
    {
      _docTypePrevious = null;
      _docTypePreviousInherited = false;

      var lastCategorizedDocument = Prev;

      var psv = lastCategorizedDocument == null || !IsValidDocType(lastCategorizedDocument.DocType);
      // if there is no previous categorized document (or no valid category) then return the default
      if (psv)
      {
        _docTypePrevious = _docTypePrevious = null;
        return;
      }
      // DT(n)<>DT(n-1)
      // This is the only real comparison!
      else if (h.difIC(lastCategorizedDocument.DocType, DocType))
      {
        // then DT_prev(0)==DT(n-1)
        _docTypePrevious = lastCategorizedDocument.DocType;
      }
      // DT(n)==DT(n-1)
      // if the last DT's Prevous is valid and is not the same as the current
      else if (IsValidDocType(lastCategorizedDocument._docTypePrevious) && h.difIC(lastCategorizedDocument._docTypePrevious, DocType))
      {
        // then DT_prev(0)==DT_prev(n-1)
        _docTypePrevious = lastCategorizedDocument._docTypePrevious;
        _docTypePreviousInherited = true;
      }
      // if the last DT's Previous is completely useless then do nothing - if this doc is not reclassified it just does not have DT_Prev tag
      else
      {
        _docTypePreviousInherited = true;
      }
    }
    /// <summary>
    /// Falls back to the current DocType when no earlier type was recorded.
    /// </summary>
    public string DocTypePrevious { get { return _docTypePrevious ?? DocType; } }
    public string FormTypePrevious { get { return FormTypeHasBeenChanged && Prev != null ? Prev.Document.FormType : null; } }
    /// <summary>
    /// After a reclassification this yields the type before it. After classification it yields the
    /// current type.
    /// </summary>
    public string DocTypeBeforeReclass { get { return HasBeenClassified || HasBeenKtmClassified ? DocType : HasBeenReclassified ? _docTypePrevious : null; } }

    public string KtmReviewOutcomeCompressed { get { return HasBeenReviewed ? Document.KtmReviewOutcome : null; } }
    public string KtmReviewOutcomePrevious { get { return HasBeenReviewed && Prev != null ? Prev.Document.KtmReviewOutcome : null; } }
    public string NoteCompressed { get { return NoteHasBeenChanged ? Document.Note : null; } }
    public string NotePrevious { get { return NoteHasBeenChanged && Prev != null ? Prev.Document.Note : null; } }
    /// <summary>
    /// Only finished parent sessions expose their id.
    /// </summary>
    public string PreviousSessionId { get { return !Parent.IsFinished ? null : Parent.SessionID; } }

    /// <summary>
    /// A SeparationType of 1 counts as merged throughout the indicators.
    /// </summary>
    public bool IsDeletedOrMerged { get { return IsDeleted || SeparationType == 1; } }
    /// <summary>
    /// Kept if the next session holds the same guid. Without child batches it counts as gone only
    /// when a next session exists. Otherwise each child batch is loaded through the queue and its
    /// split session is searched, so a document that moved into a split batch does not count as
    /// gone.
    /// </summary>
    public bool HasDisappearedInNextSession
    {
      get
      {
        Session2 n = Parent.Next;
        if (n != null && n.GetDocument(Document.DocumentGuid) != null) return false;

        var children = Parent.Batch == null ? null : Parent.Batch.Children;
        if (children == null) return n != null;

        foreach (BatchDescriptor d in children)
        {
          Batch b = Processor.BatchQueue[d];
          if (b != null && b.SplitSession != null && b.SplitSession.GetDocument(Document.DocumentGuid) != null) return false;
        }
        return true;
      }
    }
    /// <summary>
    /// Dereferences Parent.Next, so a next session must exist. Example: my pages A and B both
    /// belong to guid X in the next session, so X's document from Next is returned. If A maps to X
    /// and B to Y, or only A appears (1 of 2 pages), the result is null.
    /// </summary>
    public Document2 GetMergedDocument()
    {
      string guid = Document.DocumentGuid;
      var m = Parent.Session.Pages;
      // if no merges then quit
      if (m == null) return null;
      // gather my pages
      HashSet<string> p = new HashSet<string>();
      foreach (var _ in m) if (_.DocumentGuid == guid) p.Add(_.PageId);
      // determine if there is exactly 1 separate document in the Next session
      string newGuid = null;
      {
        var np = Parent.Next.Session.Pages;
        if (np == null) return null;
        int i = 0; foreach (var _ in np) if (!string.IsNullOrEmpty(_.DocumentGuid) && p.Contains(_.PageId)) { if (newGuid == null) newGuid = _.DocumentGuid; else if (_.DocumentGuid != newGuid) return null; i++; }
        if (newGuid == null || i != p.Count) return null;

        // if the found other document does not exit - the find is bad - abort
        if (Parent.GetDocument(newGuid) == null) return null;

        // return the found other document
        return Parent.Next.GetDocument(newGuid);
      }
    }
    /// <summary>
    /// Dereferences Parent.Prev. It finds the one previous document that held all my pages, then
    /// tests whether that document lost pages to another document in this session.
    /// </summary>
    public Document2 GetSplitDocument()
    {
      string guid = Document.DocumentGuid;
      var m = Parent.Session.Pages;
      // if no merges then quit
      if (m == null) return null;
      // gather my pages
      HashSet<string> p = new HashSet<string>();
      foreach (var _ in m) if (_.DocumentGuid == guid) p.Add(_.PageId);
      // determine if there is exactly 1 separate document in the Prev session (all my pages must belong to the same doc)
      string newGuid = null;
      {
        var pp = Parent.Prev.Session.Pages;
        if (pp == null) return null;
        int i = 0; foreach (var _ in pp) if (!string.IsNullOrEmpty(_.DocumentGuid) && p.Contains(_.PageId)) { if (newGuid == null) newGuid = _.DocumentGuid; else if (_.DocumentGuid != newGuid) return null; i++; }
        // if no previous document found or the pages STILL do not belong to exactly 1 doc - quit
        if (newGuid == null || i != p.Count) return null;

        // get the document from the found guid (newGuid)
        var res = Parent.Prev.GetDocument(newGuid);
        if (res == null) return null;
        // check if splitness indicator was already computed. if so - return it
        if (res._hasBeenSplit.HasValue)
          return res._hasBeenSplit.Value ? res : null;
        // otherwise determine if the document was actually split in two: build the set of previous pages
        System.Collections.Generic.HashSet<string> n = new HashSet<string>();
        var k = Parent.Prev.Session.Pages;
        foreach (var _ in k) if (_.DocumentGuid == newGuid) n.Add(_.PageId);
        // the document was split if any of its previous pages now belongs to another document
        foreach (var _ in m) if (!string.IsNullOrWhiteSpace(_.DocumentGuid) && _.DocumentGuid != guid && n.Contains(_.PageId)) { res._hasBeenSplit = true; return res; }

        // otherwise - return null
        return null;
      }
    }

    #region HasBeenXXX indicators
    public bool HasBeenRemoved { get { return HasBeenDeleted || SeparationType == 1; } }
    public bool HasBeenDeleted { get { return (Parent != null && Parent.IsDeleted) || IsDeleted; } }
    /// <summary>
    /// First-time classification means a valid type now, no recorded previous type, and nothing
    /// inherited.
    /// </summary>
    public bool HasBeenClassified { get { return !(IsDeleted || HasBeenFinished) && IsValidDocType(DocType) && !IsValidDocType(_docTypePrevious) && !_docTypePreviousInherited; } }
    public bool HasBeenReclassified { get { return !(IsDeleted || HasBeenFinished) && IsValidDocType(_docTypePrevious) && h.difIC(_docTypePrevious, DocType) && !_docTypePreviousInherited; } }
    public bool HasBeen_Re_Classified { get { return HasBeenClassified || HasBeenReclassified; } }
    /// <summary>
    /// Keyed on the exact module name string of the parent session.
    /// </summary>
    public bool HasBeenKtmClassified { get { return !(IsDeletedOrMerged || HasBeenFinished) && Parent.Session.ModuleName == "KTM Server"; } }
    /// <summary>
    /// With no previous document, any populated review outcome counts. Otherwise a differing
    /// outcome counts.
    /// </summary>
    public bool HasBeenReviewed { get { var p = Prev; return !(IsDeletedOrMerged || HasBeenFinished) && (p == null ? h.v(Document.KtmReviewOutcome) : h.difIC(p.Document.KtmReviewOutcome, Document.KtmReviewOutcome)); } }
    public bool HasBeenRejected { get { var p = Prev; return !(IsDeletedOrMerged || HasBeenFinished) && Document.Rejected && (p == null || !p.Document.Rejected); } }
    public bool HasBeenUnrejected { get { var p = Prev; return !(IsDeletedOrMerged || HasBeenFinished) && !Document.Rejected && p != null && p.Document.Rejected; } }
    public bool HasBeenProcessed { get { return !(IsDeletedOrMerged || HasBeenFinished) && ChangedFields != null && ChangedFields.Length > 0; } }
    public bool HasBeenFinished { get { return Parent.IsFinished; } }
    public bool HasBeenChanged
    {
      get
      {
        if (IsDeletedOrMerged) return false;
        var p = Prev;
        // A label change or a move into another batch counts as a change even if no other
        // indicator fires.
        if (p != null && (p.Document.Label != Document.Label || p.Parent.Session.BatchGuid != Parent.Session.BatchGuid)) return true;
        return HasBeenClassified || HasBeenReclassified || HasBeenExported || HasBeenRejected || HasBeenUnrejected || HasBeenReviewed || NoteHasBeenChanged || HasBeenKtmClassified || HasBeenTouched;
      }
    }
    /// <summary>
    /// Automatic modules never count as touching. Past the flag checks, page membership is compared
    /// both ways: a page leaving the document, or a new page joining it, counts.
    /// </summary>
    public bool HasBeenTouched
    {
      get
      {
        if (Parent.IsAutomaticModule) return false;
        if (IsDeletedOrMerged) return true;
        if ((ChangedFields != null && ChangedFields.Length > 0) || HasBeenReclassified || HasBeenRejected) return true;
        Document2 p = Prev;
        if (p == null) return false;
        if (p.Document.Label != Document.Label) return true;
        if (p.Parent.Pages == null) return false;
        var docGuid = Document.DocumentGuid;
        var pPages = p.Parent.Pages;
        foreach (var page in pPages)
        {
          if (page.Page.DocumentGuid != docGuid) continue;
          Page2 newSessionPage = Parent.GetPage(page.Page.PageId);
          if (newSessionPage == null || newSessionPage.Page.DocumentGuid != docGuid) { return true; }
        }
        if (Parent.Pages == null) return false;
        var allPages = Parent.Pages;
        foreach (var page in allPages)
        {
          if (page.Page.DocumentGuid != docGuid) continue;
          Page2 oldSessionPage = p.Parent.GetPage(page.Page.PageId);
          if (oldSessionPage == null || oldSessionPage.Page.DocumentGuid != docGuid) { return true; }
        }
        return false;
      }
    }
    public bool HasBeenExported { get { Document2 p = Prev; return (p == null || !p.Document.Exported) && Document.Exported; } }
    public bool? ExportedPreviously { get { return !Parent.IsFinished ? (bool?)null : Document.Exported; } }
    public bool? ExportedOnRelease { get { return !Parent.IsFinished ? (bool?)null : Parent.IsReleased && Document.Exported; } }
    public bool? IsTouched { get { return !HasEverBeenTouched || !Parent.IsFinished ? (bool?)null : true; } }
    /// <summary>
    /// &amp;&amp; binds tighter than ||, so this reads as a first note being set, or the note
    /// differing from the previous one.
    /// </summary>
    public bool NoteHasBeenChanged { get { Document2 p = Prev; return p == null && h.v(Document.Note) || p != null && h.difIC(Document.Note, p.Document.Note); } }
    public bool IsReviewModule { get { return Parent.Session.ModuleName == "KTM Document Review"; } }
    public bool FormTypeHasBeenChanged { get { Document2 p = Prev; return p != null && h.difIC(p.Document.FormType, Document.FormType); } }
    #endregion

    public string KtmBestSuggestedClassPrevious { get { return null; } }
    public string KtmDocumentTypePrevious { get { return null; } }
    public int? PageCountPrevious { get { return null; } }
    public bool? RejectedPrevious { get { return null; } }

    #endregion

    #region Internals
    public Session2 Parent;
    public readonly Document Document;
    public readonly List<Field2> Fields;
    public Field2[] ChangedFields;
    public double AverageConfidence;
    public string Vendor;
    public bool HasEverBeenTouched;
    #endregion

    #region Public fields
    #region HasBeenXXX indicators
    public string _docTypePrevious;
    public bool IsDeleted;
    public string MergedDocumentGuid;
    public int? SeparationType;
    /// <summary>
    /// Cached on the previous-session document by GetSplitDocument.
    /// </summary>
    private bool? _hasBeenSplit = null;
    public bool _docTypePreviousInherited;
    #endregion
    #endregion
  } //Document2
} //PADService
