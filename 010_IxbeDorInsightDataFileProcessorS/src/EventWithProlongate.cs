/*
 * Makes a wait end when Set is called, or when a full timeout passes with no Prolongate call in
 * between. Each Prolongate call wakes the waiter, which then starts the full timeout again.
 * WaitAsync runs the blocking wait on a thread-pool thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace IxbeDor.Insight.DataFileProcessor.Service
{
   public class EventWithProlongate
   {
      private readonly AutoResetEvent wait = new AutoResetEvent(false);
      private readonly AutoResetEvent prolongate = new AutoResetEvent(false);

      public bool WaitOne(TimeSpan timeout)
      {
         WaitHandle[] waitHandles = new WaitHandle[] { wait, prolongate };

         int index;
         do
         {
            // If both events are signalled, WaitAny returns the lower index, so Set wins. Index 1
            // restarts the wait with the full timeout: a 60 s timeout prolonged at 50 s runs until
            // 110 s.
            index = WaitHandle.WaitAny(waitHandles, timeout);

         }while (index == 1);
         // True only when Set ended the wait.
         return index != WaitHandle.WaitTimeout;
      }

      public Task<bool> WaitAsync(TimeSpan? timeout = null)
      {
         TimeSpan timeoutSpan = timeout ?? Timeout.InfiniteTimeSpan;
         TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
         
         // A Set made before this thread starts waiting is kept by the auto-reset event, so it is
         // not lost.
         Task.Run(() => tcs.TrySetResult(WaitOne(timeoutSpan)));

         return tcs.Task;
      }

      public void Prolongate()
      {
         prolongate.Set();
      }

      public void Set()
      {
         wait.Set();
      }
   }
}
