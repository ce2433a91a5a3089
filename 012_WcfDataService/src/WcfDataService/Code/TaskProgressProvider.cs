/*
 * Runs TaskProgress work items on the thread pool and lets callers poll their state by task id.
 * StartWork registers the task, DoWork runs it and marks it spent, and GetTaskProgress looks it up
 * and may block until the task reports a state change. The tasks and spentTasks dictionaries are
 * shared between threads and guarded by lockTasks. Each task's own monitor is used for the wait
 * and pulse handshake.
 */
namespace WcfDataService.Code
{
    using IxbeDor.Insight.DataDefs;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    class TaskProgressProvider
    {
        private const int timeoutSeconds = 60;
        private object lockTasks = new object();
        Dictionary<Guid, TaskProgress> tasks = new Dictionary<Guid, TaskProgress>();
        /// <summary>
        /// Finish time of each completed task, used to drop tasks 60 seconds after they end.
        /// </summary>
        Dictionary<Guid, DateTime> spentTasks = new Dictionary<Guid, DateTime>();

        private static TaskProgressProvider _instance = null;
        private static TaskProgressProvider _lockCreateInstance = new TaskProgressProvider();

        private TaskProgressProvider() 
        {

        }

        /// <summary>
        /// Double-checked creation, so only the first callers contend for the lock.
        /// </summary>
        public static TaskProgressProvider Instance
        {
            get
            {
                if (_instance == null)
                    lock (_lockCreateInstance) { if (_instance == null) _instance = new TaskProgressProvider(); }

                return _instance;
            }
        }

        void AddTask(TaskProgress task)
        {
            lock (lockTasks)
            {
                // Purging runs only when a new task is added. A duplicate TaskId throws here
                // before the work is queued.
                tasks.Add(task.TaskId, task);
                // Удаляем старые задачи
                foreach (var key in spentTasks.Where(kp => kp.Value < DateTime.Now.AddSeconds(-timeoutSeconds)).Select(kp => kp.Key).ToArray())
                {
                    if (tasks.ContainsKey(key))
                        tasks.Remove(key);
                    if (spentTasks.ContainsKey(key))
                        spentTasks.Remove(key);
                }
            }
        }
        void ToSpentTask(TaskProgress taskProgress)
        {
            lock (lockTasks)
            {
                spentTasks.Add(taskProgress.TaskId, DateTime.Now);
            }
        }

        public void StartWork(TaskProgress progress, Action<TaskProgress> work)
        {
            AddTask(progress);
            // Returns at once; callers follow the task through GetTaskProgress.
            ThreadPool.QueueUserWorkItem(new WaitCallback(state => DoWork(work, progress)));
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
                // The task is marked spent even when the work threw, so failed tasks are purged
                // too.
                ToSpentTask(progress);
                progress.SetCompleted(true);
            }
        }

        public TaskProgress GetTaskProgress(TaskProgressDescriptor descriptor)
        {
            TaskProgress curTask = null;
            // Read under lockTasks; unknown or purged ids return null.
            lock (lockTasks)
                tasks.TryGetValue(descriptor.TaskId, out curTask);
            if (curTask != null)
            {
                if (curTask.IsStateChanged(descriptor))
                    return curTask;
                else
                {
                    // Removing before adding keeps a single handler subscription if an earlier
                    // waiter left one attached.
                    curTask.StateChanged -= taskProgress_StateChanged;
                    curTask.StateChanged += taskProgress_StateChanged;
                    // Monitor.Wait needs the lock on curTask, which the handler also takes before
                    // pulsing. The wait ends on a pulse or after one minute, and the task is
                    // returned either way.
                    lock (curTask)
                        Monitor.Wait(curTask, new TimeSpan(0, 1, 0));
                    curTask.StateChanged -= taskProgress_StateChanged;
                    return curTask;
                }
            }
            return null;
        }

        /// <summary>
        /// Wakes every caller waiting on the task that raised the event.
        /// </summary>
        private void taskProgress_StateChanged(object sender, EventArgs e)
        {
            TaskProgress curTask = sender as TaskProgress;
            if (curTask != null)
            {
                lock (curTask)
                    Monitor.PulseAll(curTask);
            }
        }
    }
}
