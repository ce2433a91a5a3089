/*
 * Builds calculation tasks for one project on a master node and rewrites task trees so that, where
 * the plans gathered from a task's parts lead to one server, the whole task runs as a single
 * request to that server. CreateTaskCore lets the base class build the tree and GetTaskPlans
 * collects plans upward from analyzed tasks. PlanFinder then picks a server, and an OptimizedTask
 * keeps the original tree for its structure while calculating through a SimpleTask bound to that
 * server's client. Tasks with no plans are wrapped in NotOptimizableTask, and process filter
 * requests go straight to the master node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;
using Ixbedor.Insight.Node;
using Ixbedor.Insight.Node.Client;

namespace WcfDataService.Code.Nodes
{
	#region MasterNodeCalculation

	internal sealed class MasterNodeCalculation : NodeCalculation
	{
		#region .ctors

        public MasterNodeCalculation(MasterNode master, Project project, LogWriter log = null)
            : base(log)
        {
            if(master == null) throw new ArgumentNullException(nameof(master));
            if(project == null) throw new ArgumentNullException(nameof(project));

            Master = master;
            Project = project;
        }

		#endregion

        public MasterNode Master { get; private set; }

        public Project Project { get; private set; }

        /// <summary>
        /// Null gives null. A task with no plans is wrapped in NotOptimizableTask, unless it
        /// already is one, so it is never wrapped twice. A task with a non-empty optimal server key
        /// becomes an OptimizedTask. Otherwise the input comes back unchanged, so callers may get
        /// the input, a wrapper or an optimized task.
        /// </summary>
        private INodeTask GetOptimizedTask(INodeTask task)
        {
            if(task == null) return null;

            IReadOnlyCollection<PlanFinderResult> allPlans = GetTaskPlans(task);
            if(!allPlans.Any())
            {
                if(!(task is NotOptimizableTask)) return NotOptimizableTask.Create(task);
                return task;
            }

            string serverKey = PlanFinder.GetOptimalServer(allPlans);
            if(!string.IsNullOrEmpty(serverKey))
            {
                var optimizedTask = SimpleTask.Create(this, task.Parameters, allPlans, serverKey);
                if(optimizedTask != null)
                {
                    // Before wrapping, each OptimizedTask below this task is replaced by its
                    // original. HasAnyOptimizations selects the children to update and
                    // UnoptimizeTask rewrites them, so the kept tree has no nested optimized
                    // wrappers under the one that now covers it.
                    var originalTask = task.UpdateChildren(HasAnyOptimizations, UnoptimizeTask);
                    return OptimizedTask.Create(originalTask, optimizedTask, allPlans);
                }
            }
            return task;
        }

        /// <summary>
        /// Recursive. An OptimizedTask yields its Original, and any other task has its children
        /// rewritten the same way, so optimized tasks at several depths are each replaced by their
        /// originals.
        /// </summary>
        private static INodeTask UnoptimizeTask(INodeTask task)
        {
            if(task == null) return null;

            var optimizedTask = task as OptimizedTask;
            if(optimizedTask == null) return task.UpdateChildren(HasAnyOptimizations, UnoptimizeTask);

            return optimizedTask.Original;
        }

        /// <summary>
        /// Depth-first check that is true if the task or any descendant is an OptimizedTask; null
        /// counts as false.
        /// </summary>
        private static bool HasAnyOptimizations(INodeTask task)
        {
            if(task == null) return false;
            if(task is OptimizedTask) return true;
            return task.Children.Any(child => HasAnyOptimizations(child));
        }

        /// <summary>
        /// Stops at the first IAnalyzedTask on each path and returns its list, so a
        /// NotOptimizableTask reports none and an OptimizedTask gives its stored plans without
        /// looking inside. For a plain task it recurses only into children that have children or
        /// are analyzed, skipping plain leaves, and merges their lists with GetSameServersPlans. A
        /// plain leaf yields an empty list. Unlike the other helpers, null throws.
        /// </summary>
        private static IReadOnlyCollection<PlanFinderResult> GetTaskPlans(INodeTask task)
        {
            if(task == null) throw new ArgumentNullException(nameof(task));

            var result = task as IAnalyzedTask;
            if(result != null) return result.AllPlans;

            if(task.Children.Any())
            {
                return task.Children
                           .Where(child => child.Children.Any() || child is IAnalyzedTask)
                           .Select(child => new {child, plans = GetTaskPlans(child)})
                           .Select(a => a.plans)
                           .GetSameServersPlans();
            }
            return Sequence.EmptyReadOnlyList<PlanFinderResult>();
        }

        /// <summary>
        /// A null plan key becomes the empty string, which SimpleTask.ToString treats as no plan
        /// key. Node logging is requested only when the log is enabled and not limited to
        /// exceptions.
        /// </summary>
        public static CalculationOptions CreateCalculationOptions(string planKey = null, LogWriter log = null) => new CalculationOptions
        {
            PlanKey = planKey ?? string.Empty,
            IsLoggingEnabled = log.IsEnabled() && !log.LogOnlyExceptions,
        };

		/// <summary>
		/// Only the constructor's project can be returned; any other source id throws
		/// InvalidOperationException naming both ids.
		/// </summary>
		protected override Project GetProjectCore(SourceId sourceId)
		{
            if(sourceId == null) throw new ArgumentNullException(nameof(sourceId));

            if(sourceId != Project.SourceId)
            {
                throw new InvalidOperationException($"Unexpected project requested: current: {Project.SourceId}, requested: {sourceId}.");
            }

            return Project;
		}

        /// <summary>
        /// The base task is passed through GetOptimizedTask, so callers may receive a
        /// NotOptimizableTask or an OptimizedTask instead.
        /// </summary>
        protected override INodeTask CreateTaskCore(ObjectQueryParameters parameters)
        {
            INodeTask task = base.CreateTaskCore(parameters);
            return GetOptimizedTask(task);
        }

        /// <summary>
        /// Process tasks carry their plans so GetTaskPlans can use them when a parent is optimized.
        /// </summary>
        protected override INodeTask CreateProcessTaskCore(ProcessReaderParameters parameters)
        {
            return AnalyzedProcessTask.Create(this, parameters);
        }

        /// <summary>
        /// Returns null when no node with a matching plan is found; SimpleTask.Create logs that
        /// case.
        /// </summary>
        protected override INodeTask CreateSimpleTaskCore(ObjectQueryParameters parameters, IQueryParameters find = null)
        {
            return SimpleTask.Create(this, parameters , find);
        }

        protected override Task<ProcessFilterValues> CalculateProcessFiltersAsyncCore(ProcessReaderParameters parameters, CancellationToken cancellationToken = new CancellationToken())
        {
            return Master.CalculateProcessFilters(Project, parameters, Log);
        }

        #region OptimizedTask

        /// <summary>
        /// Marks tasks whose plan list is already known, so GetTaskPlans uses it instead of
        /// descending into their children.
        /// </summary>
        private interface IAnalyzedTask
        {
            IReadOnlyCollection<PlanFinderResult> AllPlans { get; }
        }

        /// <summary>
        /// Forwards parameters, children and calculation to the wrapped task but reports no plans,
        /// which GetOptimizedTask checks to avoid rewrapping.
        /// </summary>
        private sealed class NotOptimizableTask : INodeTask, IAnalyzedTask
        {
            private NotOptimizableTask(INodeTask task)
            {
                if(task == null) throw new ArgumentNullException(nameof(task));

                Task = task;
            }

            private INodeTask Task { get; set; }

            public IReadOnlyCollection<PlanFinderResult> AllPlans => Sequence.EmptyReadOnlyList<PlanFinderResult>();

            public static INodeTask Create(INodeTask task) => new NotOptimizableTask(task);

            #region INodeTask

            public ObjectQueryParameters Parameters => Task.Parameters;

            public IReadOnlyList<INodeTask> Children => Task.Children;

            /// <summary>
            /// Returns the wrapped task's result as is, so the updated task is not rewrapped here.
            /// </summary>
            public INodeTask UpdateChildren(Func<INodeTask, bool> predicate, Func<INodeTask, INodeTask> update)
            {
                return Task.UpdateChildren(predicate, update);
            }

            public ResultTable Calculate(CancellationToken cancellationToken = new CancellationToken()) => Task.Calculate(cancellationToken);

            public Task<ResultTable> CalculateAsync(CancellationToken cancellationToken = new CancellationToken()) => Task.CalculateAsync(cancellationToken);

            #endregion

            public override string ToString() => Task.ToString();
        }

        /// <summary>
        /// Parameters, children and updates come from the original task for tree walks, but
        /// Calculate and CalculateAsync run only the optimized SimpleTask.
        /// </summary>
        private sealed class OptimizedTask : INodeTask, IAnalyzedTask
        {
            private OptimizedTask(INodeTask original, SimpleTask optimized, IEnumerable<PlanFinderResult> plans)
            {
                if(original == null) throw new ArgumentNullException(nameof(original));
                if(optimized == null) throw new ArgumentNullException(nameof(optimized));
                if(plans == null) throw new ArgumentNullException(nameof(plans));

                Original = original;
                Optimized = optimized;
                AllPlans = plans.ToReadOnlyList();
            }

            public INodeTask Original { get; set; }

            private SimpleTask Optimized { get; set; }

            public IReadOnlyCollection<PlanFinderResult> AllPlans { get; private set; }

            public static INodeTask Create(INodeTask original, SimpleTask optimized, IEnumerable<PlanFinderResult> plans) => new OptimizedTask(original, optimized, plans);

            /// <summary>
            /// Example: an optimized part shown as "[n1]" over an original shown as "T" prints
            /// "&lt;Optimized&gt; [n1] : T".
            /// </summary>
            public override string ToString() => $"<Optimized> {Optimized} : {Original}";

            #region INodeTask

            public ObjectQueryParameters Parameters
            {
                [System.Diagnostics.DebuggerStepThrough]
                get { return Original.Parameters; }
            }

            public IReadOnlyList<INodeTask> Children
            {
                [System.Diagnostics.DebuggerStepThrough]
                get { return Original.Children; }
            }

            public INodeTask UpdateChildren(Func<INodeTask, bool> predicate, Func<INodeTask, INodeTask> update) => Original.UpdateChildren(predicate, update);

            public ResultTable Calculate(CancellationToken cancellationToken = new CancellationToken()) => NodeCalculationExtensions.Calculate(Optimized, cancellationToken);

            public Task<ResultTable> CalculateAsync(CancellationToken cancellationToken = new CancellationToken()) => NodeCalculationExtensions.CalculateAsync(Optimized, cancellationToken);

            #endregion
        }

		#endregion OptimizedTask

		#region SimpleTask

		/// <summary>
		/// A leaf task that sends its parameters and options to one node client and keeps the plans
		/// it was created with.
		/// </summary>
		private sealed class SimpleTask : NodeTask, IAnalyzedTask
        {
            private SimpleTask(
                    NodeCalculation calculation,
                    ObjectQueryParameters parameters,
                    NodeClientValue client,
                    IEnumerable<PlanFinderResult> plans,
                    string planKey = null)
                : base(calculation, parameters, null)
            {
                if(client == null) throw new ArgumentNullException(nameof(client));
                if(plans == null) throw new ArgumentNullException(nameof(plans));

                Client = client;
                // The server-key overload passes no plan key, so PlanKey here becomes the empty
                // string.
                Options = CreateCalculationOptions(planKey, calculation.Log);
                AllPlans = plans.ToReadOnlyList();
            }

            private NodeClientValue Client { get; set; }

            private CalculationOptions Options { get; set; }

            public IReadOnlyCollection<PlanFinderResult> AllPlans { get; set; }

            /// <summary>
            /// FindNode uses find when given and the parameters otherwise, which is why either
            /// ObjectId or find is required. Plans come from the parameters alone. When no node is
            /// found it logs and returns null instead of throwing.
            /// </summary>
            public static SimpleTask Create(MasterNodeCalculation calculation, ObjectQueryParameters parameters, IQueryParameters find = null)
            {
                if(calculation == null) throw new ArgumentNullException(nameof(calculation));
                if(parameters == null) throw new ArgumentNullException(nameof(parameters));
                if(!parameters.ObjectId.HasValue && find == null) throw new ArgumentException("parameters.ObjectId == null && find == null", nameof(parameters));

                // With info logging on, a buffered writer collects FindNode's output so it can be
                // appended to the failure message.
                var buffer = calculation.Log.IsInfoEnabled() ? LogWriter.Create((log4net.ILog)null, false).WithBuffer(true) : null;

                MasterNode.FindNodeResult result = calculation.Master.FindNode(find ?? parameters, buffer);
                IReadOnlyCollection<PlanFinderResult> allPlans = calculation.Master.PlanFinder.FindAllPlans(parameters);

                if(result.NodeClient == null)
                {
                    // Example: series named A and B give the text "A", "B" with each name quoted.
                    string series = "\"" + string.Join("\", \"", parameters.Serieses.Select(i => i.Name)) + "\"";
                    if(parameters.ObjectId.HasValue) calculation.Log.Print("/* Could not calculate task with object \"{0}\" ({1}) because Node with Object Plan for this query not found.\n{2} */", parameters.ObjectId, series, buffer.GetBuffer());
                    else calculation.Log.Print("/* Could not calculate task with series(-es) \"{0}\" because Node with Object Plan for this query not found.\n{1} */", series, buffer.GetBuffer());
                    return null;
                }

                return new SimpleTask(calculation, parameters, result.NodeClient, allPlans, result.PlanKey);
            }

            /// <summary>
            /// Takes the client stored under serverKey in the master's clients. A null or empty key
            /// throws ArgumentNullException.
            /// </summary>
            public static SimpleTask Create(MasterNodeCalculation calculation, ObjectQueryParameters parameters, IEnumerable<PlanFinderResult> plans, string serverKey)
            {
                if(calculation == null) throw new ArgumentNullException(nameof(calculation));
                if(parameters == null) throw new ArgumentNullException(nameof(parameters));
                if(string.IsNullOrEmpty(serverKey)) throw new ArgumentNullException(nameof(serverKey));

                NodeClientValue client = calculation.Master.Clients[serverKey];
                return new SimpleTask(calculation, parameters, client, plans);
            }

            #region NodeTask

            /// <summary>
            /// Ignores both delegates and returns itself, so tree updates never replace or descend
            /// into a SimpleTask.
            /// </summary>
            protected override INodeTask UpdateChildren(Func<INodeTask, bool> predicate, Func<INodeTask, INodeTask> update) => this;

            protected override ResultTable Calculate(CancellationToken cancellationToken = new CancellationToken()) => Client.Calculate(Parameters, Options);

		    protected override Task<ResultTable> CalculateAsync(CancellationToken cancellationToken = new CancellationToken()) => Client.CalculateAsync(Parameters, Options);

            #endregion NodeTask

            /// <summary>
            /// Example: client key "n1", plan key "p" and object id 5 give "[n1]::p, 5". An empty
            /// plan key and no object id give "[n1]".
            /// </summary>
            public override string ToString() => $"[{Client.Link.Key}]{(!string.IsNullOrEmpty(Options.PlanKey) ? $"::{Options.PlanKey}" : null)}{(Parameters.ObjectId.HasValue ? $", {Parameters.ObjectId}" : null)}";
        }

        #endregion SimpleTask

        /// <summary>
        /// Plans are looked up from the process parameters, while the base receives object query
        /// parameters converted from them.
        /// </summary>
        private sealed class AnalyzedProcessTask : ProcessTask, IAnalyzedTask
        {
            private AnalyzedProcessTask(ObjectQueryParameters parameters, IEnumerable<PlanFinderResult> plans)
                : base(parameters)
            {
                if(parameters == null) throw new ArgumentNullException(nameof(parameters));

                AllPlans = plans.ToReadOnlyList();
            }

            public IReadOnlyCollection<PlanFinderResult> AllPlans { get; }

            public static AnalyzedProcessTask Create(MasterNodeCalculation calculation, ProcessReaderParameters parameters)
            {
                if(calculation == null) throw new ArgumentNullException(nameof(calculation));
                if(parameters == null) throw new ArgumentNullException(nameof(parameters));

                ObjectQueryParameters queryParams = ToOjectQueryParameters(parameters);
                IReadOnlyCollection<PlanFinderResult> allPlans = calculation.Master.PlanFinder.FindAllPlans(parameters);
                return new AnalyzedProcessTask(queryParams, allPlans);
            }
        }
	}

	#endregion
}
