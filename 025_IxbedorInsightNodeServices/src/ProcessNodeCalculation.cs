/*
 * Runs process calculations after first resolving the process filters they depend on.
 * CalculateProcessData calls UpdateProcessFilters, takes a plan key from the options or from the
 * plan finder, and hands both to the caller's method. Each dependent filter is itself computed by
 * CalculateProcessData through CalculateProcessFilters, so nested dependencies resolve
 * recursively, and results are cached by ProcessFilterKey for the life of this instance.
 */
namespace Ixbedor.Insight.Node.Services {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using IxbeDor.Insight.Common;
	using IxbeDor.Insight.DataProcessing.Processes;

	internal sealed class ProcessNodeCalculation {
		public ProcessNodeCalculation(ModelContainers containers, LogWriter log = null) {
			if (containers == null) {
				throw new ArgumentNullException(nameof(containers));
			}

			this.Containers = containers;
			this.Log = log;
			// Shared by all calls on this instance, so a filter key used by several queries is
			// calculated once.
			this.FilterValuesCache = new Dictionary<ProcessFilterKey, ProcessFilterValues>();
		}
		public ModelContainers Containers { get; }
		public LogWriter Log { get; }
		private Dictionary<ProcessFilterKey, ProcessFilterValues> FilterValuesCache { get; }
		public TResult CalculateProcessData<TResult>(ProcessReaderParameters parameters, CalculationOptions options, Func<ModelContainers, ProcessReaderParameters, String, LogWriter, CancellationToken, TResult> method, CancellationToken cancellationToken) {
			parameters = this.UpdateProcessFilters(parameters, cancellationToken);
			// A dependent filter without a plan leaves nothing to calculate, as a missing plan below.
			if (parameters == null) {
				return default(TResult);
			}

			String planKey;
			// A preset PlanKey skips the plan finder altogether.
			if (!String.IsNullOrEmpty(options.PlanKey)) {
				planKey = options.PlanKey;
			} else {
				var plan = this.Containers.PlanFinder.FindPlan(parameters, null);
				if (plan == null) {
					this.Log.Print("Plan not found.");
					return default(TResult);
				}

				planKey = plan.ObjectPlanKey;
			}

			// The method receives the updated parameters, with filter values attached, not the
			// ones passed in.
			return method(this.Containers, parameters, planKey, this.Log, cancellationToken);
		}
		public ProcessReaderParameters UpdateProcessFilters(ProcessReaderParameters parameters, CancellationToken cancellationToken) {
			if (parameters == null) {
				throw new ArgumentNullException(nameof(parameters));
			}

			// Dependent parameters are looked up against the project that the query's SourceId
			// names.
			var project = this.Containers.Projects[parameters.SourceId];
			var filters = parameters.GetDependedProcessReaderParameters(project, false)
				.Select(item => this.GetProcessFilterValues(item, cancellationToken))
				.ToReadOnlyList();
			// A dependent filter whose plan is not found gives null for the whole update.
			if (filters.Any(item => item == null)) {
				return null;
			}
			if (!filters.Any()) {
				// With no dependent filters the original parameters come back unchanged.
				return parameters;
			}

			return parameters.WithProcessFilterValues(filters);
		}
		private ProcessFilterValues GetProcessFilterValues(KeyValuePair<ProcessFilterKey, ProcessReaderParameters> filter, CancellationToken cancellationToken) {
			return this.FilterValuesCache.GetOrAdd(filter.Key, () => this.CalculateProcessFilters(filter.Key, filter.Value, cancellationToken));
		}
		private ProcessFilterValues CalculateProcessFilters(ProcessFilterKey key, ProcessReaderParameters parameters, CancellationToken cancellationToken) {
			// Default options leave PlanKey empty, so each dependent filter gets its plan from the
			// plan finder.
			var values = this.CalculateProcessData(
				parameters,
				new CalculationOptions(),
				(ModelContainers containers, ProcessReaderParameters p, String planKey, LogWriter log, CancellationToken c) => containers.CalculateProcessFilters(planKey, p, log, c),
				cancellationToken
			);
			// A missing plan yields null here, and so no filter values.
			if (values == null) {
				return null;
			}
			return new ProcessFilterValues(key, values.PropertiesSets, values.Properties, values.DrillDowns, values.Rows, values.IsSteps);
		}
	}
}
