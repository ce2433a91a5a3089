using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using Ixbedor.Insight.Node.Model;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;


namespace Ixbedor.Insight.Node.Services
{
    /// <summary>
    ///   Executes object queries to generate rows of data.
    /// </summary>
    internal static class ObjectQueryExecutor
    {
        /// <summary>
        ///   Reads a sequence of rows using the specified <see cref="IObjectAccessor{TModel}"/> from the data source.
        /// </summary>
        /// <typeparam name="TModel">The type of the rows to read.</typeparam>
        /// <param name="accessor">The object that handles property conversion into database type.</param>
        /// <param name="source">The source information.</param>
        /// <param name="query">The query to execute.</param>
        /// <param name="parameters">The parameters that are included in query.</param>
        /// <param name="log">The log to write messages.</param>
        /// <param name="cancellationToken">The token that helps to cancell the execution.</param>
        /// <returns>The sequence of rows.</returns>
        public static IEnumerable<TModel> ReadRows<TModel>(
            this IObjectAccessor<TModel> accessor, SourceId source,
            ISqlQuery query, IEnumerable<SqlParam>? parameters = null,
            LogWriter? log = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (query == null) throw new ArgumentNullException(nameof(query));
            // Arguments are checked here, outside the iterator, so bad input throws right away
            // instead of on first enumeration.
            return ReadRowsIterator(accessor, source, query, parameters, log, cancellationToken);
        }

        /// <param name="accessor">The object that handles property conversion into database type.</param>
        /// <param name="source">The source information.</param>
        /// <param name="query">The query to execute.</param>
        /// <param name="parameters">The parameters that are included in query.</param>
        /// <param name="log">The log to write messages.</param>
        /// <param name="cancellationToken">The token that helps to cancell the execution.</param>
        static IEnumerable<TModel> ReadRowsIterator<TModel>(
            IObjectAccessor<TModel> accessor, SourceId source, 
            ISqlQuery query, IEnumerable<SqlParam>? parameters = null, 
            LogWriter? log = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            string? message;

            // The label is built only when info logging is on; otherwise it stays null and the
            // row-count logging gets no message.
            if (log.IsInfoEnabled())
            {
                var key = ModelMetadata.Instance(typeof(TModel)).ObjectPlanKey;
                message = $"\"{key}\" - {nameof(ObjectQueryExecutor)}::{nameof(ReadRows)}<{typeof(TModel).Name}>";
                log.PrintQuery(query, source.DeployInformation(), message);
            }
            else
                message = null;

            // A token already cancelled ends the sequence empty without opening a reader.
            if (cancellationToken.IsCancellationRequested)
                yield break;
            
            var info = source.DeployInformation();
            // The reader stays open while the caller enumerates and is disposed when enumeration
            // finishes or the enumerator is disposed early.
            using (var reader = SQLQueryExecutor.ExecuteReader(info, query, parameters, cancellationToken))
            {
                // Cancellation is also checked while streaming, so a cancel during reading stops
                // the sequence partway and closes the reader.
                var records = SQLQueryExecutor.AsEnumerable(reader)
                    .WithLogging(log, 100000, prolog: message,
                        format: (record, index) => $"::#{index:N0} rows read.")
                    .WithCancellation(cancellationToken);
                
                foreach (var record in records)
                    yield return accessor.ReadRow(record);
            }
        }
    }
}
