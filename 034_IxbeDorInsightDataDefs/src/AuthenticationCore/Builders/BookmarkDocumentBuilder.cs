/*
 * Before a bookmark is deleted, deletes the dashboard snapshot it points to. Any exception while
 * loading or deleting is logged as a warning and swallowed, so the bookmark's own deletion still
 * goes ahead.
 */
using System;
using IxbeDor.Insight.Common;
using log4net;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore.Builders
{
    internal class BookmarkDocumentBuilder : BaseInsightObjectBuilder<BookmarkDocument>
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof (BookmarkDocumentBuilder));

        public override void BeforeDelete(IDocumentStorage storage, Guid id, User user)
        {
            try
            {
                var document = storage.LoadDocument<BookmarkDocument>(id);
                // Guid.Empty means the bookmark has no snapshot, so nothing is deleted.
                if (document != null && document.DashboardSnapshotId != Guid.Empty)
                {
                    storage.Delete(document.DashboardSnapshotId, user);
                }
            }
            catch (Exception e)
            {
                Logger.Warn("Can`t delete Dashboard Snapshot document", e);
            }
        }
    }
}
