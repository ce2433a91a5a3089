/*
 * Node optimization plan helper with a single plan document. GetAll returns the stored plan,
 * creating it if absent. The reference overrides carry each dimension's project id through the
 * id-to-name map.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using System;
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.InsightDataBaseManager.Authentication
{
    public class NodeOptimizationPlanHelper : BaseDocumentHelper<NodeOptimizationPlan>
    {
        public override List<NodeOptimizationPlan> GetAll(User user, InsightServiceCache cache)
        {
            using (cache.CacheLock.LockRead())
            {
                // Returns one plan without CheckDocument filtering, so every user gets the same
                // document.
                return new List<NodeOptimizationPlan> { cache.Storage.LoadOrCreateDocument<NodeOptimizationPlan>() };
            }
        }

        protected override void FillReferences(User user, InsightServiceCache cache, NodeOptimizationPlan optimizationPlan, Dictionary<Guid, string> idsToName)
        {
            base.FillReferences(user, cache, optimizationPlan, idsToName);
            optimizationPlan.Dimensions.ForEach(dimension =>
            {
                // Dimensions that share a project write the same key, so the map holds one entry
                // per project.
                idsToName[dimension.ProjectId] = InsightObjectFactory.GetObjectName<ProjectDefinition>(user, cache, dimension.ProjectId);
            });
        }

        protected override void UpdateReferences(User user, InsightServiceCache cache, NodeOptimizationPlan optimizationPlan, Dictionary<Guid, string> idsToName, HashSet<Guid> importedObjectIds)
        {
            base.UpdateReferences(user, cache, optimizationPlan, idsToName, importedObjectIds);
            optimizationPlan.Dimensions.ForEach(dimension =>
            {
                // Rewritten in place on the plan's own dimension objects; unlike node ids in
                // object plans, a Guid.Empty result is kept, not dropped.
                dimension.ProjectId = InsightObjectFactory.GetReferenceId<ProjectDefinition>(user, cache, dimension.ProjectId, idsToName, importedObjectIds, null);
            });
        }
    }
}
