/*
 * Routes node query tasks to remote node clients held by a MasterNode, for one fixed Project. A
 * simple task is bound to a client that the master looks up from the query parameters, together
 * with an optional plan key. Single-object and multi-metric tasks built by the base class are sent
 * to the master's plan finder. When the plan finder names a server, the task is wrapped in
 * OptimizedTask, which keeps the original's parameters and children but delegates calculation to a
 * SimpleTask bound to that server. GetProjectCore only ever hands back the project given to the
 * constructor.
 */
using System;
using System.Linq;
using Ixbedor.Insight.Node;
using Ixbedor.Insight.Node.PlanFinder;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;

namespace WcfDataService.Code.Nodes {
    internal sealed class MasterNodeCalculation : NodeCalculation {
        /// <summary>
        /// The optional log goes to the base class; master and project must both be non-null.
        /// </summary>
        public MasterNodeCalculation(MasterNode master, Project project, LogParameter log = null)
            : base(log) {
            if (master == null) {
                throw new ArgumentNullException("master");
            }
            if (project == null) {
                throw new ArgumentNullException("project");
            }
            Master = master;
            Project = project;
        }

        public MasterNode Master { get; private set; }

        public Project Project { get; private set; }

        /// <summary>
        /// Parameters, Children and ToString come from the original task, while Calculate and
        /// CalculateAsync go to the optimized task. Callers that walk the tree still see the
        /// original structure, but the work runs as one call on the chosen server.
        /// </summary>
        private sealed class OptimizedTask : INodeTask {
            private OptimizedTask(INodeTask original, SimpleTask optimized) {
                if (original == null) {
                    throw new ArgumentNullException("original");
                }
                if (optimized == null) {
                    throw new ArgumentNullException("optimized");
                }
                Original = original;
                Optimized = optimized;
            }

            public INodeTask Original { get; private set; }
            public SimpleTask Optimized { get; private set; }

            /// <summary>
            /// Factory over the private constructor; both arguments must be non-null or it throws
            /// ArgumentNullException.
            /// </summary>
            public static INodeTask Create(INodeTask original, SimpleTask optimized) {
                return new OptimizedTask(original, optimized);
            }

            #region INodeTask

            public ObjectQueryParameters Parameters {
                [System.Diagnostics.DebuggerStepThrough]
                get { return Original.Parameters; }
            }

            public override string ToString() {
                return String.Format("<Optimized> {0} : {1}", Optimized, Original);
            }

            public System.Collections.Generic.IReadOnlyList<INodeTask> Children {
                [System.Diagnostics.DebuggerStepThrough]
                get { return Original.Children; }
            }

            public ResultTable Calculate(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken)) {
                // The cast is needed because SimpleTask's own Calculate overrides are protected;
                // the call goes through the INodeTask interface.
                return ((INodeTask)Optimized).Calculate(cancellationToken);
            }

            public System.Threading.Tasks.Task<ResultTable> CalculateAsync(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken)) {
                return ((INodeTask)Optimized).CalculateAsync(cancellationToken);
            }

