/*
 * Wraps the raw document and field records of one session and links each to the same record in the
 * previous session. It derives change flags by comparing the two: classification,
 * reclassification, review, rejection, export, note edits, page moves, merges and splits.
 * Document2 builds one Field2 per raw field, and its Prev property finds the document with the
 * same guid in Parent.Prev. Most HasBeen flags compare the current record with that previous one.
 * Field2 takes its session either from an explicit value or from its parent document, so batch
 * fields can exist without a document. Global closes listener records and the timer at application
 * end, and StringIgnoreCaseComparer compares strings ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace PADService
{
    #region ثثثثثثثPADFramework/PADFramework/Document.cs
    /// <summary>
    /// One document as seen in one session. Flags such as HasBeenClassified read _docTypePrevious,
    /// so SetDocTypePrevious should run first, and earlier sessions should run before later ones,
    /// because the values are carried forward from Prev.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("Document = {Document.DocumentGuid}")]
    public class Document2 : IFieldContainer
    {
        /// <summary>
        /// DocType returns this marker when every type source is blank for a HasBeenKtmClassified
        /// document whose session's NextState is "Ready" or "Completed"; IsValidDocType accepts it
        /// because it is not whitespace.
        /// </summary>
        public const string UnclassifiedDocType = "[unclassified]";
        public Session2 Parent; // non-null
        public readonly Document Document; // non-null
        public readonly List<Field2> Fields; // non-null
        /// <summary>
        /// Set through SetChangedFields and read by FieldsChanged and HasBeenTouched;
        /// Field2.HasBeenChanged looks for its own instance in this array by reference, not by
        /// name.
        /// </summary>
        public Field2[] ChangedFields;
        public double AverageConfidence;
        public string Vendor; // ref, null
        public bool HasEverBeenTouched;
        public bool? ClassificationHasEverBeenValidInManual;
        public bool? ClassificationHasEverBeenValidInAutomatic;
        public bool ClassificationHasEverBeenChanged;
        public string _docTypePrevious; // ref, null
        public bool IsDeleted;
        public string MergedDocumentGuid; // ref, null
        /// <summary>
        /// A value of 1 is treated as merged by IsDeletedOrMerged and HasBeenRemoved.
        /// </summary>
        public int? SeparationType;
        public bool _docTypePreviousInherited;
        /// <summary>
        /// Cached on the previous-session document by GetSplitDocument; only true is ever stored
        /// here, so null means the split check runs again.
        /// </summary>
        private bool? _hasBeenSplit;
        public string _docTypeBeforeReclass; // ref, null

        public IFieldContainer Previous { get { return Prev; } }
        public ICollection<Field2> GetFields()
        {
            return Fields;
        }
        public void SetChangedFields(Field2[] fields)
        {
            ChangedFields = fields;
        }
        public void AddField(Field2 f)
        {
            Fields.Add(f);
            // The key map is updated only after GetField has built it; before that, adding to
            // Fields is enough because the map is built from Fields on first use.
            if (_fields2 != null)
                AddFieldToHash(f);
        }
        public bool GetHasEverBeenTouched()
        {
            return HasEverBeenTouched;
        }
        public void SetHasEverBeenTouched(bool value)
        {
            HasEverBeenTouched = value;
        }
        public bool GetHasBeenTouched()
        {
            return HasBeenTouched;
        }
        public void SetRecursiveProperties()
        {
            SetDocTypePrevious();
        }
        public bool GetHasBeenRejected()
        {
            return HasBeenRejected;
        }

        /// <summary>
        /// True only when this exact field object is in the raw document's field array received in
        /// this session; a null array gives false.
        /// </summary>
        public bool HasBeenReceivedInThisSession(Field field)
        {
            return Document.Fields != null && Document.Fields.Contains(field);
        }

        /// <summary>
        /// Below 100 fields it scans linearly and matches name, row number and table (through
        /// h.eql), returning the first match. At 100 or more it builds _fields2 from Fields once
        /// and looks up GetFieldKey. Both paths return null when nothing matches.
        /// </summary>
        public Field2 GetField(Field2 pf)
        {
            if (Fields.Count < 100)
            {
                foreach (var f in Fields)
                    if (f.Field.FieldName == pf.Field.FieldName && f.Field.RowNumber == pf.Field.RowNumber && h.eql(f.Field.TableName, pf.Field.TableName))
                        return f;
            }
            else
            {
                if (_fields2 == null)
                {
                    _fields2 = new Dictionary<string, Field2>(Fields.Count);
                    foreach (var f in Fields)
                        AddFieldToHash(f);
                }
                var key = GetFieldKey(pf.Field);
                Field2 val;
                if (_fields2.TryGetValue(key, out val))
                    return val;
            }
            return null;
        }
        public Document2()
        {
        }

        /// <summary>
        /// Fields is never null afterwards: a null raw field array gives an empty list, and
        /// otherwise each raw field gets one Field2 bound to this document and session s.
        /// </summary>
        public Document2(Document d, Session2 s)
        {
            Document = d;
            Parent = s;
            if (d.Fields != null)
            {
                Fields = new List<Field2>(d.Fields.Length);
                foreach (var f in d.Fields)
                    Fields.Add(new Field2(f, this, s));
            }
            else
                Fields= new List<Field2>();
        }

        /// <summary>
        /// Null when the session has no previous session or the previous session holds no document
        /// with this guid.
        /// </summary>
        public Document2 Prev { get { return Parent.Prev == null? null: Parent.Prev.GetDocument(Document.DocumentGuid); } }
        /// <summary>
        /// Deleted documents and documents in finished sessions report 0 changed fields even if
        /// ChangedFields is set.
        /// </summary>
        public int FieldsChanged { get { return ChangedFields == null || IsDeleted || HasBeenFinished ? 0 : ChangedFields.Length; } }
		/// <summary>
		/// Null while the session is unfinished or the document was rejected in this session;
		/// otherwise the manual validity flag, or null if it was never set.
		/// </summary>
		public bool? ClassificationIsValid { get { return HasBeenRejected || ! Parent.IsFinished? (bool?)null: ClassificationHasEverBeenValidInManual.HasValue? ClassificationHasEverBeenValidInManual.Value: (bool?)null; } }
		public bool? ClassificationIsChanged { get { return HasBeenRejected || ! Parent.IsFinished? (bool?)null: ClassificationHasEverBeenValidInManual.HasValue? ClassificationHasEverBeenChanged: (bool?)null; } }
        public double FieldsConfidence { get { return AverageConfidence; } }
        /// <summary>
        /// Null unless HasBeenKtmClassified; the raw confidence is divided by 100.
        /// </summary>
        public double? KtmConfidence { get { return !HasBeenKtmClassified? (double?)null: Document.KtmClassificationConfidence/100; } }
        public double KtmClassificationConfidence { get { return Document.KtmClassificationConfidence/100; } }
        #region _fields2
        private Dictionary<string, Field2> _fields2;
        /// <summary>
        /// Example: name "Total", row 2, table null gives "Total:2:". A null name and an empty name
        /// produce the same key.
        /// </summary>
        private static string GetFieldKey(Field f) { return string.Format("{0}:{1}:{2}", f.FieldName ?? "", f.RowNumber, f.TableName ?? ""); }
        private void AddFieldToHash(Field2 f)
        {
            var key = GetFieldKey(f.Field);
            Field2 temp;
            // On a duplicate key the first field is kept, which matches the linear scan returning
            // its first match.
            if (!_fields2.TryGetValue(key, out temp))
                _fields2.Add(key, f);
        }
        #endregion
        #region InsightDataDB2011.Document
        public DateTime? EndTime { get { return Document.SessionEndTime; } }
        public string Operator { get { return Parent.Session.Operator; } }
        /// <summary>
        /// True when the raw flag is set or the whole session was released.
        /// </summary>
        public bool Exported { get { return Document.Exported || Parent.IsReleased; } }
        public string Class { get { return DocType; } }
        public string DocType {
            get {
                // Takes KtmDocumentType when h.v accepts it, then KtmBestSuggestedClass, and
                // otherwise falls back to FormType without checking it.
                var dt = h.v(Document.KtmDocumentType)? Document.KtmDocumentType: h.v(Document.KtmBestSuggestedClass)? Document.KtmBestSuggestedClass: Document.FormType;
                // A blank type becomes UnclassifiedDocType only for a KTM-classified document
                // whose next state is "Ready" or "Completed"; otherwise the blank value is
                // returned unchanged.
                return string.IsNullOrWhiteSpace(dt) && HasBeenKtmClassified && (Parent.Session.NextState == "Ready" || Parent.Session.NextState == "Completed") ? UnclassifiedDocType : dt;
            }
        }
        public static bool IsValidDocType(string t) { return ! string.IsNullOrWhiteSpace(t); }
        #endregion
        #region InsightDataDB2011.Compressed Document
        /// <summary>
        /// Reports Class only in the session where classification or reclassification happened, and
        /// null elsewhere.
        /// </summary>
        public string ClassCompressed { get { return HasBeenClassified || HasBeenReclassified? Class: null; } }
        public string ClassPrevious { get { return (! HasBeenClassified && ! HasBeenReclassified) || Prev == null? null: Prev.Class; } }
        /// <summary>
        /// Sets the previous type directly. _docTypeBeforeReclass is computed last because
        /// HasBeenReclassified reads the two fields assigned just before it.
        /// </summary>
        public void SetDocTypePrevious(string docTypePrevious, bool inherited) {
            _docTypePrevious = docTypePrevious;
            _docTypePreviousInherited = inherited;
            _docTypeBeforeReclass = HasBeenReclassified? _docTypePrevious: DocType;
        }
        /// <summary>
        /// Example: Prev has "A" and this document has "B", and h.difIC holds, so "A" is recorded
        /// and not inherited. If the types match but Prev had recorded "C", and h.difIC("C", "B")
        /// holds, "C" is copied with the inherited flag set. Otherwise only the inherited flag is
        /// set.
        /// </summary>
        public void SetDocTypePrevious()
        {
			// Reset first so nothing from an earlier call survives when no branch below assigns a
			// value.
			_docTypePrevious = null;
			_docTypePreviousInherited = false;
			var p = Prev;
			if (p == null || ! IsValidDocType(p.DocType))
				_docTypePrevious = null;
			else if (h.difIC(p.DocType, DocType))
				_docTypePrevious = p.DocType;
			else if (IsValidDocType(p._docTypePrevious) && h.difIC(p._docTypePrevious, DocType)) { _docTypePrevious = p._docTypePrevious; _docTypePreviousInherited = true; }
			else
				_docTypePreviousInherited = true;

			// HasBeenClassified reads the values assigned just above, so this line must come after
			// them. Without a classification here, the value is carried from
			// Prev.DocTypeBeforeReclass, which must already have been set on the previous
			// document.
			_docTypeBeforeReclass = HasBeenClassified? DocType: p == null ? null : p.DocTypeBeforeReclass;
        }
        /// <summary>
        /// Falls back to the current DocType when no previous type was recorded.
        /// </summary>
        public string DocTypePrevious { get { return _docTypePrevious ?? DocType; } }
        public string FormTypePrevious { get { return ! FormTypeHasBeenChanged || Prev == null? null: Prev.Document.FormType; } }
        public string DocTypeBeforeReclass { get { return _docTypeBeforeReclass; } }
        /// <summary>
        /// The Compressed/Previous pairs here return a value only in the session where that
        /// attribute changed, and null otherwise.
        /// </summary>
        public string KtmReviewOutcomeCompressed { get { return HasBeenReviewed? Document.KtmReviewOutcome: null; } }
        public string KtmReviewOutcomePrevious { get { return HasBeenReviewed && Prev != null? Prev.Document.KtmReviewOutcome: null; } }
        public string NoteCompressed { get { return NoteHasBeenChanged? Document.Note: null; } }
        public string NotePrevious { get { return NoteHasBeenChanged && Prev != null? Prev.Document.Note: null; } }
        /// <summary>
        /// The session's own id once it is finished, and null while it is still open.
        /// </summary>
        public string PreviousSessionId { get { return ! Parent.IsFinished? null: Parent.SessionID; } }
		public bool IsDeletedOrMerged { get { return IsDeleted || SeparationType == 1; } }
		/// <summary>
		/// False while the next session still holds this guid. With no split child batches, the
		/// document has disappeared exactly when a next session exists. Otherwise each child
		/// batch's SplitSession in Processor.BatchQueue is searched, and true is returned only if
		/// none holds the guid.
		/// </summary>
		public bool HasDisappearedInNextSession { get {
			var nextParent = Parent.Next;
			if (nextParent != null && nextParent.GetDocument(Document.DocumentGuid) != null)
				return false;

			var splitChildren = Parent.Batch == null? null: Parent.Batch.Children;
			if (splitChildren == null)
				return nextParent != null;

			foreach (var bd in splitChildren)
			{
				var b = Processor.BatchQueue[bd];
				if (b == null)
					continue;
				var ns = b.SplitSession;
				if (ns == null)
					continue;
				if (ns.GetDocument(Document.DocumentGuid) != null)
					return false;
			}
			return true;
		} }
		/// <summary>
		/// Collects this document's page ids, then requires every one of them, in Parent.Next's
		/// pages, to belong to a single non-empty document guid. Example: pages P1 and P2 both
		/// under guid Y gives Y, but P1 under Y and P2 under Z gives null. Parent.Next is read
		/// directly, so it must be set.
		/// </summary>
		public Document2 GetMergedDocument()
		{
			var guid = Document.DocumentGuid;
			var pages = Parent.Session.Pages;
			if (pages == null)
				return null;
			var pageIds = new HashSet<string>();
			foreach (var p in pages)
				if (p.DocumentGuid == guid)
					pageIds.Add(p.PageId);
			string mergedDocGuid = null;
			var matchingPageCount = 0;
			var pp2 = Parent.Next.Session.Pages;
			if (pp2 == null)
				return null;
			foreach (var p2 in pp2)
			{
				var docId = p2.DocumentGuid;
				if (! string.IsNullOrEmpty(docId) && pageIds.Contains(p2.PageId))
				{
					if (mergedDocGuid == null)
						mergedDocGuid = docId;
					else if (docId != mergedDocGuid)
						return null;
					// Counting the matches lets the check below reject the case where some of this
					// document's pages are missing in the next session.
					++ matchingPageCount;
				}
			}
			if (mergedDocGuid == null || matchingPageCount != pageIds.Count)
				return null;

			// The target must already exist in the current session, so a document that only
			// appears in the next session does not count as a merge.
			if (Parent.GetDocument(mergedDocGuid) == null)
				return null;
			return Parent.Next.GetDocument(mergedDocGuid);
		}
		/// <summary>
		/// The mirror of GetMergedDocument against Parent.Prev: it first finds the single earlier
		/// document Y that held all of this document's pages. Y counts as split when one of its old
		/// pages now belongs to another non-blank document. Example: Y had P1, P2 and P3, and now
		/// P3 sits in document Z, so Y is returned and cached.
		/// </summary>
		public Document2 GetSplitDocument()
		{
			var guid = Document.DocumentGuid;
			var pages = Parent.Session.Pages;
			if (pages == null)
				return null;
			var pageIds = new HashSet<string>();
			foreach (var p in pages)
				if (p.DocumentGuid == guid)
					pageIds.Add(p.PageId);
			string splitDocGuid = null;
			var matchingPageCount = 0;
			var pp2 = Parent.Prev.Session.Pages;
			if (pp2 == null)
				return null;
			foreach (var p2 in pp2)
			{
				var docId = p2.DocumentGuid;
				if (! string.IsNullOrEmpty(docId) && pageIds.Contains(p2.PageId))
				{
					if (splitDocGuid == null)
						splitDocGuid = docId;
					else if (docId != splitDocGuid)
						return null;
					++ matchingPageCount;
				}
			}
			if (splitDocGuid == null || matchingPageCount != pageIds.Count)
				return null;

			var d = Parent.Prev.GetDocument(splitDocGuid);
			if (d == null)
				return null;
			// A cached true returns d immediately; a false value would give null, though this
			// method only ever stores true.
			if (d._hasBeenSplit.HasValue)
				return d._hasBeenSplit.Value? d: null;
			var pageIds2 = new HashSet<string>();
			foreach (var p in pp2)
				if (p.DocumentGuid == splitDocGuid)
					pageIds2.Add(p.PageId);
			foreach (var p in pages)
				if (! string.IsNullOrWhiteSpace(p.DocumentGuid) && p.DocumentGuid != guid && pageIds2.Contains(p.PageId)) {
					d._hasBeenSplit = true;
					return d;
				}
			return null;
		}
		/// <summary>
		/// Unlike IsDeletedOrMerged, this also counts documents whose whole session was deleted,
		/// through HasBeenDeleted.
		/// </summary>
		public bool HasBeenRemoved { get { return HasBeenDeleted || SeparationType == 1; } }
        #endregion
        #region HasBeen...
        /// <summary>
        /// Reads as (Parent != null &amp;&amp; Parent.IsDeleted) || IsDeleted, so a deleted
        /// document counts even without a parent.
        /// </summary>
        public bool HasBeenDeleted { get { return Parent != null && Parent.IsDeleted || IsDeleted; } }
        /// <summary>
        /// Needs a live document, an unfinished session and a valid type. Then either no previous
        /// type was recorded and none was inherited, or the module is "KTM Server" and a
        /// non-inherited previous type passes h.difIC. The same type change counts as a
        /// classification in that module and as a reclassification in any other module.
        /// </summary>
        public bool HasBeenClassified { get { return ! IsDeleted && ! HasBeenFinished && IsValidDocType(DocType) && (! IsValidDocType(_docTypePrevious) && ! _docTypePreviousInherited || Parent.Session.ModuleName == "KTM Server" && IsValidDocType(_docTypePrevious) && h.difIC(_docTypePrevious, DocType) && ! _docTypePreviousInherited); } }
        public bool HasBeenReclassified { get { return ! IsDeleted && ! HasBeenFinished && Parent.Session.ModuleName != "KTM Server" && IsValidDocType(_docTypePrevious) && h.difIC(_docTypePrevious, DocType) && ! _docTypePreviousInherited; } }
        public bool HasBeen_Re_Classified { get { return HasBeenClassified || HasBeenReclassified; } }
        /// <summary>
        /// Every document of a live "KTM Server" session counts, without comparing anything with
        /// Prev.
        /// </summary>
        public bool HasBeenKtmClassified { get { return ! IsDeletedOrMerged && ! HasBeenFinished && Parent.Session.ModuleName == "KTM Server"; } }
        public bool HasBeenReviewed { get {
            if (IsDeletedOrMerged || HasBeenFinished)
                return false;
            var p = Prev;
            // With no previous document, h.v decides on the outcome; otherwise h.difIC(previous
            // outcome, current outcome) decides.
            return p == null? h.v(Document.KtmReviewOutcome): h.difIC(p.Document.KtmReviewOutcome, Document.KtmReviewOutcome);
        } }
        /// <summary>
        /// True only on the transition into rejected: rejected now and either no previous document
        /// or not rejected before. HasBeenUnrejected below is the reverse transition.
        /// </summary>
        public bool HasBeenRejected { get {
            if (IsDeletedOrMerged || HasBeenFinished || ! Document.Rejected)
                return false;
            var p = Prev;
            return p == null || ! p.Document.Rejected;
        } }
        public bool HasBeenUnrejected { get {
            if (IsDeletedOrMerged || HasBeenFinished || Document.Rejected)
                return false;
            var p = Prev;
            return p != null && p.Document.Rejected;
        } }
        public bool HasBeenProcessed { get {
            if (IsDeletedOrMerged || HasBeenFinished)
                return false;
            if (HasBeenTouched)
                return true;
            // The cast goes through object to the Document20 subtype; a plain Document, or a null
            // or non-positive processing time, gives false.
            var d = (object)Document as Document20;
            return d != null && d.ProcessingTime.HasValue && d.ProcessingTime > 0;
        } }
        public bool HasBeenFinished { get { return Parent.IsFinished; } }
        /// <summary>
        /// A label change or a move to another batch counts before any other flag is consulted;
        /// deleted and merged documents never count as changed.
        /// </summary>
        public bool HasBeenChanged { get {
            if (IsDeletedOrMerged)
                return false;
            var p = Prev;
            if (p != null)
            {
                if (p.Document.Label != Document.Label)
                    return true;
                if (p.Parent.Session.BatchGuid != Parent.Session.BatchGuid)
                    return true;
            }
            return HasBeenClassified || HasBeenReclassified || HasBeenExported || HasBeenRejected || HasBeenUnrejected || HasBeenReviewed || NoteHasBeenChanged || HasBeenKtmClassified || HasBeenTouched;
        } }
        /// <summary>
        /// Automatic modules never touch a document, and deleted or merged ones always count as
        /// touched. Beyond that, changed fields, rejection, reclassification, a batch move or a
        /// change in page membership all count.
        /// </summary>
        public bool HasBeenTouched { get {
            if (Parent.IsAutomaticModule)
                return false;
            if (IsDeletedOrMerged)
                return true;
            if (ChangedFields != null && ChangedFields.Length > 0 || HasBeenRejected)
                return true;
            var p = Prev;
            if (p == null)
                return false;
            if (HasBeenReclassified)
                return true;
            if (p.Parent.Session.BatchGuid != Parent.Session.BatchGuid)
                return true;
            if (p.Parent.Pages == null)
                return false;
            var docGuid = Document.DocumentGuid;
            // Each page of this document in the previous session must still exist here under the
            // same document guid; a missing or moved page means the document was touched.
            foreach (var p2 in p.Parent.Pages)
            {
                if (p2.Page.DocumentGuid == docGuid)
                {
                    var p3 = Parent.GetPage(p2.Page);
                    if (p3 == null || p3.Page.DocumentGuid != docGuid)
                        return true;
                }
            }
            if (Parent.Pages == null)
                return false;
            // The reverse check. Example: pages P1 and P2 before and P1, P2 and P3 now, where P3
            // was absent or belonged to another guid in the previous session, so the document was
            // touched.
            foreach (var p2 in Parent.Pages)
            {
                if (p2.Page.DocumentGuid == docGuid)
                {
                    var p3 = p.Parent.GetPage(p2.Page);
                    if (p3 == null || p3.Page.DocumentGuid != docGuid)
                        return true;
                }
            }
            return false;
        } }
        /// <summary>
        /// True only in the session where the exported flag first appears.
        /// </summary>
        public bool HasBeenExported { get { var p = Prev; return (p == null || ! p.Document.Exported) && Document.Exported; } }
        public bool? ExportedPreviously { get { return ! Parent.IsFinished? (bool?)null: Document.Exported; } }
        public bool? ExportedOnRelease { get { return ! Parent.IsFinished? (bool?)null: Parent.IsReleased && Document.Exported; } }
        /// <summary>
        /// Gives true or null, never false.
        /// </summary>
        public bool? IsTouched { get { return HasEverBeenTouched && Parent.IsFinished? true: (bool?)null; } }
        /// <summary>
        /// Without a previous document, a note that h.v accepts counts as changed; otherwise
        /// h.difIC compares it with the previous note.
        /// </summary>
        public bool NoteHasBeenChanged { get { var p = Prev; return p == null && h.v(Document.Note) || p != null && h.difIC(Document.Note, p.Document.Note); } }
        public bool IsReviewModule { get { return Parent.Session.ModuleName == "KTM Document Review"; } }
        public bool FormTypeHasBeenChanged { get { var p = Prev; return p != null && h.difIC(p.Document.FormType, Document.FormType); } }
        #endregion
        #region (not implemented)
        public string KtmBestSuggestedClassPrevious { get { return null; } }
        public string KtmDocumentTypePrevious { get { return null; } }
        public int? PageCountPrevious { get { return null; } }
        public bool? RejectedPrevious { get { return null; } }
        #endregion
    }
    #endregion
    #region ثثثثثثثPADFramework/PADFramework/Field.cs
    /// <summary>
    /// One field in one session. It has a parent document for document fields, or only a session
    /// for batch fields, plus a Prev link to the same field one session earlier.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("Document = {Parent.Document.DocumentGuid}, Name = {Field.FieldName}, RowNumber = {Field.RowNumber}, Table = {Field.TableName}, Value = {Field.Value}")]
    public class Field2
    {
        public Document2 Parent;
        private Session2 _session;
        public readonly Field Field; // non-null
        public Field2 Prev; // non-null
        public bool HasEverBeenChanged;
        public bool HasEverBeenRecognized;
        public bool HasEverBeenValidated;
        public bool? HasEverBeenValidInAutomatic;
        public bool? HasEverBeenValidInManual;
        public int ChangedCharacterCount;
        public int TotalChangedCharacterCount;
        public string ValuePrevious;
        public string ValuePreviousManual;
        public bool ValueIsFromAutomaticModule;
        public Field2()
        {
        }
        public Field2(Field f, Document2 d, Session2 s)
        {
            Field = f;
            Parent = d;
            Session = s; // for Parent == null
        }
        /// <summary>
        /// An explicitly set session wins; otherwise the parent document's session is used, and
        /// with neither the result is null.
        /// </summary>
        public Session2 Session { get { return _session == null? Parent == null? null: Parent.Parent: _session; } set { _session = value; } }
        /// <summary>
        /// Parsed with double.TryParse under the current culture; an unparsable value gives 0.
        /// Example: "87" gives 87 here and 0.87 from Confidence.
        /// </summary>
        public double ConfidenceFormatted { get { double conf; return ! double.TryParse(Field.Confidence, out conf)? 0: conf; } }
        public double Confidence { get { return ConfidenceFormatted/100; } }
        /// <summary>
        /// A field without a parent document follows its own session's deleted flag, and is false
        /// when no session was set.
        /// </summary>
        public bool HasBeenDeleted { get {
            if (Parent == null)
                return _session == null? false: _session.IsDeleted;
            return Parent.HasBeenDeleted; } }
        /// <summary>
        /// Finished sessions report no change. Document fields of removed or rejected documents
        /// never count. A field changes when it is listed in ChangedFields or, in a manual module,
        /// when h.difIC finds its value differs from Prev's. A first non-empty value also counts
        /// except in the "Scan" module.
        /// </summary>
        public bool HasBeenChanged { get {
            if (Session.IsFinished) return false;
            if (Parent != null) {
                if (Parent.HasBeenRemoved || Parent.HasBeenRejected) return false;
                if (Parent.ChangedFields != null)
                {
                    // Matching is by reference, so an equal but distinct Field2 instance in the
                    // array is not a match.
                    foreach (var cf in Parent.ChangedFields)
                        if (! ReferenceEquals(cf, this))
                            continue;
                        else
                            return true;
                }
                if (Field != null && Session.IsManualModule)
                {
                    if (Prev != null && Prev.Field != null && h.difIC(Prev.Field.Value, Field.Value))
                        return true;
                    if ((Prev == null || Prev.Field == null || string.IsNullOrEmpty(Prev.Field.Value)) && Session.Session.ModuleName != "Scan" && ! string.IsNullOrEmpty(Field.Value))
                        return true;
                }
            } else {
                // Batch fields use the session's ChangedBatchFields list and the same value tests,
                // without the manual-module and "Scan" conditions.
                if (Session.ChangedBatchFields != null)
                {
                    foreach (var cf in Session.ChangedBatchFields)
                        if (! ReferenceEquals(cf, this))
                            continue;
                        else
                            return true;
                }
                if (Field != null)
                {
                    if (Prev != null && Prev.Field != null && h.difIC(Prev.Field.Value, Field.Value))
                        return true;
                    if (Prev == null || Prev.Field == null || string.IsNullOrEmpty(Prev.Field.Value))
                        if (! string.IsNullOrEmpty(Field.Value))
                            return true;
                }
            }
            return false;
        } }
        /// <summary>
        /// IsValid, IsRecognized and IsValidated report only once the session is finished and the
        /// parent document was not rejected in it; otherwise they give null or false.
        /// </summary>
        public bool? IsValid { get { return Parent != null && Parent.HasBeenRejected || ! Session.IsFinished? (bool?)null: HasEverBeenValidInManual.HasValue? HasEverBeenValidInManual.Value: (bool?)null; } }
        public bool IsRecognized { get { return Parent != null && Parent.HasBeenRejected || ! Session.IsFinished? false: HasEverBeenRecognized; } }
        public bool IsValidated { get { return Parent != null && Parent.HasBeenRejected || ! Session.IsFinished? false: HasEverBeenValidated; } }
        /// <summary>
        /// Needs a finished session, a Value that h.difIC finds different from ValuePrevious, and
        /// HasEverBeenChanged; Value may be the masked "***".
        /// </summary>
        public bool IsChanged { get { return Session.IsFinished? h.difIC(Value, ValuePrevious) && HasEverBeenChanged: false; } }
        public bool HasBeenRecognized { get {
            if (Parent != null && Parent.HasBeenRemoved)
                return false;
            // A non-null value counts when there is no Prev, when Prev's value is null, or when
            // h.difIC finds it differs; even then, only automatic modules credit the recognition.
            return Field.Value != null && (Prev == null || Prev != null && (Prev.Value == null || h.difIC(Prev.Field.Value, Field.Value))) ? Session.IsAutomaticModule : false; } }
        public bool HasBeenValidated { get { return Parent != null && Parent.HasBeenRemoved? false: Session.IsValidateModule; } }
        public bool MakeSecure { get { return false; } }
        /// <summary>
        /// Returns "***" when InsightDataDBSecureField.IsSecure(Field) holds and
        /// h.asterisks(Field.Value) does not; otherwise it returns the raw value.
        /// </summary>
        public string Value { get { return ! InsightDataDBSecureField.IsSecure(Field) || h.asterisks(Field.Value)? Field.Value: "***"; } }
        /// <summary>
        /// "Batch" when IsBatchField is set, "Folder" when h.v accepts FolderClass, and "Document"
        /// otherwise.
        /// </summary>
        public string FieldType { get { return ! Field.IsBatchField? ! h.v(Field.FolderClass)? "Document": "Folder": "Batch"; } }
        public string DocLabel { get { return Parent == null? null: Parent.Document.Label; } }
    }
    #endregion
    #region ثثثثثثثPADFramework/PADFramework/Initializations.cs
    /// <summary>
    /// ASP.NET application class; only Application_End does any work.
    /// </summary>
    public class Global : System.Web.HttpApplication
    {
        protected void Application_Start(Object sender, EventArgs e)
        {
        }

        protected void Session_Start(Object sender, EventArgs e)
        {
        }

        protected void Application_BeginRequest(Object sender, EventArgs e)
        {
        }

        protected void Application_AuthenticateRequest(Object sender, EventArgs e)
        {
        }

        protected void Application_Error(Object sender, EventArgs e)
        {
        }

        protected void Session_End(Object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Writes a final stage update for this machine and a listener record stamped with the
        /// current UTC time, then stops the shared timer.
        /// </summary>
        protected void Application_End(Object sender, EventArgs e)
        {
            Log.Trace("Application_End");
            StageDBInstance.Update(StageDB.MachineName, null, null, 4, -1);
            StageDBInstance.CreateOrUpdateListenerInfoRecord(StageDB.MachineName, DateTime.UtcNow, null, 4, null, null);
            // The timer may never have been created. Setting it to null after Dispose keeps later
            // code from using a disposed timer.
            if (PADService.Timer != null) {
                Log.Trace ("PADService.Timer.Dispose");
                PADService.Timer.Dispose();
                PADService.Timer = null;
            }
        }
    }

    /// <summary>
    /// Equals uses a culture-sensitive, case-insensitive string.Compare, and GetHashCode lowercases
    /// with the current culture, so strings that differ only in case hash alike in the usual cases.
    /// </summary>
    public class StringIgnoreCaseComparer : IEqualityComparer<string>
    {
        /// <summary>
        /// One shared instance for dictionaries and sets that need case-insensitive keys.
        /// </summary>
        public static StringIgnoreCaseComparer Instance = new StringIgnoreCaseComparer();
        public bool Equals (string x, string y)
        {
            return string.Compare(x, y, true) == 0;
        }

        public int GetHashCode(string o)
        {
            return o.ToLower().GetHashCode();
        }
    }
    #endregion
}
