/*
 * Gathers everything needed to answer a metric request against one connection: the main query, the
 * others and totals queries, the subtotal and sub-aggregation query lists, a drill-down filter
 * result, the process value tables, the result list, the translation table results and a geo-shape
 * query. The constructor requires a connection and starts every list and the dictionary empty.
 * Every other property stays null until code in the same assembly assigns it through the internal
 * setters.
 */
namespace IxbeDor.Insight.DataProcessing
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.DBCore;
    using IxbeDor.Insight.DataProcessing.Processes;

    internal sealed class MetricQueries
    {
        [DebuggerStepThrough]
        public MetricQueries(ConnectionInformation connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            ConnectionInformation = connection;
            // Starting the lists and the dictionary empty instead of null lets readers enumerate
            // them before anything has been assigned.
            SubTotals = Sequence.EmptyReadOnlyList<MetricMultiQuery>();
            SubAggregations = Sequence.EmptyReadOnlyList<MetricMultiQuery>();
            Results = Sequence.EmptyReadOnlyList<MetricResult>();
            TranslationTableResults = ReadOnlyOrderedDictionary<TranslationOptions, TranslationTableResult>.Empty;
        }

        public ConnectionInformation ConnectionInformation { get; }

        public MetricMultiQuery Query { get; internal set; }

        public MetricMultiQuery Others { get; internal set; }

        public MetricMultiQuery Totals { get; internal set; }

        public ReadOnlyCollection<MetricMultiQuery> SubTotals { get; internal set; }

        public ReadOnlyCollection<MetricMultiQuery> SubAggregations { get; internal set; }

        public MetricResult DrillDownFilterResult { get; internal set; }

        public ProcessValueTables ProcessValueTables { get; internal set; }

        public ReadOnlyCollection<MetricResult> Results { get; internal set; }

        public ReadOnlyOrderedDictionary<TranslationOptions, TranslationTableResult> TranslationTableResults { get; internal set; }

        public GeoShapeQuery GeoShapeQuery { get; internal set; }
    }
}
