/*
 * An optimization plan references one project per dimension. The builder registers each
 * dimension's ProjectId with the resolver and then rewrites it to the target project id.
 */
using System;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore.Builders
{
    internal class NodeOptimizationPlanBuilder : BaseInsightObjectBuilder<NodeOptimizationPlan>
    {
        public override void FillReferences(NodeOptimizationPlan optimizationPlan, ReferenceResolver referenceResolver)
        {
            if (optimizationPlan == null)
            {
                throw new ArgumentNullException("optimizationPlan");
            }
            if (referenceResolver == null)
            {
                throw new ArgumentNullException("referenceResolver");
            }

            base.FillReferences(optimizationPlan, referenceResolver);
            // A project shared by several dimensions is registered once per dimension.
            optimizationPlan.Dimensions.ForEach(dimension => referenceResolver.AddReference<ProjectDefinition>(dimension.ProjectId));
        }

        public override void UpdateReferences(NodeOptimizationPlan optimizationPlan, ReferenceResolver referenceResolver)
        {
            if (optimizationPlan == null)
            {
                throw new ArgumentNullException("optimizationPlan");
            }
            if (referenceResolver == null)
            {
                throw new ArgumentNullException("referenceResolver");
            }

            base.UpdateReferences(optimizationPlan, referenceResolver);
            // Each dimension's ProjectId is replaced in place after the base step has remapped the
            // plan's own Id.
            optimizationPlan.Dimensions.ForEach(dimension => dimension.ProjectId = referenceResolver.GetProjectReferenceId(dimension.ProjectId));
        }
    }
}
