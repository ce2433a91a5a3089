/*
 * Wraps the record task built for an automatic metric as the single child of a task node and
 * returns that child's result unchanged. Create checks that the parameters name a record object
 * and returns null when no record task can be built. Updates can replace only that child, and the
 * wrapper is rebuilt only when the child changed.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node
{
    internal sealed class NodeAutoMetricTask : NodeTask
    {
        /// <summary>
        /// The child becomes a one-element Children sequence, which UpdateChildren and
        /// CalculateAsync rely on.
        /// </summary>
        private NodeAutoMetricTask(NodeCalculation calculation, ObjectQueryParameters parameters, INodeTask child) : base(calculation, parameters, Sequence.Single(child))
        {
        }

        public static NodeAutoMetricTask Create(NodeCalculation calculation, ObjectQueryParameters parameters)
        {
            if (calculation == null)
            {
                throw new ArgumentNullException(nameof(calculation));
            }

            if ((object)parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            if (parameters.ObjectId == null)
            {
                throw new ArgumentException("parameters.ObjectId == null", nameof(parameters));
            }

            if (parameters.ObjectId.Value.ObjectType != ObjectType.Record)
            {
                throw new ArgumentException($"ObjectQueryParameters::ObjectId is {parameters.ObjectId}, not {ObjectType.Record}.", nameof(parameters));
            }

            var recordTask = NodeRecordTask.CreateForAutoMetric(calculation, parameters);

            // When no record task exists, Create returns null rather than throwing, so callers
            // must handle a null task.
            if (recordTask == null)
            {
                return null;
            }

            return new NodeAutoMetricTask(calculation, parameters, recordTask);
        }

        protected override INodeTask UpdateChildren(Func<INodeTask, bool> predicate, Func<INodeTask, INodeTask> update)
        {
            var updater = new NodeTaskUpdater(predicate, update);
            // Only the direct child is tested against the predicate, not its descendants.
            var childUpdated = updater.UpdateTask(Children.First());

            if (!updater.IsUpdated)
            {
                // An unchanged child keeps the same wrapper instance, so unaffected trees reuse
                // their nodes.
                return this;
            }

            return new NodeAutoMetricTask(Calculation, Parameters, childUpdated);
        }

        protected override Task<ResultTable> CalculateAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Enumerable.Single throws unless there is exactly one child.
            return Enumerable.Single(Children).CalculateAsync(cancellationToken);
        }

        public override string ToString()
        {
            return "<AutoMetric> " + Parameters.ObjectId.ToString();
        }
    }
}
