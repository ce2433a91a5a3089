/*
 * Synchronous waiting helpers for tasks. They rethrow the first inner exception of an
 * AggregateException with its original stack trace, through ExceptionDispatchInfo, and one checks
 * whether an aggregate holds only cancellations. GetFirstValue builds on
 * GetResultAndExceptionWithCancel to poll a list of tasks and return the first non-null result,
 * cancelling the shared token source once one is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace IxbeDor.Insight.Common
{
    public static class TaskExtensions
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(TaskExtensions));


        public static void WaitAndUnwrapException(this Task task, CancellationToken cancellationToken = default)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            try
            {
                // Cancelling cancellationToken ends only the wait and throws
                // OperationCanceledException directly rather than inside an AggregateException, so
                // it passes through uncaught.
                task.Wait(cancellationToken);
            }
            catch (AggregateException ex)
            {
                // Only the first inner exception is rethrown; any others in the aggregate are
                // dropped.
                var exInfo = ExceptionDispatchInfo.Capture(ex.InnerException);
                exInfo.Throw();
            }
        }


        public static T GetResultAndUnwrapException<T>(this Task<T> task)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            try
            {
                return task.Result;
            }
            catch (AggregateException ex)
            {
                var exInfo = ExceptionDispatchInfo.Capture(ex.InnerException);
                exInfo.Throw();
                // Never reached, because Throw does not return; it exists only because the
                // language requires a return on every path.
                return default;
            }
        }

        //**************************************************************************************
        // Converts AggregateException with TaskCanceledException to TaskCanceledException
        //**************************************************************************************
        public static T GetResultAndExceptionWithCancel<T>(this Task<T> task)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            try
            {
                // A cancelled task makes Result throw an AggregateException whose inner
                // TaskCanceledException the second catch rethrows; a TaskCanceledException thrown
                // directly yields default instead.
                return task.Result;
            }
            // if AggregateException with TaskCanceledException
            catch (TaskCanceledException)
            {
                return default;
            }
            catch (AggregateException ex)
            {
                var exInfo = ExceptionDispatchInfo.Capture(ex.InnerException);
                exInfo.Throw();
                return default;
            }
        }

        public static bool IsOperationCanceledException(this AggregateException ex)
        {
            // Flatten unwraps nested aggregates, so true means every leaf is an
            // OperationCanceledException or a subtype such as TaskCanceledException. A null
            // aggregate gives false.
            return ex?.Flatten().InnerExceptions.All(item => item is OperationCanceledException) ?? false;
        }

        /// <summary>
        /// Wait for all threads complition. Return first not null value.
        /// </summary>
        /// <returns>First not null value</returns>
        public static object GetFirstValue(this List<Task<object>> tasks, CancellationTokenSource cts)
        {
            // Walks the caller's list in place and removes finished tasks from it.
            int taskIndex = 0;
            var taskArray = tasks.ToArray();
            Task.WaitAny(taskArray);

            while (tasks.Count > 0)
            {
                var task = tasks[taskIndex];
                if (task.Status == TaskStatus.RanToCompletion)
                {
                    object taskResult = null;
                    try
                    {
                        taskResult = TaskExtensions.GetResultAndExceptionWithCancel(task);
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn("Cannot get first value from tasks list", ex);
                    }

                    // The property pattern {} matches any non-null result; a result whose read
                    // failed stays null and is treated as empty.
                    if (taskResult is { })
                    {
                        cts.Cancel();
                        return taskResult;
                    }

                    tasks.Remove(task);
                    // Decrementing after Remove offsets the ++taskIndex below, so the element that
                    // moved into this slot is checked next.
                    --taskIndex;
                }

                if (task.Status == TaskStatus.Canceled || task.Status == TaskStatus.Faulted)
                {
                    tasks.Remove(task);
                    --taskIndex;
                }

                ++taskIndex;
                // Past the end, the scan restarts at 0 after blocking until one remaining task
                // finishes. For example, with [A, B] both still running, index 2 > 1 triggers
                // WaitAny over [A, B].
                if (taskIndex > tasks.Count - 1)
                {
                    taskArray = tasks.ToArray();
                    taskIndex = 0;
                    Task.WaitAny(taskArray);
                }
            }

            return null;
        }
    }
}
