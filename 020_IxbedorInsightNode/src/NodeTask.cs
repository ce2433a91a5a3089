/*
 * Defines the base for node tasks, each holding a calculation, query parameters and an immutable
 * list of child tasks fixed at construction. Callers reach a task through INodeTask, whose members
 * are implemented explicitly and forward to protected members that derived classes override.
 * Derived classes must supply the async calculation and the child update; the synchronous
 * Calculate is built on the async one. The static helpers build child sequences that skip nulls,
 * while CreateTaskList rejects them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node {
    public abstract class NodeTask : INodeTask {
        protected NodeTask(NodeCalculation calculation, ObjectQueryParameters parameters, IEnumerable<INodeTask> children = null) {
            if (calculation == null) {
                throw new ArgumentNullException("calculation");
            }
            if (parameters == null) {
                throw new ArgumentNullException("parameters");
            }

            Calculation = calculation;
            Parameters = parameters;
            // Children is copied once here, so later changes to the caller's sequence don't reach
            // the task.
            Children = CreateTaskList(children);
        }

        public NodeCalculation Calculation {
            get;
        }

        public ObjectQueryParameters Parameters {
            get;
        }

        protected IReadOnlyList<INodeTask> Children {
            get;
        }

        /// <summary>
        /// Drops null tasks, so Concat(a, null, b) yields a and b; no argument, or a null array,
        /// gives the shared empty list.
        /// </summary>
        protected static IEnumerable<INodeTask> Concat(params INodeTask[] items) {
            if (items == null || !items.Any()) {
                return NodeCalculation.EmptyTasks;
            }
            return items.Where(item => item != null);
        }

        /// <summary>
        /// Skips null sequences but keeps null tasks inside them, and CreateTaskList throws on
        /// those.
        /// </summary>
        protected static IEnumerable<INodeTask> Concat(params IEnumerable<INodeTask>[] items) {
            if (items == null || !items.Any()) {
                return NodeCalculation.EmptyTasks;
            }
            return items
                .Where(tasks => tasks != null)
                .SelectMany(tasks => tasks, (tasks, item) => item);
        }

        protected static IEnumerable<INodeTask> Single(INodeTask item) {
            if (item == null) {
                return NodeCalculation.EmptyTasks;
            }
            return Sequence.Single(item);
        }

        protected static IReadOnlyList<INodeTask> CreateTaskList(IEnumerable<INodeTask> items) {
            if (items == null) {
                return NodeCalculation.EmptyTasks;
            }

            // Presizes the list only when the input is an ICollection; other sequences start at
            // capacity zero and grow.
            var result = new List<INodeTask>((items as ICollection<INodeTask>)?.Count ?? 0);
            foreach (var item in items) {
                if (item == null) {
                    // A null child is rejected here, so a task is never built with one.
                    throw new ArgumentException("One or more children tasks is null.", "items");
                }
                result.Add(item);
            }
            return result.AsReadOnly();
        }

        /// <summary>
        /// The explicit interface members keep these operations off the public surface and route
        /// them to the overridable protected versions.
        /// </summary>
        INodeTask INodeTask.UpdateChildren(Func<INodeTask, bool> predicate, Func<INodeTask, INodeTask> update) {
            return UpdateChildren(predicate, update);
        }

        ResultTable INodeTask.Calculate(CancellationToken cancellationToken) {
            return Calculate(cancellationToken);
        }

        Task<ResultTable> INodeTask.CalculateAsync(CancellationToken cancellationToken) {
            return CalculateAsync(cancellationToken);
        }

        protected abstract INodeTask UpdateChildren(Func<INodeTask, bool> predicate, Func<INodeTask, INodeTask> update);

        /// <summary>
        /// Runs CalculateAsync and waits for its result through GetResultAndUnwrapException, so
        /// overriding CalculateAsync alone gives both forms.
        /// </summary>
        protected virtual ResultTable Calculate(CancellationToken cancellationToken = default(CancellationToken)) {
            return CalculateAsync(cancellationToken).GetResultAndUnwrapException();
        }

        protected abstract Task<ResultTable> CalculateAsync(CancellationToken cancellationToken = default(CancellationToken));

        IReadOnlyList<INodeTask> INodeTask.Children {
            get {
                return Children;
            }
        }
    }
}
