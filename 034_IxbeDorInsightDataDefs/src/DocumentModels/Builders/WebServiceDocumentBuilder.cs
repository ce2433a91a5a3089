/*
 * Prepares web service documents for saving and reports no references. A newly typed password is
 * copied into CryptedPassword. With an empty password, the stored CryptedPassword is kept only if
 * the request URL and username are unchanged; if either changed, the new document's own value
 * stays. In every case Password is set to null before saving.
 */
using System.Collections.Generic;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    public class WebServiceDocumentBuilder : DocumentBuilderBase<WebServiceDocument>
    {
        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(WebServiceDocument document,
            IDocumentStorage storage, StorageContext context)
        {
            return new List<DocumentReferenceInfo>();
        }

        protected override void InternalBeforeSave(WebServiceDocument document, IDocumentStorage storage, User user, StorageContext context)
        {
            // The first branch needs both a stored copy and an empty password. A non-empty
            // password falls through to the else-if branch, whether or not a stored copy exists.
            if (storage.TryLoadDocument(document.Id, out WebServiceDocument storedDocument) && string.IsNullOrEmpty(document.Password))
            {
                if (document.RequestUrl == storedDocument.RequestUrl && document.Username == storedDocument.Username)
                {
                    document.CryptedPassword = storedDocument.CryptedPassword;
                }
            }
            else if (!string.IsNullOrEmpty(document.Password))
            {
                document.CryptedPassword = document.Password;
            }

            document.Password = null;
        }
    }
}
