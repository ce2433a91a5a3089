/*
 * Carries a composed metric select together with the column maps that describe it: results,
 * weights, drill-downs, translations and sub-aggregations. The constructor requires a select and a
 * source column set and fills every optional part with a default. Column lookups come from
 * Columns, not from Source. Wrap rebuilds the object around a new select and source and keeps the
 * time intervals, result types, drill-downs and single-query data.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DBCore.SqlLayer;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataProcessing
{
    internal sealed class MetricMultiQuery : IMetricQuerySource, IQuerySource<SqlSelect>
    {
        public MetricMultiQuery(
            SqlSelect select,
            QueryColumns source,
            QueryColumns columns = null,
            IEnumerable<KeyValuePair<ColumnAggregation, DateTimeInterval>> timeIntervals = null,
            IEnumerable<KeyValuePair<ColumnAggregation, MetadataType>> originalResultTypes = null,
            IEnumerable<ColumnDrillDown> requestedDrillDowns = null,
            IEnumerable<string> singleQueryDimensions = null,
            MetricObjectMetadata singleQueryMetadata = null,
            IEnumerable<IQueryResult<ISqlQuery>> queries = null)
        {
            if (select is null) throw new System.ArgumentNullException(nameof(select));
            if (source is null) throw new System.ArgumentNullException(nameof(source));

            // External always starts as the empty source, including after Wrap; only its internal
            // setter can change it later.
            External = ExternalQuerySource.Empty;

            Select = select;
            Source = source;
            // With no columns given, Columns is Source.ShadowCopy().
            Columns = columns ?? Source.ShadowCopy();

            TimeIntervals = timeIntervals.ToReadOnlyDictionary();
            OriginalResultTypes = originalResultTypes.ToReadOnlyDictionary();

            // A null drill-down list becomes a new empty list, which callers may add to because
            // the property is an IList.
            RequestedDrillDowns = requestedDrillDowns?.ToList() ?? new List<ColumnDrillDown>();

            SingleQueryDimensions = singleQueryDimensions.ToReadOnlyHashSet();
            SingleQueryMetadata = singleQueryMetadata;

            Queries = queries.ToReadOnlyList();
        }

        public SqlSelect Select { get; }

        public QueryColumns Source { get; }
        public QueryColumns Columns { get; }

        public ReadOnlyDictionary<ColumnAggregation, DateTimeInterval> TimeIntervals { get; }
        public ReadOnlyDictionary<ColumnAggregation, MetadataType> OriginalResultTypes { get; }

        public IList<ColumnDrillDown> RequestedDrillDowns { get; }

        /// <summary>
        /// These five maps all read from Columns, so they describe the output columns and not
        /// Source.
        /// </summary>
        public IOrderedDictionary<ColumnAggregation, ITypedExpression<ISqlExpression>> Results => Columns.Results;
        public IOrderedDictionary<ColumnAggregation, ITypedExpression<ISqlExpression>> Weights => Columns.Weights;
        public DrillDownDictionary<ITypedExpression<ISqlExpression>> DrillDowns => Columns.DrillDowns;
        public IDictionary<ReaderColumn, ITypedExpression<ISqlExpression>> Translations => Columns.Translations;
        public IDictionary<ColumnAggregation, IDictionary<AggregationKind, ITypedExpression<ISqlExpression>>> SubAggregations => Columns.SubAggregations;

        public ExternalQuerySource External { get; internal set; }

        public ReadOnlySet<string> SingleQueryDimensions { get; }
        public MetricObjectMetadata SingleQueryMetadata { get; }

        /// <summary>
        /// Passes null for columns so the wrapped query gets its own ShadowCopy of the new source.
        /// The interval, type and drill-down data come from this query, and queries is the
        /// collection the Wrap helper supplies.
        /// </summary>
        public MetricMultiQuery Wrap() => this.Wrap((query, select, source, queries) => new MetricMultiQuery(select, source, null, query.TimeIntervals, query.OriginalResultTypes, query.RequestedDrillDowns, query.SingleQueryDimensions, query.SingleQueryMetadata, queries));

        #region IQuerySource<SqlSelect> implementation

        SqlSelect IQuerySource<SqlSelect>.Query => Select;

        #endregion

        #region IMetricQuerySource implementation

        public ReadOnlyCollection<IQueryResult<ISqlQuery>> Queries { get; }

        /// <summary>
        /// The interface's SourceColumns is Source and its Columns is Columns, the same two column
        /// sets the public members expose.
        /// </summary>
        QueryColumns IMetricQuerySource.SourceColumns => Source;
        QueryColumns IMetricQuerySource.Columns => Columns;

        #endregion
    }
}
