/*
 * Answers a query by splitting it into transposed sub-queries, each run as its own child task, and
 * joining their results. Create builds the transposed request and a task for each sub-query. It
 * also builds a task for the optional paging filter, and returns null if any piece can't be built.
 * On calculation, the paging filter runs first. Its row values become an In filter written into
 * the sub-queries' first series before the children run. The children's results are then joined
 * together with the filter's total row count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataProcessing;



namespace Ixbedor.Insight.Node
{
	/// <summary>
	/// Exected task. Exstract easyly drilldowns (line/column) which don't need calculate all metrcis graph.
	/// </summary>
	internal sealed class NodeRequestTransposedTask : NodeMultiTask {
		/// <summary>
		/// Passes an empty series mapping to the base. The result table comes from
		/// TransposedRequest.Join in CalculateAsync.
		/// </summary>
		private NodeRequestTransposedTask(NodeCalculation calculation, ObjectQueryParameters parameters, IEnumerable<INodeTask> children, NodeRequestTransposer.TransposedRequest request, INodeTask pagingFilter = null)
			: base(calculation, parameters, children, new ResultSeriesMapping[0]) {
			if (request == null) {
				throw new ArgumentNullException("request");
			}

			TransposedRequest = request;
			PagingFilter = pagingFilter;
		}

		private NodeRequestTransposer.TransposedRequest TransposedRequest { get; set; }
		private INodeTask PagingFilter { get; set; }

		/// <summary>
		/// Returns null rather than a partially built task when the request can't be transposed or
		/// any child task can't be created.
		/// </summary>
		public static NodeRequestTransposedTask Create(NodeCalculation calculation, ObjectQueryParameters parameters) {
			if (calculation == null) {
				throw new ArgumentNullException("calculation");
			}
			if (parameters == null) {
				throw new ArgumentNullException("parameters");
			}

			var project = calculation.GetProject(parameters.SourceId);
			var request = NodeRequestTransposer.GetTransparedRequest(parameters, project, calculation.Log);
			if (request == null) {
				return null;
			}
			INodeTask pagingFilter = null;
			if (request.PagingFilter != null) {
				pagingFilter = calculation.CreateTask(request.PagingFilter);
				if (pagingFilter == null) {
					return null;
				}
			}
			var tasks = new List<INodeTask>(request.TransposedParameters.Count);
			foreach (var p in request.TransposedParameters) {
				var task = calculation.CreateTask(p);
				if (task == null) {
					return null;
				}
				tasks.Add(task);
			}

			return new NodeRequestTransposedTask(calculation, parameters, tasks, request, pagingFilter);
		}

		/// <summary>
		/// The same updater is applied to the children and the paging filter. The current instance
		/// is returned when neither changed.
		/// </summary>
		protected override INodeTask UpdateChildren(Func<INodeTask, bool> predicate, Func<INodeTask, INodeTask> update) {
			var helper = new NodeTaskUpdater(predicate, update);
			var updatedChildren = helper.UpdateTasks(Children);
			var updatedPaging = helper.UpdateTask(PagingFilter);
			if (!helper.IsUpdated) {
				return this;
			}
			return new NodeRequestTransposedTask(Calculation, Parameters, updatedChildren, TransposedRequest, updatedPaging);
		}

		protected override async Task<ResultTable> CalculateAsync(CancellationToken cancellationToken = new CancellationToken()) {
			int? totalRowsCount = null;
			if (PagingFilter != null) {
				// The filter is calculated before the children because its rows decide which
				// values the children are filtered to.
				var filterCalc = PagingFilter.Calculate(cancellationToken);
				// If the filter yields no rows, the whole result is null and no child is run.
				if (filterCalc == null || !filterCalc.GetRows().Any()) {
					return null;
				}
				// Single() requires each filter row to have exactly one drill down; otherwise it
				// throws.
				var filterValue = FilterValue.In(filterCalc.GetRows().Select(item => item.DrillDowns.Single().Value));
				// The filter is keyed by the paging filter's first drill-down key.
				var filterKey = PagingFilter.Parameters.DrillDowns.First().Key;
				// The total row count comes from the filter result, not from the children, and is
				// handed to Join.
				totalRowsCount = filterCalc.TotalRowCount;
				foreach (var parameter in TransposedRequest.TransposedParameters) {
					// With vertical totals, the totals sub-query, whose first key is outside the
					// requested drill downs, stays unfiltered so totals cover all values.
					if (Parameters.CalculateTotalsMode.HasFlag(CalculateTotalsMode.Totals) && parameter.DrillDowns.Count > 0 && !Parameters.DrillDowns.Contains(parameter.DrillDowns.First())) {
						continue;
					}
					// This mutates the shared request parameters, so running the task again replaces
					// the filter.
					parameter.Serieses[0].Filters[filterKey] = new ItemCollection<FilterValue> { filterValue };
				}
			}
			var results = await CalculateChildren(Children, cancellationToken).ConfigureAwait(false);
			// Pairs each child's parameters with its result by position, so Join can tell which
			// sub-query produced each table.
			var pool = Children.Zip(results, (first, second) => Pair.Create(first.Parameters, second)).ToList();
			return TransposedRequest.Join(pool, totalRowsCount);
		}

		public override string ToString() {
			return "<MetricPoolTransposed>";
		}
	}
}
