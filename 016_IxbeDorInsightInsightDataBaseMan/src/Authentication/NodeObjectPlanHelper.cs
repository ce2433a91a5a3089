/*
 * Carries an object plan's references to a project, a parent map aggregation and its node objects
 * through the reference map. FillReferences records the name of each referenced object under its
 * id. UpdateReferences replaces each id with the one GetReferenceId resolves from that map and the
 * imported ids.
 */
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.InsightDataBaseManager.Authentication
{
    public class NodeObjectPlanHelper : BaseDocumentHelper<NodeObjectPlan>
    {
        protected override void FillReferences(User user, InsightServiceCache cache, NodeObjectPlan objectPlan, Dictionary<Guid, string> idsToName)
        {
            base.FillReferences(user, cache, objectPlan, idsToName);
            // A null DocumentReference or an empty ParentId means there is no reference, and it is
            // skipped. Nodes has no such guard and must not be null.
            if (objectPlan.DocumentReference != null)
            {
                idsToName[objectPlan.DocumentReference.ProjectId] = InsightObjectFactory.GetObjectName<ProjectDefinition>(user, cache, objectPlan.DocumentReference.ProjectId);
            }
            if (objectPlan.ParentId != Guid.Empty)
            {
                idsToName[objectPlan.ParentId] = InsightObjectFactory.GetObjectName<MapAggregation>(user, cache, objectPlan.ParentId);
            }
            objectPlan.Nodes.ForEach(nodeId =>
            {
                idsToName[nodeId] = InsightObjectFactory.GetObjectName<NodeObject>(user, cache, nodeId);
            });
        }

        protected override void UpdateReferences(User user, InsightServiceCache cache, NodeObjectPlan objectPlan, Dictionary<Guid, string> idsToName, HashSet<Guid> importedObjectIds)
        {
            base.UpdateReferences(user, cache, objectPlan, idsToName, importedObjectIds);
            if (objectPlan.DocumentReference != null)
            {
                objectPlan.DocumentReference.ProjectId = InsightObjectFactory.GetReferenceId<ProjectDefinition>(user, cache, objectPlan.DocumentReference.ProjectId, idsToName,
                    importedObjectIds, null);
            }
            if (objectPlan.ParentId != Guid.Empty)
            {
                objectPlan.ParentId = InsightObjectFactory.GetReferenceId<MapAggregation>(user, cache, objectPlan.ParentId, idsToName, importedObjectIds, null);
            }
            // Node ids that resolve to Guid.Empty are dropped, so the list can shrink: nodes [a,
            // b] with b unresolved become [a'], where a' is a's resolved id.
            objectPlan.Nodes = objectPlan.Nodes.Select(nodeId => InsightObjectFactory.GetReferenceId<NodeObject>(user, cache, nodeId, idsToName,
                importedObjectIds, null)).Where(nodeId => nodeId != Guid.Empty).ToList();
        }
    }
}
