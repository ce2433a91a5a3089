using System;
using IxbeDor.Insight.DataDefs.Adapter;

namespace IxbeDor.Insight.DashboardServer
{
    /// <summary>
    /// The data load run as a whole: writes its status to the server log.
    /// </summary>
    public static class DataLoad
    {
        /// <summary>
        /// Logs the run's status with the time it took; a failed run is logged as an error with its
        /// exception.
        /// </summary>
        public static void WriteStatus(JobSettings settings, EDataLoadStatus status, TimeSpan elapsed, Exception exception = null)
        {
            var level = status == EDataLoadStatus.Failed ? EMessageLevel.Error : EMessageLevel.Info;
            ServerLoggerWrap.AddToLog(level, $"Data load {status} after {elapsed}: {settings}", exception);
        }
    }
}
