using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataProcessing;
using System.Linq;

namespace WcfDataService.Code.Nodes
{
    /// <summary>
    /// Содержит список нод, их планов и глобальный план оптимизации.
    /// </summary>
    sealed class GlobalPlanInfo
    {
        /// <summary>
        /// Инициализирует новый объект класса <see cref="GlobalPlanInfo"/>.
        /// </summary>
        public GlobalPlanInfo()
        {
            // All four collections start empty, so AnyNode and callers can enumerate them without
            // null checks. OptimizationPlan stays null until a caller sets it.
            Nodes = new ItemCollection<NodeObject>();
            RemovedNodes = new ItemCollection<NodeObject>();
            ObjectPlans = new ItemCollection<NodeObjectPlan>();
            MapAggregation = new ItemCollection<MapAggregation>();
        }

        /// <summary>
        /// Ноды.
        /// </summary>
        public ItemCollection<NodeObject> Nodes { get; private set; }

        /// <summary>
        /// Удаленные ноды.
        /// </summary>
        public ItemCollection<NodeObject> RemovedNodes { get; private set; }

        /// <summary>
        /// Загруженные планы.
        /// </summary>
        public ItemCollection<NodeObjectPlan> ObjectPlans { get; private set; }

        /// <summary>
        /// Map aggregation.
        /// </summary>
        public ItemCollection<MapAggregation> MapAggregation { get; private set; }

        /// <summary>
        /// Глобальный план оптимизации.
        /// </summary>
        public NodeOptimizationPlan OptimizationPlan { get; set; }

        /// <summary>
        /// Есть хотя бы одна нода в <see cref="Nodes"/> и <see cref="RemovedNodes"/>.
        /// </summary>
        public bool AnyNode => Nodes.Any() || RemovedNodes.Any();
    }
}
