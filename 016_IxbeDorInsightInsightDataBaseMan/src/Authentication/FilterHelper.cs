/*
 * Adds a filter's SourceId connection to the id-to-name reference map and later resolves it back
 * to an id, after the base class has handled the inherited references.
 */
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.InsightDataBaseManager.Authentication
{
    public class FilterHelper : BaseDocumentHelper<Filter>
    {
        protected override void FillReferences(User user, InsightServiceCache cache, Filter filter, Dictionary<Guid, string> idsToName)
        {
            base.FillReferences(user, cache, filter, idsToName);
            // Records the connection's name under its current id so that UpdateReferences can
            // match it by name.
            idsToName[filter.SourceId] = InsightObjectFactory.GetObjectName<Connection>(user, cache, filter.SourceId);
        }

        protected override void UpdateReferences(User user, InsightServiceCache cache, Filter filter, Dictionary<Guid, string> idsToName,
            HashSet<Guid> importedObjectIds)
        {
            base.UpdateReferences(user, cache, filter, idsToName, importedObjectIds);
            // SourceId is replaced by the id GetReferenceId resolves from the map and the imported
            // ids.
            filter.SourceId = InsightObjectFactory.GetReferenceId<Connection>(user, cache, filter.SourceId, idsToName, importedObjectIds, null);
        }
    }
}
