/*
 * Computes several child node tasks concurrently and merges their result tables into one. The
 * constructor requires non-null children and mappings and at least one child, and keeps its own
 * read-only copy of the mappings. CalculateAsync runs every child at once and waits for all of
 * them. It then pairs each child's query parameters with its result by position and hands the
 * pairs to ResultTablesJoiner, using a full join when the node's parameters ask for one.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node
{
    internal abstract class NodeMultiTask : NodeTask
    {
        protected NodeMultiTask(NodeCalculation calculation, ObjectQueryParameters parameters, System.Collections.Generic.IEnumerable<INodeTask> children, System.Collections.Generic.IEnumerable<ResultSeriesMapping> mappings)
            : base(calculation, parameters, children)
        {
            if (children == null)
            {
                throw new ArgumentNullException(nameof(children));
            }

            if (mappings == null)
            {
                throw new ArgumentNullException(nameof(mappings));
            }

            if (!Children.Any())
            {
                throw new ArgumentException(@"There are no children tasks.", nameof(children));
            }

            // ToList copies the sequence, so later changes to the caller's collection do not alter
            // Mappings.
            Mappings = mappings.ToList().AsReadOnly();
        }

        protected System.Collections.Generic.IReadOnlyList<ResultSeriesMapping> Mappings { get; }

        protected static Task<ResultTable[]> CalculateChildren(System.Collections.Generic.IEnumerable<INodeTask> children, CancellationToken cancellationToken = default)
        {
            if (children == null)
            {
                throw new ArgumentNullException(nameof(children));
            }

            // Task.WhenAll returns the results in the same order as the children, which
            // JoinChildren relies on; if any child throws, the awaited task faults.
            return Task.WhenAll(children.Select(item => item.CalculateAsync(cancellationToken)));
        }

        protected ResultTable JoinChildren(
            ObjectQueryParameters parameters,
            System.Collections.Generic.IEnumerable<INodeTask> tasks,
            System.Collections.Generic.IEnumerable<ResultTable> results,
            System.Collections.Generic.IReadOnlyList<ResultSeriesMapping> mappings,
            bool fullJoin = false)
        {
            if (tasks == null)
            {
                throw new ArgumentNullException(nameof(tasks));
            }

            if (results == null)
            {
                throw new ArgumentNullException(nameof(results));
            }

            // Zip pairs tasks and results by position and stops at the shorter sequence, so both
            // must be in matching order.
            var data = tasks.Zip(results, (first, second) => Tuple.Create(first.Parameters, second)).ToList();
            return ResultTablesJoiner.Join(data, parameters, fullJoin, mappings, Calculation.Log);
        }

        protected async Task<ResultTable> CalculateMultiAsync(System.Collections.Generic.IReadOnlyCollection<INodeTask> tasks, CancellationToken cancellationToken = default)
        {
            var result = await CalculateChildren(tasks, cancellationToken).ConfigureAwait(false);
            return JoinChildren(Parameters, tasks, result, Mappings, Parameters.UseFullJoinForResults);
        }

        protected override Task<ResultTable> CalculateAsync(CancellationToken cancellationToken = default)
        {
            return CalculateMultiAsync(Children, cancellationToken);
        }
    }
}
