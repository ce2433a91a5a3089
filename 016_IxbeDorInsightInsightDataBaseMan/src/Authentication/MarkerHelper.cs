/*
 * Document helper for markers that narrows visibility and sets user properties on save.
 */
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.InsightDataBaseManager.Authentication
{
    public class MarkerHelper : BaseDocumentHelper<MarkerDocument>
    {
        protected override bool CheckDocument(User user, MarkerDocument marker)
        {
            // Rights are always required, plus one of these: admin, ownership, or a match of the
            // user's filters against the marker's UserProperties.
            return user.CheckDocumentRights(marker) && (user.IsAdmin || user.ID == marker.OwnerId || user.UserProperties.CheckFilters(marker.UserProperties, true));
        }

        protected override void ProcessBeforeSaveDocument(MarkerDocument document, MarkerDocument originalDocument, User user)
        {
            // The base is not called, so the owner fields stay as sent; a new marker takes the
            // saver's properties.
            document.UserProperties = originalDocument == null ? user.UserProperties : originalDocument.UserProperties;
        }
    }
}
