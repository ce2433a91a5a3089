using System;
using System.Threading;

namespace WcfDataService.Code
{
    /// <summary>
    /// Runs work on a single-threaded-apartment thread (ServiceProvider.ExecuteInStaApartment) and
    /// waits for it; the token cancels the wait.
    /// </summary>
    public interface IStaThreadExecutor
    {
        void Execute(Action method, CancellationToken cancellationToken);

        T Execute<T>(Func<T> method, CancellationToken cancellationToken);
    }
}
