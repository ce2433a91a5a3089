/*
 * Gives the node calculation project lookup, plan search and execution over a ModelContainers
 * instance. A query becomes a SimpleTask only after PlanFinder resolves a plan for it. The task
 * keeps the plan key and later runs Containers.Calculate with it, either synchronously or on the
 * thread pool. Process filter values take a similar path: a ProcessNodeCalculation first rewrites
 * the reader parameters, a plan is found for the result, and Containers computes the values. A
 * missing plan is logged and reported as null instead of throwing.
 */
namespace Ixbedor.Insight.Node.Services {
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.DataProcessing;
    using IxbeDor.Insight.DataProcessing.Processes;

    internal sealed class ServiceNodeCalculation : NodeCalculation {
        /// <summary>
        /// Containers is required because every lookup and calculation below goes through it; the
        /// log is handed to the base class.
        /// </summary>
        public ServiceNodeCalculation(ModelContainers containers, LogWriter log = null) : base(log) {
            if (containers == null) {
                throw new ArgumentNullException("containers");
            }

            this.Containers = containers;
        }

        public ModelContainers Containers { get; private set; }

        protected override Project GetProjectCore(SourceId sourceId) {
            if (sourceId == null) {
                throw new ArgumentNullException("sourceId");
            }

            // The lookup is left entirely to the Projects indexer, so an unknown id is handled by
            // that indexer.
            return this.Containers.Projects[sourceId];
        }

        protected override INodeTask CreateSimpleTaskCore(ObjectQueryParameters parameters, IQueryParameters find = null) {
            // May return null when no plan exists; see SimpleTask.Create.
            return SimpleTask.Create(this, parameters, find);
        }

        protected override Task<ProcessFilterValues> CalculateProcessFiltersAsyncCore(ProcessReaderParameters parameters, CancellationToken cancellationToken = default(CancellationToken)) {
            // The token goes to both Task.Run and the work, so a token that is already cancelled
            // yields a cancelled task without running the calculation.
            return Task.Run(() => this.CalculateProcessFilters(parameters, cancellationToken), cancellationToken);
        }

        private ProcessFilterValues CalculateProcessFilters(ProcessReaderParameters parameters, CancellationToken cancellationToken = default(CancellationToken)) {
            // A fresh ProcessNodeCalculation is built for each call over the same containers and
            // log.
            ProcessNodeCalculation calculation = new ProcessNodeCalculation(Containers, this.Log);

            ProcessReaderParameters actualParameters = calculation.UpdateProcessFilters(parameters, cancellationToken);

            // A dependent filter without a plan leaves no parameters, which counts as a missing plan.
            PlanFinderResult plan = actualParameters == null ? null : this.Containers.PlanFinder.FindPlan(actualParameters);
            if (plan == null) {
                this.Log.Print("Plan is not found.");
                return null;
            }

            // The plan key selects what Containers computes, and it uses the rewritten parameters
            // rather than the originals.
            return this.Containers.CalculateProcessFilters(plan.ObjectPlanKey, actualParameters, Log, cancellationToken);
        }

        /// <summary>
        /// Представляет одиночный запрос объекта к узлу вычислений.
        /// </summary>
        private sealed class SimpleTask : NodeTask {
            /// <summary>
            /// Instances come only from Create, which ensures a plan key exists before
            /// construction.
            /// </summary>
            private SimpleTask(ServiceNodeCalculation calculation, ObjectQueryParameters parameters, String planKey)
                : base(calculation, parameters) {
                if (String.IsNullOrEmpty(planKey)) {
                    throw new ArgumentNullException("planKey");
                }

                this.PlanKey = planKey;
            }

            /// <summary>
            /// Narrows the base task's calculation back to this type. The cast holds because the
            /// constructor accepts only a ServiceNodeCalculation.
            /// </summary>
            private ServiceNodeCalculation Calculation {
                [System.Diagnostics.DebuggerStepThrough]
                get { return (ServiceNodeCalculation)base.Calculation; }
            }

            private String PlanKey { get; set; }

            public static SimpleTask Create(ServiceNodeCalculation calculation, ObjectQueryParameters parameters, IQueryParameters find = null) {
                if (calculation == null) {
                    throw new ArgumentNullException("calculation");
                }

                if (parameters == null) {
                    throw new ArgumentNullException("parameters");
                }

                // Without an object id there must be separate find parameters to locate the plan.
                if (parameters.ObjectId.HasValue == false && find == null) {
                    throw new ArgumentException("parameters.ObjectId == null && find == null", "parameters");
                }

                PlanFinderResult plan;
                // When find is given, it alone picks the plan, while parameters are still what the
                // task calculates with.
                if (find == null) {
                    plan = calculation.Containers.PlanFinder.FindPlan(parameters);
                } else {
                    plan = FindPlan(calculation, find);
                }

                if (plan == null) {
                    calculation.Log.Print("Plan is not found.");
                    return null;
                }

                return new SimpleTask(calculation, parameters, plan.ObjectPlanKey);
            }

            private static PlanFinderResult FindPlan(ServiceNodeCalculation calculation, IQueryParameters parameters) {
                if (calculation == null) {
                    throw new ArgumentNullException("calculation");
                }

                if (parameters == null) {
                    throw new ArgumentNullException("parameters");
                }

                // ProcessReaderParameters is tested first so such parameters reach their own
                // FindPlan overload. Any IQueryParameters other than these or
                // ObjectQueryParameters is rejected.
                ProcessReaderParameters processParameters = parameters as ProcessReaderParameters;
                if (processParameters != null) {
                    return calculation.Containers.PlanFinder.FindPlan(processParameters);
                } else if (parameters is ObjectQueryParameters) {
                    return calculation.Containers.PlanFinder.FindPlan((ObjectQueryParameters)parameters);
                } else {
                    throw new ArgumentException(String.Format("Unsupported parameters type: {0}", ((Object)parameters).GetType()), "parameters");
                }
            }

            /// <summary>
            /// The task has no child tasks, so there is nothing to update and it returns itself
            /// unchanged.
            /// </summary>
            protected override INodeTask UpdateChildren(Func<INodeTask, Boolean> predicate, Func<INodeTask, INodeTask> update) {
                return this;
            }

            protected override ResultTable Calculate(CancellationToken cancellationToken = default(CancellationToken)) {
                return this.Calculation.Containers.Calculate(this.PlanKey, this.Parameters, Calculation.Log, cancellationToken);
            }

            protected override Task<ResultTable> CalculateAsync(CancellationToken cancellationToken = default(CancellationToken)) {
                // Makes the same call as Calculate, moved onto the thread pool; a token cancelled
                // beforehand stops it before it starts.
                return Task.Run(() => Calculation.Containers.Calculate(this.PlanKey, this.Parameters, Calculation.Log, cancellationToken), cancellationToken);
            }


            public override String ToString() {
                // For plan key P1 and series A and B, this gives "P1: A, B".
                return this.PlanKey + ": " + String.Join(", ", this.Parameters.Serieses.Select(item => item.Name));
            }
        }
    }
}
