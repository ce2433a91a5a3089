/*
 * Runs TaskProgress work on the thread pool and lets callers look up progress by task id, blocking
 * until the progress reports a change. StartWork registers the task and queues it. DoWork records
 * any exception, moves the task to the spent list with a timestamp and marks it completed. Spent
 * tasks older than timeoutSeconds are purged from both dictionaries, but only when a new task is
 * added. GetTaskProgress waits on the TaskProgress object's monitor, which the StateChanged
 * handler pulses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IxbeDor.Insight.DataDefs;

namespace WcfDataService.Code
{
    internal class TaskProgressProvider
    {
        static TaskProgressProvider _instance = null;
        /// <summary>
        /// Used only as the lock target while the singleton is created.
        /// </summary>
        static TaskProgressProvider _lockCreateInstance = new TaskProgressProvider();
        /// <summary>
        /// Age in seconds, counted from when a task's work finished, after which the spent task is
        /// dropped.
        /// </summary>
        private int timeoutSeconds = 60;
        private object lockTasks = new object();
        Dictionary<Guid, TaskProgress> tasks = new Dictionary<Guid,TaskProgress>();
        Dictionary<Guid, DateTime> spentTasks = new Dictionary<Guid, DateTime>();

        TaskProgressProvider()
        {

        }

        public static TaskProgressProvider Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockCreateInstance)
                    {
                        if (_instance == null)
                            _instance = new TaskProgressProvider();
                    }
                }
                return _instance;
            }
        }

        private void AddTask(TaskProgress task)
        {
            lock (lockTasks)
            {
                // Dictionary.Add throws on a TaskId that is already present, so each progress
                // object needs a fresh id.
                tasks.Add(task.TaskId, task);

                // With the default of 60, a task spent 61 seconds ago is removed and one spent 59
                // seconds ago stays. ToArray materialises the keys, so the removals do not alter
                // the dictionary being enumerated.
                var olderTasks = spentTasks.Where(kp => kp.Value < DateTime.Now.AddSeconds(-timeoutSeconds)).Select(kp => kp.Key).ToArray();
                foreach (var olderTask in olderTasks)
                {
                    if (tasks.ContainsKey(olderTask))
                        tasks.Remove(olderTask);

                    if (spentTasks.ContainsKey(olderTask))
                        spentTasks.Remove(olderTask);
                }
            }
        }

        private void ToSpentTask(TaskProgress taskProgress)
        {
            lock (lockTasks)
            {
                spentTasks.Add(taskProgress.TaskId, DateTime.Now);
            }
        }

        public void StartWork(TaskProgress progress, Action<TaskProgress> work)
        {
            AddTask(progress);
            ThreadPool.QueueUserWorkItem(param => DoWork(work, progress));
        }

        private void DoWork(Action<TaskProgress> work, TaskProgress progress)
        {
            try
            {
                work(progress);
            }
            catch (Exception ex)
            {
                progress.SetException(ex);
            }
            finally
            {
                // Runs after both success and failure, so the task is spent and completed whether
                // or not the work threw. The spent timestamp is recorded before completion is
                // flagged.
                ToSpentTask(progress);
                progress.SetCompleted(true);
            }
        }

        public TaskProgress GetTaskProgress(TaskProgressDescriptor descriptor)
        {
            TaskProgress progress = null;
            lock (lockTasks)
            {
                tasks.TryGetValue(descriptor.TaskId, out progress);
            }
            if (progress != null)
            {
                // Returns at once when the caller's descriptor is already out of date; otherwise
                // it waits below for the next change.
                if (progress.IsStateChanged(descriptor))
                    return progress;

                // Removing before adding keeps a single subscription if the handler is still
                // attached from an earlier call.
                progress.StateChanged -= taskProgress_StateChanged;
                progress.StateChanged += taskProgress_StateChanged;

                lock (progress)
                {
                    // Released by the first PulseAll from StateChanged or after one minute,
                    // whichever comes first; the progress is returned either way.
                    Monitor.Wait(progress, new TimeSpan(0, 1, 00));
                }
                progress.StateChanged -= taskProgress_StateChanged;

                return progress;
            }

            return null;
        }

        private void taskProgress_StateChanged(object sender, EventArgs e)
        {
            var task = sender as TaskProgress;

            if (task != null)
            {
                lock (task)
                {
                    Monitor.PulseAll(task);
                }
            }
        }
    }
}
