/*
 * Groups current and removed nodes, per-object plans, map aggregations and an optimization plan
 * for one plan. The collection setters are private, so callers fill the instances created here.
 */
using System.Linq;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataProcessing;

namespace WcfDataService.Code.Nodes
{
    internal sealed class GlobalPlanInfo
    {
        public GlobalPlanInfo()
        {
            Nodes = new ItemCollection<NodeObject>();
            RemovedNodes = new ItemCollection<NodeObject>();
            ObjectPlans=new ItemCollection<NodeObjectPlan>();
            MapAggregation = new ItemCollection<MapAggregation>();
        }


        public ItemCollection<NodeObject> Nodes { get; private set; }
        public ItemCollection<NodeObject> RemovedNodes { get; private set; }
        public ItemCollection<NodeObjectPlan> ObjectPlans { get; private set; }

        public ItemCollection<MapAggregation> MapAggregation { get; private set; }

        /// <summary>
        /// The constructor leaves this null until a caller assigns it.
        /// </summary>
        public NodeOptimizationPlan OptimizationPlan { get; set; }


        /// <summary>
        /// True if either list has an entry, so a plan whose nodes were all removed still counts.
        /// </summary>
        public bool AnyNode
        {
            get
            {
                return Nodes.Any() || RemovedNodes.Any();
            }
        }
    }
}
