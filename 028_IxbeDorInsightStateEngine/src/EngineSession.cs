/*
 * Runs one batch's background database saver: the constructor builds a DBItemsSaver from engine
 * settings, Initialize starts a named thread on its main function, and Dispose or Close clears the
 * saver's Run flag and waits for that thread to end.
 */
using System;
using System.Threading;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.Storage;

namespace IxbeDor.Insight.StateEngine
{
    public class EngineSession : IDisposable
    {
        private readonly Guid _batchId;
        private readonly object _syncState = new object();

        private Thread _kpiSaverThread;

        private readonly DBItemsSaver _saver;

        public EngineSession(SolutionConfiguration configuration, Guid batchId)
        {
            _batchId = batchId;

            // The save period is configured in seconds but passed in milliseconds, so 5 becomes
            // 5000.
            _saver = new DBItemsSaver(configuration.Engine.DBItemsSavePeriodInSeconds * 1000, configuration.Engine.RowsCountLimit);

            // Static, so this limit applies process-wide, not only to this session.
            SQLQueryExecutor.QueryExecutionTimeLimitInSeconds = configuration.Engine.QueryExecutionTimeLimitInSeconds;
        }

        public void Dispose()
        {
            lock (_syncState)
            {
                // Returning here makes Dispose before Initialize, or a second Dispose, do nothing.
                if (_kpiSaverThread == null)
                {
                    return;
                }

                _saver.Run = false;
                _kpiSaverThread.Join();
                _kpiSaverThread = null;
            }
        }

        public DBItemsSaver Saver => _saver;

        public void Initialize()
        {
            _kpiSaverThread = new Thread(_saver.ThreadMainFunction)
            {
                Name = $"{_batchId}_Saver"
            };
            _kpiSaverThread.Start();
        }

        public void Close()
        {
            Dispose();
        }
    }
}
