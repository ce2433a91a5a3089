/*
 * Declares a log store that reads, per tenant, the logs of chosen log file types within a time
 * interval, removes logs, and flushes buffers.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataService.Code
{
    public interface ILogStorage
    {
        List<LogReaderResult> GetLogs(List<ELogFilesType> logfiles, DateTimeInterval interval, string tenantId);
        /// <summary>
        /// Unlike GetLogs, removal takes no tenant id, only file types and an interval.
        /// </summary>
        void RemoveLogs(List<ELogFilesType> logfiles, DateTimeInterval interval);
        void FlushBuffers();
    }
}
