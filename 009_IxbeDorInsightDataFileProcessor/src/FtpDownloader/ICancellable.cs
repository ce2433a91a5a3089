/*
 * Exposes cancellation state both as a flag and as a waitable handle.
 */
namespace IxbeDor.Insight.DataFileProcessor.FtpDownloader
{
  public interface ICancellable
  {
    bool IsCancelled { get; }

    System.Threading.WaitHandle CancelWaitHandle { get; }
  }
}
