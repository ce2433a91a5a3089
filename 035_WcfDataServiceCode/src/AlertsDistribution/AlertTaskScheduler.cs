/*
 * Runs queued tasks on a fixed pool of background threads, sized from the NumberOfAlertThreads
 * setting. QueueTask adds each task to a blocking collection, and every worker thread loops over
 * that collection's consuming enumerable, executing tasks as they arrive. Dispose completes
 * adding, waits for every worker to drain the queue and exit, and then disposes the collection.
 * After that, queueing, listing or inlining a task throws ObjectDisposedException.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WcfDataService.Code.AlertsDistribution
{
    internal sealed class AlertTaskScheduler: TaskScheduler, IDisposable
    {
        public AlertTaskScheduler()
        {
            int concurrencyLevel = Properties.Settings.Default.NumberOfAlertThreads;
            // A setting below 1 is rejected, because with zero workers queued tasks would never
            // run.
            if (concurrencyLevel < 1) throw new ArgumentOutOfRangeException("concurrencyLevel");
            Tasks = new BlockingCollection<Task>();
            Threads = new List<Thread>(concurrencyLevel);

            ThreadStart threadStart = ExecuteTasks;
            for (int i = 0; i < concurrencyLevel; i++)
            {
                var thread = new Thread(threadStart) { IsBackground = true };
                Threads.Add(thread);
                thread.Start();
            }
        }

        private BlockingCollection<Task> Tasks { get; set; }

        private IList<Thread> Threads { get; set; }

        private bool IsDisposed { get; set; }

        public override int MaximumConcurrencyLevel
        {
            get { return Threads.Count; }
        }

        private void VerifyNotDisposed()
        {
            if (IsDisposed) throw new ObjectDisposedException("AlertTaskScheduler");
        }

        private void ExecuteTasks()
        {
            try
            {
                // Blocks while the queue is empty. It ends only after CompleteAdding has been
                // called and every remaining task has been taken.
                foreach (var task in Tasks.GetConsumingEnumerable())
                {
                    TryExecuteTask(task);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        protected override void QueueTask(Task task)
        {
            VerifyNotDisposed();
            Tasks.Add(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            VerifyNotDisposed();
            return Tasks.ToArray();
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            VerifyNotDisposed();
            // Runs the task on the calling thread. A task that is already queued may also be taken
            // by a worker, and TryExecuteTask returns false for whichever of the two loses.
            return TryExecuteTask(task);
        }

        public void Dispose()
        {
            if (!IsDisposed)
            {
                // This has to come before the joins. Without it, the workers stay blocked in the
                // consuming loop and Join never returns.
                Tasks.CompleteAdding();
                foreach (var thread in Threads)
                {
                    thread.Join();
                }
                Threads.Clear();
                Tasks.Dispose();
                IsDisposed = true;
            }
        }
    }
}
