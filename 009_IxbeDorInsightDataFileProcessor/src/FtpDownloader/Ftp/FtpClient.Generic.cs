/*
 * Common base for the Rebex-backed clients that turns a Begin/End download into a blocking call
 * that cancellation can interrupt. Download starts the transfer and then waits on both the
 * cancellation handle and the transfer's own handle. If cancellation is signalled first, it aborts
 * through the subclass and throws. Subclasses supply the Begin/End pair, the command-sent event
 * hooks and the abort call, and the wrapped session is released by Dispose.
 */
using System;
using System.IO;
using System.Threading;
using IxbeDor.Insight.DataFileProcessor.FtpDownloader.Common;
using Rebex.Net;

namespace IxbeDor.Insight.DataFileProcessor.FtpDownloader.Ftp
{
    public abstract class FtpClient<TClient, TClientException> : FtpClient where TClient : NetworkSession, IDisposable where TClientException : Exception
    {
        protected readonly TClient Client;
        protected DataAccessManager DataAccessManager;

        protected FtpClient(TClient client, DownloadTask task, ICancellable cancellable, DataAccessManager dataAccessManager) : base(task, cancellable)
        {
            Client = client;
            this.DataAccessManager = dataAccessManager;
        }

        #region Implementation of Async methods with Cancel

        /// <summary>
        /// Stores the End result in a captured local, so the void overload also serves
        /// value-returning operations.
        /// </summary>
        private TResult DoAsync<TResult>(Func<IAsyncResult> begin, Func<IAsyncResult, TResult> end)
        {
            var result = default(TResult);
            DoAsync(begin, ar=> { result = end(ar); });
            return result;
        }

        private void DoAsync(Func<IAsyncResult> begin, Action<IAsyncResult> end)
        {
            Action<IAsyncResult> cancel = asyncResult=> Abort();
            var ar = begin();
            Delegate handler = null;
            // Runs on the next command the session sends: it aborts if cancellation is already
            // set, then unsubscribes itself, so it acts at most once.
            handler = AddHandler(command =>
            {
                if (IsCancelled)
                    cancel(ar);

                RemoveHandler(handler);
            });

            try
            {
                // Index 0 is the cancellation handle and index 1 is the transfer; with no timeout,
                // WaitAny blocks until one of them is signalled.
                var index = WaitHandle.WaitAny(new[] {CancelWaitHandle, ar.AsyncWaitHandle});
                if (index == WaitHandle.WaitTimeout)
                {
                    cancel(ar);
                    throw new TimeoutException();
                }

                if (index == 0)
                {
                    // Aborts the session first, then throws if the cancellable reports it is
                    // cancelled.
                    cancel(ar);
                    this.ThrowIfCancelled();
                }

                // End runs only after the transfer handle has signalled, and it completes the
                // operation and returns its result.
                end(ar);
            }
            finally
            {
                // The handler is removed even when the wait or End throws.
                RemoveHandler(handler);
            }
        }

        #endregion

        #region Implementation

        protected abstract IAsyncResult BeginDownload(string fileName, Stream output);
        protected abstract long EndDownload(IAsyncResult asyncResult);

        protected abstract Delegate AddHandler(Action<string> action);
        protected abstract void RemoveHandler(Delegate handler);
        protected abstract void Abort();
        protected abstract bool IsAborted(TClientException ex);

        #endregion

        public override void Dispose()
        {
            Client?.Dispose();
        }

        public override long Download(string name, Stream output)
        {
            return DoAsync(()=> BeginDownload(name, output), EndDownload);
        }
    }
}
