/*
 * Describes one metric query: a SQL select, its result, weight and time expressions, drill-downs,
 * dimensions, dependent queries and an external source, all fixed once built. The public
 * constructors check select and result, then chain to a private constructor that builds the
 * collections. Olap builds an instance with no select and a typed null result. From rebuilds a
 * query over the temporary table of an earlier MetricResult. ChangeDrillDowns returns a new
 * instance with merged drill-downs and every other part shared.
 */
namespace IxbeDor.Insight.DataProcessing
{
    #region Usings

    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.DataDefs;
    using IxbeDor.Insight.DBCore.SqlLayer;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Concurrent;
    using System.Linq;

    #endregion

    /// <summary>
    /// Metric initial Query
    /// </summary>
    internal sealed class MetricQuery : IDrillDownsQuery<ISqlQuery>
    {
        #region Constructors

        /// <summary>
        /// Weight, time and dimensions go through as null, so dimensions are always derived from
        /// the drill-downs.
        /// </summary>
        public MetricQuery(SqlSelect select, ITypedExpression<ISqlExpression> result,
            IEnumerable<KeyValuePair<ColumnDrillDown, ITypedExpression<ISqlExpression>>> drilldowns = null,
            IEnumerable<IQueryResult<ISqlQuery>> queries = null, ExternalQuerySource external = null)
            : this(select, result, null, null, drilldowns, null, queries, external)
        { }

        public MetricQuery(SqlSelect select, ITypedExpression<ISqlExpression> result,
            ITypedExpression<ISqlExpression> weight = null, ITypedExpression<ISqlExpression> time = null,
            IEnumerable<KeyValuePair<ColumnDrillDown, ITypedExpression<ISqlExpression>>> drilldowns = null,
            IEnumerable<KeyValuePair<string, ITypedExpression<ISqlExpression>>> dimensions = null,
            IEnumerable<IQueryResult<ISqlQuery>> queries = null, ExternalQuerySource external = null)
            : this(drilldowns, dimensions, queries, external)
        {
            // Compares the reference itself, so no equality operator of SqlSelect is involved.
            if (ReferenceEquals(select, null))
            { throw new ArgumentNullException(nameof(select)); }
            if (result == null)
            { throw new ArgumentNullException(nameof(result)); }
            this.Select = select;
            this.Result = result;
            this.Weight = weight;
            this.Time = time;
        }

        /// <summary>
        /// Used only by Olap, so Select, Weight and Time stay null, and a null external source is
        /// rejected rather than defaulted.
        /// </summary>
        private MetricQuery(ITypedExpression<ISqlExpression> result,
            IEnumerable<KeyValuePair<ColumnDrillDown, ITypedExpression<ISqlExpression>>> drilldowns, OlapExternalQuerySource external)
            : this(drilldowns, null, null, external)
        {
            if (result == null)
            { throw new ArgumentNullException(nameof(result)); }
            if (external == null)
            { throw new ArgumentNullException(nameof(external)); }
            this.Result = result;
        }

        /// <summary>
        /// Runs before the body of the calling constructor, so the collections are built before
        /// that constructor validates its arguments.
        /// </summary>
        private MetricQuery(
            IEnumerable<KeyValuePair<ColumnDrillDown, ITypedExpression<ISqlExpression>>> drilldowns,
            IEnumerable<KeyValuePair<string, ITypedExpression<ISqlExpression>>> dimensions, IEnumerable<IQueryResult<ISqlQuery>> queries,
            ExternalQuerySource external)
        {
            this.DrillDowns = DrillDownReadOnlyDictionary<ITypedExpression<ISqlExpression>>.Create(drilldowns);
            // A null dimensions argument derives pairs from drill-downs whose key is a dimension.
            // For example, drill-downs {Region dimension → e1, non-dimension column → e2} give
            // {Region's DimensionId → e1}. An empty but non-null sequence is kept as given, so no
            // dimensions result.
            var dims = dimensions ?? (
                from a in this.DrillDowns.Select(item => new { item, key = item.Key.Key })
                where a.key.IsDimension
                select Pair.Create(a.key.DimensionId, a.item.Value));
            this.Dimensions = dims.ToDictionary().AsReadOnly();
            // Copies the caller's sequence, so later changes to it don't reach this instance; null
            // gives an empty list.
            this.Queries = queries?.ToList() ?? new List<IQueryResult<ISqlQuery>>();
            // Wraps the same list, so items added through Queries also appear in this read-only
            // view.
            this.QueriesReadOnly = this.Queries.AsReadOnly();
            // Defaults to Empty, so External is never null.
            this.External = external ?? ExternalQuerySource.Empty;
        }
        #endregion
        #region Properties