            #endregion
        }

        private sealed class SimpleTask : NodeTask {
            /// <summary>
            /// A null plan key is stored as an empty string. Per-call logging is on only when the
            /// log is enabled and LogAllMessages is set.
            /// </summary>
            private SimpleTask(MasterNodeCalculation calculation, ObjectQueryParameters parameters, NodeClientValue client, string planKey = null)
                : base(calculation, parameters) {
                if (client == null) {
                    throw new ArgumentNullException("client");
                }
                Client = client;
                Options = new CalculationOptions {
                    PlanKey = planKey ?? String.Empty,
                    IsLoggingEnabled = calculation.Log.IsEnabled() && calculation.Log.LogAllMessages
                };
            }

            public MasterNodeCalculation Calculation {
                [System.Diagnostics.DebuggerStepThrough]
                get { return (MasterNodeCalculation)base.Calculation; }
            }

            private NodeClientValue Client { get; set; }
            private CalculationOptions Options { get; set; }

            /// <summary>
            /// Requires parameters with a non-null ObjectId. Returns null, after logging a message,
            /// when the master finds no node for these parameters.
            /// </summary>
            public static SimpleTask Create(MasterNodeCalculation calculation, ObjectQueryParameters parameters) {
                if (calculation == null) {
                    throw new ArgumentNullException("calculation");
                }
                if (parameters == null) {
                    throw new ArgumentNullException("parameters");
                }
                ObjectId? objectId = parameters.ObjectId;
                if (objectId == null) {
                    throw new ArgumentException("parameters.ObjectId == null", "parameters");
                }
                string planKey;
                // FindNode also returns the plan key that the client should use, which is passed
                // into the task's options.
                NodeClientValue client = calculation.Master.FindNode(parameters, out planKey);
                if (client == null) {
                    // Series names are quoted and comma-joined, e.g. series A and B give "A", "B"
                    // with quotes around each name.
                    string seriesesStr = "\"" + String.Join("\", \"", parameters.Serieses.Select(item => item.Name)) + "\"";
                    if (parameters.ObjectId != null) {
                        calculation.Log.Print("Could not calculate task with object \"{0}\" ({1}) because Node not found.", parameters.ObjectId, seriesesStr);
                    }
                    else {
                        calculation.Log.Print("Could not calculate task with series(-es) \"{0}\" because Node not found.", seriesesStr);
                    }
                    return null;
                }
                return new SimpleTask(calculation, parameters, client, planKey);
            }

            /// <summary>
            /// Binds the task directly to the client stored under serverKey in the master's
            /// Clients, with no plan key. A null or empty key throws ArgumentNullException.
            /// </summary>
            public static SimpleTask Create(MasterNodeCalculation calculation, ObjectQueryParameters parameters, string serverKey) {
                if (calculation == null) {
                    throw new ArgumentNullException("calculation");
                }
                if (parameters == null) {
                    throw new ArgumentNullException("parameters");
                }
                if (String.IsNullOrEmpty(serverKey)) {
                    throw new ArgumentNullException("serverKey");
                }
                NodeClientValue client = calculation.Master.Clients[serverKey];
                return new SimpleTask(calculation, parameters, client);
            }

            protected override ResultTable Calculate(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken)) {
                return Client.Calculate(Parameters, Options);
            }

            protected override System.Threading.Tasks.Task<ResultTable> CalculateAsync(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken)) {
                return Client.CalculateAsync(Parameters, Options);
            }

            public override string ToString() {
                // Example: server key "s1", plan key "p" and object 42 give "[s1]::p, 42". Empty
                // parts concatenate as null and so add nothing.
                return "[" + Client.Link.Key + "]" + (!String.IsNullOrEmpty(Options.PlanKey) ? "::" + Options.PlanKey : null) + (Parameters.ObjectId != null ? ", " + Parameters.ObjectId : null);
            }
        }

        protected override Project GetProjectCore(SourceId sourceId) {
            if (sourceId == null) {
                throw new ArgumentNullException("sourceId");
            }
            // Only the constructor's project can be served; a request for any other source id
            // throws, naming both ids.
            if (sourceId != Project.SourceId) {
                string message = String.Format("Unexpected project requested: current: {0}, requested: {1}.", Project.SourceId, sourceId);
                throw new InvalidOperationException(message);
            }
            return Project;
        }

        protected override INodeTask CreateSimpleTaskCore(ObjectQueryParameters parameters) {
            // The result may be null when no node can serve the parameters.
            return SimpleTask.Create(this, parameters);
        }

        /// <summary>
        /// A null task is returned as null, and a task the plan finder cannot place is returned
        /// unchanged.
        /// </summary>
        private INodeTask GetOptimizedTask(INodeTask task) {
            if (task != null) {
                NodeFinderResult foundNode = Master.PlanFinder.FindNode(task);
                if (foundNode != null) {
                    SimpleTask optimized = SimpleTask.Create(this, task.Parameters, foundNode.ServerKey);
                    if (optimized != null) {
                        return OptimizedTask.Create(task, optimized);
                    }
                }
            }
            return task;
        }

        /// <summary>
        /// The base class builds the task, then the plan finder may reroute it to a single server.
        /// </summary>
        protected override INodeTask CreateSingleObjectTask(ObjectQueryParameters parameters) {
            INodeTask task = base.CreateSingleObjectTask(parameters);
            return GetOptimizedTask(task);
        }

        /// <summary>
        /// Handled the same way as single-object tasks.
        /// </summary>
        protected override INodeTask CreateMultiMetricTask(ObjectQueryParameters parameters) {
            INodeTask task = base.CreateMultiMetricTask(parameters);
            return GetOptimizedTask(task);
        }
    }
}
