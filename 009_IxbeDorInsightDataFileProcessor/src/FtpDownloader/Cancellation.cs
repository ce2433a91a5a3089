/*
 * Cancel sets the IsCancelled flag and signals a manual-reset event, so callers can either poll
 * the flag or wait on CancelWaitHandle alongside other handles.
 */
using System;
using System.Threading;

namespace IxbeDor.Insight.DataFileProcessor.FtpDownloader
{
    public class Cancellation : ICancellable, IDisposable
    {
        public readonly ManualResetEvent Event = new ManualResetEvent(false);

        public void Cancel()
        {
            IsCancelled = true;
            Event.Set();
        }

        public bool IsCancelled { get; set; }

        public WaitHandle CancelWaitHandle => Event;

        public void Dispose()
        {
            Event.Close();
        }
    }
}
