/*
 * Stands in as a log storage that supports none of its operations. Each of the three methods
 * throws NotSupportedException, so a caller reaching it through ILogStorage, such as LogProvider,
 * gets that exception when it asks to read, remove or flush logs. GetLogs looks up the log4net
 * repository and its appenders before throwing, but returns nothing.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DataService;
using log4net;
using log4net.Core;
using log4net.Layout;
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataService.Code
{
    public class FileLogStorage : ILogStorage
    {
        public List<LogReaderResult> GetLogs(List<ELogFilesType> logfiles, Common.TypeUtils.DateTimeInterval interval, string tenantId)
        {
            var repos = LogManager.GetRepository();
            var appenders = repos.GetAppenders();
            throw new NotSupportedException();
        }

        public void RemoveLogs(List<ELogFilesType> logfiles, Common.TypeUtils.DateTimeInterval interval)
        {
            throw new NotSupportedException();
        }

        public void FlushBuffers()
        {
            throw new NotSupportedException();
        }
    }
}