        /// <summary>
        /// Metric's select part
        /// </summary>
        public SqlSelect Select { get; }

        /// <summary>
        /// Metric's result expression
        /// </summary>
        public ITypedExpression<ISqlExpression> Result { get; }

        /// <summary>
        /// Metric's weight expression
        /// </summary>
        public ITypedExpression<ISqlExpression> Weight { get; }

        /// <summary>
        /// Metric's time expression
        /// </summary>
        public ITypedExpression<ISqlExpression> Time { get; }

        #region IDimensionsQuery<TConditionQuery> Members

        /// <summary>
        /// List of expressons for query's dimensions
        /// </summary>
        public ReadOnlyDictionary<string, ITypedExpression<ISqlExpression>> Dimensions { get; }
        #endregion
        #region IDrillDownsQuery<TConditionQuery> Members

        /// <summary>
        /// List of expressons for query's drill downs
        /// </summary>
        public DrillDownReadOnlyDictionary<ITypedExpression<ISqlExpression>> DrillDowns { get; }

        /// <summary>
        /// List of queries
        /// </summary>
        public IList<IQueryResult<ISqlQuery>> Queries { get; }

        /// <summary>
        /// External query source for processing
        /// </summary>
        public ExternalQuerySource External { get; }

        /// <summary>
        /// Readonly collection of queries
        /// </summary>
        private ReadOnlyCollection<IQueryResult<ISqlQuery>> QueriesReadOnly { get; }

        /// <summary>
        /// Source's query
        /// </summary>
        ISqlQuery IQuerySource<ISqlQuery>.Query { get { return this.Select; } }

        /// <summary>
        /// Readonly collection of queries
        /// </summary>
        ReadOnlyCollection<IQueryResult<ISqlQuery>> IQuerySource<ISqlQuery>.Queries { get { return this.QueriesReadOnly; } }
        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Result is a shadow copy of the SQL null literal, typed as resultType; no dimensions are
        /// passed, so they come from the drill-downs.
        /// </summary>
        public static MetricQuery Olap(MetadataType resultType,
            IEnumerable<KeyValuePair<ColumnDrillDown, ITypedExpression<ISqlExpression>>> drilldowns, OlapExternalQuerySource external)
        => new MetricQuery(SqlShadowCopy.ShadowCopy(SqlExtensions.Null).Typed(resultType), drilldowns, external);

        public static MetricQuery From(MetricResult source,
            IEnumerable<KeyValuePair<ColumnDrillDown, ITypedExpression<ISqlExpression>>> drilldowns = null,
            IEnumerable<KeyValuePair<string, ITypedExpression<ISqlExpression>>> dimensions = null,
            IEnumerable<IQueryResult<ISqlQuery>> queries = null)
        {
            if (source == null) { throw new ArgumentNullException(nameof(source)); }
            // Copies the source's drill-downs into a mutable dictionary. Given entries overwrite
            // entries with the same key and add new ones.
            var drilldowncopy = source.DrillDowns.AsSimple().ToDictionary();
            if (drilldowns != null)
            { foreach (var item in drilldowns) { drilldowncopy[item.Key] = item.Value; } }
            // The interface view exposes the source's Table and Columns.
            IQueryResult<ISqlQuery> result = source;
            // Reads the source's result table with all its columns and no filter, join, grouping
            // or order.
            var query = new SqlSelect(result.Table, result.Columns, having: null, joins: null, groupBy: null,
                where: null, orderBy: null);
            // Time is passed as null, and the omitted external source becomes Empty.
            return new MetricQuery(query, source.Result, source.Weight, null, drilldowncopy, dimensions, queries);
        }

        public MetricQuery ChangeDrillDowns(IEnumerable<KeyValuePair<ColumnDrillDown, ITypedExpression<ISqlExpression>>> changes)
        {
            // With null changes, the same instance is returned and nothing is copied.
            if (changes == null) { return this; }
            var drilldowns = this.DrillDowns.Merge(changes);
            // Current dimensions are passed explicitly, so they are not re-derived from the merged
            // drill-downs. The queries list is copied again by the private constructor.
            return new MetricQuery(this.Select, this.Result, this.Weight, this.Time, drilldowns,
                this.Dimensions, this.Queries, this.External);
        }
        #endregion

    }
}
