/*
 * Retry hooks around a connection: begin a transaction (sync, or async with cancellation), end it,
 * filter and handle exceptions per try index, and give the retry interval. Because TConnection is
 * contravariant, an implementation for a base connection type also serves derived types.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace IxbeDor.Insight.Common
{
    public interface IRetryExecution<in TConnection, TTransaction>
    {
        int RetryCount { get; }

        TTransaction BeginTransaction( TConnection connection );
        Task<TTransaction> BeginTransactionAsync( TConnection connection, CancellationToken cancellationToken = default );
        void EndTransaction( TTransaction transaction );
        bool FilterException( Exception exception );
        void HandleException( Exception exception, int tryIndex );
        TimeSpan GetRetryInterval( int tryIndex, int defaultValue = 0 );
    }
}
