    namespace IxbeDor.Insight.DataProcessing
    {
        #region Usings
    using IxbeDor.Insight.DBCore.SqlLayer;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Linq;
    using static QueryExtensions;
    
    #endregion

    /// <summary>
    /// Single result's item.
    /// </summary>
    [DebuggerDisplay("Metric: {Key.Metric.DisplayName}")]
    internal sealed class MetricResult : IEquatable<MetricResult>, IDrillDownsResult<ISqlQuery>
    {
        #region Data members

        /// <summary>
        /// Fixed names for the result and weight columns; they are registered with the name
        /// generator so drill-down columns get different names.
        /// </summary>
        private const string ResultName = "__Result";
        private const string WeightName = "__Weight";

        /// <summary>
        /// Columns.
        /// </summary>

        private readonly ReadOnlyCollection<SqlColumn> columns;
        #endregion
        #region Constructors
        
        /// <summary>
        /// Initializes a new instance of the <see cref="MetricResult"/> class.
        /// </summary>
        /// <param name="key">Result key</param>
        internal MetricResult(MetricResultKey key, string tableName, MetricQuery query)
        {
            if (key == null) { throw new ArgumentNullException(nameof(key)); }
            if (query == null) { throw new ArgumentNullException(nameof(query)); }
            this.Key = key;
            // The result always lives in a local temporary table named tableName.
            this.Table = new SqlTable(tableName) { IsLocalTemporaryTable = true };
            var ng = ColumnNameGenerator();
            // Column type follows the query's expression type; a weight column exists only when
            // the query has a weight.
            this.Result = QueryExtensions.CreateColumn(this.Table, ResultName, query.Result.Type, null);
            this.Weight = query.Weight != null ? QueryExtensions.CreateColumn(this.Table, WeightName, query.Weight.Type, null) : null;
            // Must run before GetDrillDowns so generated drill-down names cannot clash with the
            // result or weight columns.
            ng.AddNames(new[] { this.Result.Expression.Name, this.Weight?.Expression.Name });
            this.DrillDowns = DrillDownsResult.GetDrillDowns(this.Table, query, ng);
            this.Query = query;
            // Column order is result, then weight if present, then drill-downs; capacity e.g. 1 +
            // 1 + 3 = 5 for a weighted result with three drill-downs.
            var columns = new List<SqlColumn>(1 + (this.Weight == null ? 0 : 1) + this.DrillDowns.Count)
            { this.Result.Expression };
            if (this.Weight != null) { columns.Add(this.Weight.Expression); }
            columns.AddRange(this.DrillDowns.Values.Expressions());
            this.columns = columns.AsReadOnly();
        }
        #endregion
        #region Properties

        /// <summary>
        /// Gets the result key.
        /// </summary>
        internal MetricResultKey Key { get; }

        /// <summary>
        /// List of expressons for query's drill downs        
        /// </summary>
        public DrillDownReadOnlyDictionary<ITypedExpression<SqlColumn>> DrillDowns { get; }

        /// <summary>
        /// Source Query
        /// </summary>
        IDrillDownsQuery<ISqlQuery> IDrillDownsResult<ISqlQuery>.Query { get { return this.Query; } }

        /// <summary>
        /// Metric query
        /// </summary>
        public MetricQuery Query { get; }

        /// <summary>
        /// Result table
        /// </summary>
        public SqlTable Table { get; }

        /// <summary>
        /// This column list is what MetricQuery.From selects from the table.
        /// </summary>
        ReadOnlyCollection<SqlColumn> IQueryResult<ISqlQuery>.Columns { get { return this.columns; } }

        /// <summary>
        /// Metric's result expression
        /// </summary>
        public ITypedExpression<SqlColumn> Result { get; }

        /// <summary>
        /// Metric's weight expression
        /// </summary>
        public ITypedExpression<SqlColumn> Weight { get; }

        /// <summary>
        /// Result's query.
        /// </summary>
        IQuerySource<ISqlQuery> IQueryResult<ISqlQuery>.Query { get { return this.Query; } }
        #endregion
        #region Methods


        /// <summary>
        /// Returns <c>true</c> if this object is equal to the <paramref name="other"/> parameter, otherwise <c>false</c>.
        /// </summary>        
        /// <param name="other">Other <see cref="MetricResult"/>.</param>
        public bool Equals(MetricResult other)
        { return ((other != null) && (other.Key == this.Key)); }

        /// <summary>
        /// Checks <paramref name="left"/> <see cref="MetricResult"/> and <paramref name="right"/> to be equal.
        /// </summary>
        /// <param name="left">Left <see cref="MetricResult"/>.</param>
        /// <param name="right">Right <see cref="MetricResult"/>.</param>
        /// <returns>Returns <see cref="bool"/>.</returns>
        public static bool operator ==(MetricResult left, MetricResult right)
        { return object.Equals(left, right); }

        /// <summary>
        /// Checks <paramref name="left"/> <see cref="MetricResult"/> and <paramref name="right"/> not to be equal.
        /// </summary>
        /// <param name="left">Left <see cref="MetricResult"/>.</param>
        /// <param name="right">Right <see cref="MetricResult"/>.</param>
        /// <returns>Returns <see cref="bool"/>.</returns>
        public static bool operator !=(MetricResult left, MetricResult right)
        { return !(left == right); }

        /// <summary>
        /// Returns <c>true</c> if this object is equal to the <paramref name="obj"/> parameter, otherwise <c>false</c>.
        /// </summary>        
        /// <param name="obj">Other <see cref="MetricResult"/>.</param>
        public override bool Equals(object obj)
        { return this.Equals(obj as MetricResult); }

        /// <summary>
        /// Equality and hashing use only Key, so two results with equal keys but different tables
        /// or queries count as equal.
        /// </summary>
        public override int GetHashCode()
        { return this.Key.GetHashCode(); }

        public override string ToString()
        {
            return Key.ToString();
        }
        #endregion


    }
 }
