/*
 * Applies a replacement function to tasks that match a predicate and records whether any task was
 * replaced, so callers can tell whether a parent task must be rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixbedor.Insight.Node
{
    internal sealed class NodeTaskUpdater
    {
        public NodeTaskUpdater(Func<INodeTask, bool> needToUpdate, Func<INodeTask, INodeTask> update)
        {
            if (needToUpdate == null)
            {
                throw new ArgumentNullException("needToUpdate");
            }

            if (update == null)
            {
                throw new ArgumentNullException("update");
            }

            NeedToUpdate = needToUpdate;
            Update = update;
            IsUpdated = false;
        }

        private Func<INodeTask, bool> NeedToUpdate { get; }
        private Func<INodeTask, INodeTask> Update { get; }

        public bool IsUpdated { get; private set; }

        public INodeTask UpdateTask(INodeTask task)
        {
            if (NeedToUpdate((task)))
            {
                // The flag only ever goes from false to true, so one updater reports whether any
                // task it tested was replaced.
                IsUpdated = true;
                return Update(task);
            }

            return task;
        }

        public IEnumerable<INodeTask> UpdateTasks(IEnumerable<INodeTask> tasks)
        {
            // Select is lazy: tasks are tested and IsUpdated is set only as the result is
            // enumerated, so IsUpdated must be read after enumeration.
            return tasks.Select(UpdateTask);
        }
    }
}
