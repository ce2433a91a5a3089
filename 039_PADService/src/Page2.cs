/*
 * Wraps one Page of a session and compares it with the same page in the previous session (Prev) to
 * answer change questions: whether it was deleted, split into another document, rejected or
 * unrejected, had its note changed, or is missing from the next session or its split batches.
 * Every comparison goes through Parent.Prev.GetPage, so the results depend on how the Session2
 * objects are linked through Prev and Next. Document and form types come from the parent session,
 * or from the previous session when the page is deleted. The page's position within its document
 * is computed when first asked for and then cached.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using System;
using System.Diagnostics;

namespace PADService
{
    [Serializable]
    [DebuggerDisplay("Batch = {Parent.Session.BatchGuid}, PageId = {Page.PageId}, Document = {Page.DocumentGuid}")]
    public class Page2
    {
        public Session2 Parent;
        public readonly Page Page;
        public bool IsDeleted;
        /// <summary>
        /// Zero-based position of the page in Parent.Session.Pages; PageIndex counts the pages
        /// before it.
        /// </summary>
        public int _index;

        public Page2() { }

        public Page2(Page p, Session2 s, int index) { Page = p; Parent = s; _index = index; }
        /// <summary>
        /// Null when there is no previous session or that session does not hold this page.
        /// </summary>
        public Page2 Prev => Parent.Prev?.GetPage(Page);
        public bool HasBeenDeleted
        {
            get
            {
                // A deleted session counts all of its pages as deleted, even when the page's own
                // flag is false.
                if (Parent != null && Parent.IsDeleted)
                    return true;
                return IsDeleted;
            }
        }

        public bool HasDisappearedInNextSession
        {
            get
            {
                // Because && binds tighter than ||, this is Parent or Batch missing, or the
                // session neither buffered nor written.
                if (Parent == null || Parent.Batch == null || !Parent.Buffered && !Parent.Written)
                    return false;
                var next = Parent.Next;
                if (next != null && next.GetPage(Page) != null)
                    return false;
                // An equal page count for the document in the next session counts as the page
                // still being present.
                if (h.v(Page.DocumentGuid) && next != null && next.GetPageCount(Page.DocumentGuid) == Parent.GetPageCount(Page.DocumentGuid))
                    return false;
                var children = Parent.Batch != null ? Parent.Batch.Children : null;
                // With no child batches, the page has disappeared only if a next session exists
                // and lacks it.
                if (children == null)
                    return next != null;
                foreach (var ch in children)
                {
                    // Each child batch is looked up in Processor.BatchQueue, and its split session
                    // is checked the same way as the next session.
                    var split = Processor.BatchQueue[ch];
                    if (split.SplitSession.GetPage(Page) != null)
                        return false;
                    if (h.v(Page.DocumentGuid) && split.SplitSession.GetPageCount(Page.DocumentGuid) == Parent.GetPageCount(Page.DocumentGuid))
                        return false;
                }
                return true;
            }
        }

        public bool HasBeenSeparated
        {
            get
            {
                if (IsDeleted)
                    return false;
                // Pages of automatic modules are never reported as separated.
                if (Parent.IsAutomaticModule)
                    return false;
                var prev = Prev;
                if (prev == null)
                    return false;
                var pg = Page;
                var prevPg = prev.Page;
                var doc = Parent.GetDocument(pg.DocumentGuid);
                var prevDoc = prev.Parent.GetDocument(prevPg.DocumentGuid);
                // Both documents must resolve in their sessions, and the document guid must differ
                // from the previous session's.
                return doc != null && prevDoc != null && pg.DocumentGuid != prevPg.DocumentGuid;
            }
        }

        public bool HasBeenRejected
        {
            get
            {
                if (IsDeleted)
                    return false;
                if (!Page.Rejected)
                    return false;
                var prev = Prev;
                // Only a change to rejected counts, so a page rejected in both sessions gives
                // false.
                return (prev == null || !prev.Page.Rejected) && Page.Rejected;
            }
        }

        public bool HasBeenUnrejected
        {
            get
            {
                if (IsDeleted)
                    return false;
                // Pages of finished sessions are not reported as unrejected.
                if (HasBeenFinished)
                    return false;
                if (Page.Rejected)
                    return false;
                var prev = Prev;
                return prev != null && prev.Page.Rejected;
            }
        }

        public bool NoteHasBeenChanged
        {
            get
            {
                if (IsDeleted)
                    return false;
                // With no previous page, the note counts as changed when h.v holds for it;
                // otherwise the two notes are compared with h.difIC.
                return (Prev == null && h.v(Page.Note)) || (Prev != null && h.difIC(Page.Note, Prev.Page.Note));
            }
        }

        public bool HasBeenFinished => Parent.IsFinished;

        public string DocType => (IsDeleted ? Parent.Prev : Parent).GetDocument(Page.DocumentGuid)?.DocType;

        public string DocTypePrevious
        {
            get
            {
                var docGuidPrev = DocumentGuidPrevious;
                if (docGuidPrev != null)
                {
                    // The old document is looked for in the current session first, then in the
                    // previous one; for a reclassified document its earlier type is returned.
                    var docPrev = Parent.GetDocument(docGuidPrev);
                    if (docPrev == null)
                    {
                        var sessionPrev = Parent.Prev;
                        if (sessionPrev != null)
                            docPrev = sessionPrev.GetDocument(docGuidPrev);
                    }
                    if (docPrev != null)
                        return docPrev.HasBeenReclassified ? docPrev.DocTypePrevious : docPrev.DocType;
                }
                return (IsDeleted ? Parent.Prev : Parent).GetDocument(Page.DocumentGuid)?.DocType;
            }
        }
        public string FormType => (IsDeleted ? Parent.Prev : Parent).GetDocument(Page.DocumentGuid)?.Document.FormType;

        public string MachineName => Parent.Session.MachineName;

        /// <summary>
        /// Prev != null guards only the rejected term, because &amp;&amp; binds tighter than ||.
        /// </summary>
        public string DocumentGuidPrevious => HasBeenSeparated || HasBeenMoved > 0 || HasBeenRejected && Prev != null ? Prev.Page.DocumentGuid : null;

        public string NoteCompressed => NoteHasBeenChanged ? Page.Note : null;

        public string NotePrevious => NoteHasBeenChanged && Prev != null ? Prev.Page.Note : null;

        /// <summary>
        /// Together with _indexInDocumentGuid, caches the zero-based position within that document;
        /// -1 means not yet computed.
        /// </summary>
        public int _indexInDocument = -1;
        private string _indexInDocumentGuid;
        public int PageIndex
        {
            get
            {
                var docGuid = Page.DocumentGuid;
                // When h.z holds for the guid, the session-wide position is used instead.
                if (h.z(docGuid))
                    return _index + 1;
                // The cache is reused only while the page keeps the same DocumentGuid; a change
                // makes it rescan.
                if (docGuid == _indexInDocumentGuid)
                    return _indexInDocument + 1;
                var pages = Parent.Session.Pages;
                _indexInDocumentGuid = docGuid;
                _indexInDocument = 0;
                // Example: pages with documents A, B, A, A and _index 3 with document A; indices 0
                // and 2 match, so the result is 3.
                for (int i = 0; i < _index; i++)
                    if (pages[i].DocumentGuid == docGuid)
                        ++_indexInDocument;
                return _indexInDocument + 1;
            }
        }

        /// <summary>
        /// Any value below 1 triggers a recompute.
        /// </summary>
        public int _indexPrevious = -1; // NOT ZERO-BASED
        public int PageIndexPrevious
        {
            get
            {
                if (_indexPrevious >= 1)
                    return _indexPrevious;
                var prev = Prev;
                // With no distinct previous page, the previous position equals the current one.
                if (prev == null || prev.Page == Page || prev == this)
                    return _indexPrevious = PageIndex;
                // If the position did not change, the value is taken from further back in the
                // chain. Example: the page is at 2 now and at 2 before, and was at 1 two sessions
                // ago, so this returns 1.
                if (prev.PageIndex == PageIndex)
                    return _indexPrevious = prev.PageIndexPrevious;
                return _indexPrevious = prev.PageIndex;
            }
        }

        public int HasBeenMoved => 0;
    }
}
