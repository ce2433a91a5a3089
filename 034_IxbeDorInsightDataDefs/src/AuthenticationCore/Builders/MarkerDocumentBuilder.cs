/*
 * On save a marker keeps the UserProperties already stored for it, and a new marker takes those of
 * the saving user, so incoming values for that field are not kept.
 */
namespace IxbeDor.Insight.DataDefs.AuthenticationCore.Builders
{
    internal class MarkerDocumentBuilder : BaseInsightObjectBuilder<MarkerDocument>
    {
        protected override void InternalBeforeSave(MarkerDocument document, IDocumentStorage storage, User user, StorageContext context)
        {
            MarkerDocument prevDocument;
            storage.TryLoadDocument(document.Id, out prevDocument);
            document.UserProperties = prevDocument != null ? prevDocument.UserProperties : user.UserProperties;
        }
    }
}
