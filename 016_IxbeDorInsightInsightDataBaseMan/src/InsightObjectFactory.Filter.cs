using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.InsightDataBaseManager
{
    public static partial class InsightObjectFactory
    {
        /// <summary>
        /// The documents of T in the storage that the user may see (the helper's rules, as GetAll).
        /// </summary>
        public static List<T> FilterDocuments<T>(User user, IDocumentStorage storage) where T : InsightObject
        {
            return FilterDocuments(user, typeof(T).Name, storage.GetAllDocuments<T>()).Cast<T>().ToList();
        }

        /// <summary>
        /// Keeps the documents of the type the user may see; a type without a helper keeps all.
        /// </summary>
        public static List<InsightObject> FilterDocuments(User user, string objectType, IEnumerable<IIdentifiable> documents)
        {
            var filter = HasHelper(objectType) ? GetHelper(objectType) as IDocumentFilter : null;
            return filter != null
                ? filter.FilterDocuments(user, documents).ToList()
                : documents.OfType<InsightObject>().ToList();
        }
    }
}
