/*
 * Two helpers live here: a set wrapper that answers set queries by forwarding them to the ISet<T>
 * it was built with and throws on every ISet<T> mutation, and extension methods that run a
 * delegate with retries through an IRetryExecution. The convenience Retry and RetryAsync overloads
 * only adapt their delegate and hand it to one of two core loops, the Func<TTransaction, T>
 * versions. Each core loop works out a retry count and interval, then repeats these steps per
 * attempt: begin a transaction when a connection is given, run the delegate, pass filtered
 * failures to HandleException, end the transaction, and wait before the next try. The last failed
 * attempt rethrows.
 */
#pragma warning disable 1591

using System.Collections.Generic;

namespace IxbeDor.Insight.Common
{
    [global::System.Serializable]
    public class ReadOnlySet<T> : ReadOnlyCollection2<T>, ISet<T>, ICollection<T>, IEnumerable<T>, System.Collections.IEnumerable
    {
        [global::System.Diagnostics.DebuggerStepThrough]
        public ReadOnlySet(ISet<T> items) : 
                base(items)
        {
        }
        /// <summary>
        /// Views the base collection's Items as an ISet&lt;T&gt;; the cast relies on the
        /// constructor having handed the base an ISet&lt;T&gt;.
        /// </summary>
        protected ISet<T> Items
        {
            get
            {
                return ((ISet<T>)(base.Items));
            }
        }
        /// <summary>
        /// Each query is answered by the wrapped set itself, so its comparer and semantics apply
        /// unchanged.
        /// </summary>
        public bool IsProperSubsetOf(IEnumerable<T> other)
        {
            return Items.IsProperSubsetOf(other);
        }
        public bool IsProperSupersetOf(IEnumerable<T> other)
        {
            return Items.IsProperSupersetOf(other);
        }
        public bool IsSubsetOf(IEnumerable<T> other)
        {
            return Items.IsSubsetOf(other);
        }
        public bool IsSupersetOf(IEnumerable<T> other)
        {
            return Items.IsSupersetOf(other);
        }
        public bool Overlaps(IEnumerable<T> other)
        {
            return Items.Overlaps(other);
        }
        public bool SetEquals(IEnumerable<T> other)
        {
            return Items.SetEquals(other);
        }
        /// <summary>
        /// Mutators are implemented explicitly, so they are reachable only through an ISet&lt;T&gt;
        /// reference, and each one throws whatever CreateReadOnlyException builds instead of
        /// changing the set.
        /// </summary>
        bool ISet<T>.Add(T item)
        {
            throw CreateReadOnlyException();
        }
        void ISet<T>.ExceptWith(IEnumerable<T> other)
        {
            throw CreateReadOnlyException();
        }
        void ISet<T>.IntersectWith(IEnumerable<T> other)
        {
            throw CreateReadOnlyException();
        }
        void ISet<T>.SymmetricExceptWith(IEnumerable<T> other)
        {
            throw CreateReadOnlyException();
        }
        void ISet<T>.UnionWith(IEnumerable<T> other)
        {
            throw CreateReadOnlyException();
        }
    }
    public static class RetryExecution
    {
        /// <summary>
        /// Passes a default connection, so the core loop never begins a transaction, and the
        /// transaction argument is ignored.
        /// </summary>
        public static void Retry<TConnection, TTransaction>(this IRetryExecution<TConnection, TTransaction> execution, System.Action execute, System.Action<System.Exception> onError = null)
        {
            if (execute == null)
            {
                throw new System.ArgumentNullException("execute");
            }
            execution.Retry<TConnection, TTransaction>(delegate (TTransaction transaction)
            {
                execute();
            }, default(TConnection), onError);
        }
        /// <summary>
        /// Wraps the action in a function returning a dummy 0 so void work shares the single
        /// value-returning retry loop.
        /// </summary>
        public static void Retry<TConnection, TTransaction>(this IRetryExecution<TConnection, TTransaction> execution, System.Action<TTransaction> execute, TConnection connection = default(TConnection), System.Action<System.Exception> onError = null)
        {
            if (execute == null)
            {
                throw new System.ArgumentNullException("execute");
            }
            execution.Retry<int, TConnection, TTransaction>(delegate (TTransaction transaction)
            {
                execute(transaction);
                return 0;
            }, connection, onError);
        }
        /// <summary>
        /// Offers no error callback; null is passed, so failures reach only HandleException.
        /// </summary>
        public static T Retry<T, TConnection, TTransaction>(this IRetryExecution<TConnection, TTransaction> execution, System.Func<T> execute)
        {
            if (execute == null)
            {
                throw new System.ArgumentNullException("execute");
            }
            return execution.Retry<T, TConnection, TTransaction>(delegate (TTransaction transaction)
            {
                return execute();
            }, default(TConnection), null);
        }
        public static T Retry<T, TConnection, TTransaction>(this IRetryExecution<TConnection, TTransaction> execution, System.Func<TTransaction, T> execute, TConnection connection = default(TConnection), System.Action<System.Exception> onError = null)
        {
            if (execution == null)
            {
                throw new System.ArgumentNullException("execution");
            }
            if (execute == null)
            {
                throw new System.ArgumentNullException("execute");
            }
            // A RetryCount of at least 1 is used as is, and the interval stays 0. Otherwise the
            // settings supply both values; for example, TriesCount "3" and TimeBetweenTries "500"
            // give retryCount 3 and interval 500. With no TriesCount setting there is exactly one
            // attempt.
            var retryCount = execution.RetryCount;
            var interval = 0;
            if (retryCount < 1)
            {
                var manager = GlobalServiceProvider.GetService<ISettingsManager>();
                var setting = manager.GetSetting("Insight.TriesCount");
                if (!string.IsNullOrEmpty(setting))
                {
                    retryCount = int.Parse(setting);
                    interval = int.Parse(manager.GetSetting("Insight.TimeBetweenTries"));
                }
                else
                {
                    retryCount = 1;
                }
            }
            // The try index is 1-based. With retryCount 3, tries 1 and 2 fail and wait, and try 3
            // rethrows. A retryCount of 0 or below from settings still allows one attempt, because
            // 1 >= retryCount on the first failure.
            var tryIndex = 1;
            while (true)
            {
                // Each attempt gets a fresh transaction, but only when a connection was supplied;
                // otherwise the delegate receives default(TTransaction).
                var transaction = connection != null ? execution.BeginTransaction(connection) : default(TTransaction);
                try
                {
                    return execute(transaction);
                }
                catch (System.Exception ex) when (execution.FilterException(ex))
                {
                    // Only exceptions accepted by FilterException get here; any other exception
                    // propagates at once with no retry. The callback sees every filtered failure,
                    // including the last, before HandleException.
                    onError?.Invoke(ex);
                    execution.HandleException(ex, tryIndex);
                    if (tryIndex >= retryCount)
                    {
                        // A bare throw rethrows the original exception with its stack trace
                        // intact.
                        throw;
                    }
                }
                finally
                {
                    // Runs after every attempt, whether it succeeded, failed or was retried, so a
                    // transaction is ended before the delay and before the next one begins.
                    if (connection != null && transaction != null)
                    {
                        execution.EndTransaction(transaction);
                    }
                }
                // This point is reached only after a filtered failure that was not the last. The
                // wait comes from GetRetryInterval using the current try index and the interval,
                // and Thread.Sleep blocks the calling thread.
                var timeout = execution.GetRetryInterval(tryIndex, interval);
                System.Threading.Thread.Sleep(timeout);
                tryIndex++;
            }
        }
        /// <summary>
        /// Asynchronous form of the connectionless action overload, adapted into the
        /// transaction-taking version with a default connection.
        /// </summary>
        public static System.Threading.Tasks.Task RetryAsync<TConnection, TTransaction>(this IRetryExecution<TConnection, TTransaction> execution, System.Func<System.Threading.Tasks.Task> execute, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            if (execute == null)
            {
                throw new System.ArgumentNullException("execute");
            }
            return execution.RetryAsync<TConnection, TTransaction>(delegate (TTransaction transaction)
            {
                return execute();
            }, default(TConnection), cancellationToken);
        }
        public static System.Threading.Tasks.Task RetryAsync<TConnection, TTransaction>(this IRetryExecution<TConnection, TTransaction> execution, System.Func<TTransaction, System.Threading.Tasks.Task> execute, TConnection connection = default(TConnection), System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            if (execute == null)
            {
                throw new System.ArgumentNullException("execute");
            }
            // The async lambda awaits the work and returns a dummy 0, so task-only work can use
            // the value-returning async loop.
            return execution.RetryAsync<int, TConnection, TTransaction>(async (TTransaction transaction) =>
            {
                await execute(transaction).ConfigureAwait(false);
                return 0;
            }, connection, cancellationToken);
        }
        public static System.Threading.Tasks.Task<T> RetryAsync<T, TConnection, TTransaction>(this IRetryExecution<TConnection, TTransaction> execution, System.Func<System.Threading.Tasks.Task<T>> execute, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            if (execute == null)
            {
                throw new System.ArgumentNullException("execute");
            }
            return execution.RetryAsync<T, TConnection, TTransaction>(delegate (TTransaction transaction)
            {
                return execute();
            }, default(TConnection), cancellationToken);
        }
        /// <summary>
        /// Mirrors the synchronous core loop with two differences: there is no error callback, and
        /// the cancellation token reaches only BeginTransactionAsync and the delay, not the
        /// delegate itself.
        /// </summary>
        public static async System.Threading.Tasks.Task<T> RetryAsync<T, TConnection, TTransaction>(this IRetryExecution<TConnection, TTransaction> execution, System.Func<TTransaction, System.Threading.Tasks.Task<T>> execute, TConnection connection = default(TConnection), System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            if (execution == null)
            {
                throw new System.ArgumentNullException("execution");
            }
            if (execute == null)
            {
                throw new System.ArgumentNullException("execute");
            }
            var retryCount = execution.RetryCount;
            var interval = 0;
            if (retryCount < 1)
            {
                var manager = GlobalServiceProvider.GetService<ISettingsManager>();
                var setting = manager.GetSetting("Insight.TriesCount");
                if (!string.IsNullOrEmpty(setting))
                {
                    retryCount = int.Parse(setting);
                    interval = int.Parse(manager.GetSetting("Insight.TimeBetweenTries"));
                }
                else
                {
                    retryCount = 1;
                }
            }
            var tryIndex = 1;
            while (true)
            {
                // The transaction is begun asynchronously with the token, so cancellation can stop
                // an attempt before it runs.
                var transaction = connection != null ? await execution.BeginTransactionAsync(connection, cancellationToken).ConfigureAwait(false) : default(TTransaction);
                try
                {
                    return await execute(transaction).ConfigureAwait(false);
                }
                catch (System.Exception ex) when (execution.FilterException(ex))
                {
                    // Failures are reported only through HandleException here, since this loop
                    // takes no onError callback.
                    execution.HandleException(ex, tryIndex);
                    if (tryIndex >= retryCount)
                    {
                        throw;
                    }
                }
                finally
                {
                    if (connection != null && transaction != null)
                    {
                        // Ending the transaction stays synchronous even in the async loop.
                        execution.EndTransaction(transaction);
                    }
                }
                var timeout = execution.GetRetryInterval(tryIndex, interval);
                // Cancelling the token during this wait ends the loop with a cancellation
                // exception instead of another attempt.
                await System.Threading.Tasks.Task.Delay(timeout, cancellationToken).ConfigureAwait(false);
                tryIndex++;
            }
        }
    }
}
#pragma warning restore 1591
