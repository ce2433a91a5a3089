/*
 * Saves a document on behalf of a user and loads a referenced document, both within a storage
 * context; the load reports success through a bool.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DataDefs
{
    public interface IStorageWithContext
    {
        void SaveDocument(IIdentifiable document, User user, StorageContext context);
        bool TryLoadDocument<T>(IDocumentReference refDoc, out T document, StorageContext context) where T : IIdentifiable;
    }
}
