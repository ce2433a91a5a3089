/*
 * Document helper for bookmarks that adds a per-user rights check, deletes a bookmark's dashboard
 * snapshot along with it, and limits owner handling on save.
 */
using System;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.InsightDataBaseManager.Authentication
{
    public class BookmarkHelper : BaseDocumentHelper<BookmarkDocument>
    {
        public override void Delete(User user, InsightServiceCache cache, Guid id)
        {
            using (cache.CacheLock.LockWrite())
            {
                // The read and both deletes happen under one write lock. A missing bookmark is a
                // no-op, and a Guid.Empty snapshot id means there is no snapshot to delete.
                var document = GetByIdWithoutLock(cache, id);
                if (document == null)
                    return;
                if (document.DashboardSnapshotId != Guid.Empty)
                {
                    cache.Storage.Delete(document.DashboardSnapshotId, user);
                }
                cache.Storage.Delete(id, user);
            }
        }

        protected override void ProcessBeforeSaveDocument(BookmarkDocument document, BookmarkDocument originalDocument, User user)
        {
            // The stored copy may have been found by name with a different Id; in that case the
            // owner fields are left as sent.
            if (originalDocument == null || originalDocument.Id == document.Id)
            {
                base.ProcessBeforeSaveDocument(document, originalDocument, user);
            }
        }

        protected override bool CheckDocument(User user, BookmarkDocument bookmark)
        {
            return user.CheckDocumentRights(bookmark);
        }
    }
}
