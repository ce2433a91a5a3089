using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.InsightDataBaseManager
{
    /// <summary>
    /// The user filter of an object helper, applied to documents read from a storage.
    /// </summary>
    internal interface IDocumentFilter
    {
        IEnumerable<InsightObject> FilterDocuments(User user, IEnumerable<IIdentifiable> documents);
    }
}
