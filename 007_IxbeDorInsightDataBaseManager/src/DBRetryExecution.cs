/*
 * Base for retry policies whose settings come from a ConnectionInformation. Subclasses supply the
 * begin and end transaction steps, while this class decides the number of tries, which exceptions
 * earn another try and the wait between tries.
 */
using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager
{
    public abstract class DbRetryExecution<TConnection, TTransaction> : IRetryExecution<TConnection, TTransaction>
    {
        public abstract TTransaction BeginTransaction(TConnection connection);

        public abstract Task<TTransaction> BeginTransactionAsync(TConnection connection,
            CancellationToken cancellationToken = new CancellationToken());

        public abstract void EndTransaction(TTransaction transaction);

        protected DbRetryExecution(ConnectionInformation connectionInformation,
            IsolationLevel isolationLevel = IsolationLevel.Unspecified)
        {
            // Null is rejected because every retry setting and ToString read from this object.
            ConnectionInformation = connectionInformation ??
                                    throw new ArgumentNullException(nameof(connectionInformation));
            IsolationLevel = isolationLevel;
        }

        protected ConnectionInformation ConnectionInformation { get; }

        protected IsolationLevel IsolationLevel { get; }

        public override string ToString()
        {
            return ConnectionInformation.ToString();
        }

        /// <summary>
        /// With retry disabled the count is 1, meaning a single attempt.
        /// </summary>
        public virtual int RetryCount => ConnectionInformation.IsRetryDisabled ? 1 : ConnectionInformation.TriesCount;

        public virtual bool FilterException(Exception exception)
        {
            // Only deadlock or transient errors, as ConnectionManager classifies them, are
            // retried, and none are retried when retry is disabled.
            return (ConnectionManager.IsDeadLockException(exception, ConnectionInformation) ||
                    ConnectionManager.IsTransientException(exception, ConnectionInformation)) &&
                   !ConnectionInformation.IsRetryDisabled;
        }

        public virtual void HandleException(Exception exception, int tryIndex)
        {
        }

        public virtual TimeSpan GetRetryInterval(int tryIndex, int defaultValue = 0)
        {
            // The interval is in whole seconds. A defaultValue of 0 falls back to
            // TimeBetweenTries, so a TimeBetweenTries of 3 gives 3 seconds, while a defaultValue
            // of 5 gives 5 seconds.
            return new TimeSpan(0, 0, defaultValue == 0 ? ConnectionInformation.TimeBetweenTries : defaultValue);
        }
    }
}
