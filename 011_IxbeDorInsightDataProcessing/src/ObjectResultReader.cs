/*
 * Gives query readers a common base that produces a ResultTable, times their database work and
 * maps selected SQL expressions to reader columns. Callers use GetValues, which only forwards to
 * the subclass's GetValuesCore. Subclasses time their work with one shared stopwatch; because
 * Start resumes rather than resets, GetQueryExecutionTimeSpan reports the sum of every timed
 * section, not just the last one. RetryContext lets a subclass work on a cloned connection
 * description while retries stay switched off on the source connection until the context is
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
    public abstract class ObjectResultReader
    {
        public const int MaxLoggedResults = 100;

        /// <summary>
        /// The constructor is private, so Create is the only way to build one. Create clones the
        /// connection information and sets IsRetryDisabled on the original. Dispose clears that
        /// flag again, so retries stay disabled on the source for as long as the context is alive.
        /// DbConnection throws NotSupportedException.
        /// </summary>
        protected sealed class RetryContext : IConnectionContext, IDisposable
        {
            private RetryContext(ConnectionInformation sourceConnection, ConnectionInformation connectionInformation, LogWriter log)
            {
                this.SourceConnection = sourceConnection;
                this.Value = connectionInformation;
                this.Log = log;
            }

            private ConnectionInformation SourceConnection { get; }
            public ConnectionInformation Value { get; }
            public IDbConnection DbConnection => throw new NotSupportedException();
            public LogWriter Log { get; }

            public void Dispose()
            {
                // Sets the flag to false even if retries were already disabled before Create was
                // called.
                this.SourceConnection.IsRetryDisabled = false;
            }

            public static RetryContext Create(ConnectionInformation connectionInformation, LogWriter log)
            {
                if (connectionInformation == null)
                {
                    throw new ArgumentNullException(nameof(connectionInformation));
                }

                var retryConnectionInformation = connectionInformation.Clone();
                var result = new RetryContext(connectionInformation, retryConnectionInformation, log);
                connectionInformation.IsRetryDisabled = true;
                return result;
            }
        }

        protected ObjectResultReader(IServiceProvider services, LogWriter log = null)
        {
            this.Services = services;
            this.Log = log;
        }

        private Stopwatch QueryExecutionStopwatch { get; } = new Stopwatch();

        public IServiceProvider Services { get; }
        public LogWriter Log { get; }

        protected void StartQueryExecution()
        {
            this.QueryExecutionStopwatch.Start();
        }

        protected void StopQueryExecution()
        {
            this.QueryExecutionStopwatch.Stop();
        }

        /// <summary>
        /// Starts the stopwatch and returns a DisposableValue built from StopQueryExecution, so the
        /// matching stop travels with the start.
        /// </summary>
        protected DisposableValue UseQueryExecution()
        {
            this.StartQueryExecution();
            return new DisposableValue(this.StopQueryExecution);
        }

        public TimeSpan GetQueryExecutionTimeSpan()
        {
            return this.QueryExecutionStopwatch.Elapsed;
        }

        public ResultTable GetValues(ReaderParameters parameters, Project project, out int totalRows)
        {
            return this.GetValuesCore(parameters, project, out totalRows);
        }

        protected abstract ResultTable GetValuesCore(ReaderParameters parameters, Project project, out int totalRows);

        /// <summary>
        /// The returned accessor captures the reader, so each call reads from whichever row the
        /// reader is on at that moment. It returns null for a null expression or for one that is
        /// not in the select list.
        /// </summary>
        protected static Func<ITypedExpression<ISqlExpression>, object> CreateIndexAccessor(IDataRecord reader, SqlSelect select)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }
            if (select == null)
            {
                throw new ArgumentNullException(nameof(select));
            }

            // The indexed Select overload pairs each column with its position; for columns [a, b]
            // the map is a→0, b→1. ToDictionary throws if the same expression appears twice.
            var indexes = select.Columns
                .Select<ISqlExpression, KeyValuePair<ISqlExpression, Int32>>(Pair.Create<ISqlExpression, Int32>)
                .ToDictionary(pair => pair.Key, pair => pair.Value);

            return expression =>
            {
                if (expression == null)
                {
                    return null;
                }
                Int32 index;
                if (!indexes.TryGetValue(expression.Expression, out index))
                {
                    return null;
                }
                // The ordinal found above is read, and the value is converted according to the
                // expression's own type kind.
                return Common.TypeUtils.TypedReader.GetTypedNullableValue(reader, index, expression.Type.Kind);
            };
        }
    }
}
