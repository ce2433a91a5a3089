/*
 * Decides whether a metric result can be served from data already at hand instead of a fresh
 * query. It can roll up a cached result that has extra drill-downs, or read a pre-aggregated table
 * whose dimensions and time scale cover the request. FindAdditiveResult first asks
 * CanUseAdditiveResult whether the key is eligible, then searches Results. FindPreAggregatedTable
 * gathers the requested names and builds one table key per Mpats entry; FindAppropriate then
 * filters those keys through IsAppropriateTable and IsFitIntoRange. The sub-aggregation helpers
 * pick the SQL aggregate for an AggregationKind and the column type it yields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using ExternalKPI = IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData.ExternalKPI;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
  internal sealed partial class MetricReadersQueryBuilder
  {
    /// <summary>
    /// Returns null when the key is not eligible or no cached result matches; a result is returned
    /// only if some key with added drill-downs is additive and present in Results.
    /// </summary>
    private MetricResult FindAdditiveResult(MetricResultKey key)
    {
      if (key == null)
        throw new ArgumentNullException(nameof (key));
      if (!this.CanUseAdditiveResult(key))
        return (MetricResult) null;
      // Set difference: the drill-downs the parameters request that this key lacks, with
      // duplicates removed; if it is empty, the search below finds nothing and returns null.
      List<ColumnDrillDown> missingDrillDowns = this.Parameters.DrillDowns.Except<ColumnDrillDown>((IEnumerable<ColumnDrillDown>) key.DrillDowns).ToList<ColumnDrillDown>();
      // Subsets are tried by size, smallest first, so the closest cached result wins: with missing
      // {B, C} the order is {B}, {C}, then {B, C}. Each subset is sorted with
      // OrderByDrillDownSelector before being added, so the built key is ordered consistently with
      // the stored keys.
      return ((IEnumerable<int>) Enumerable.Range(1, missingDrillDowns.Count())).SelectMany((Func<int, IEnumerable<ReadOnlyCollection<ColumnDrillDown>>>) (index => (IEnumerable<ReadOnlyCollection<ColumnDrillDown>>) missingDrillDowns.Combinations<ColumnDrillDown>(new int?(index), false)), (index, set) => new
      {
        index = index,
        set = set
      }).Select(a => new
      {
        a = a,
        findKey = key.AddDrillDowns(a.set.OrderBy<ColumnDrillDown, int>(this.OrderByDrillDownSelector))
      }).Where(a => QueryExtensions.IsAdditive(a.findKey)).Select(a => new
      {
        a = a,
        result = QueryExtensions.GetItemOrDefault(this.Results, a.findKey, null)
      }).Where(a => a.result != null).Select(a => a.result).FirstOrDefault<MetricResult>();
    }

    /// <summary>
    /// Non-additive metrics are rejected outright. Only on-demand StandardMetric keys get further
    /// checks; every other additive metric is accepted.
    /// </summary>
    private bool CanUseAdditiveResult(MetricResultKey key)
    {
      if (key == null)
        throw new ArgumentNullException(nameof (key));
      if (!MetricExtensions.IsAdditive(key.Metric))
        return false;
      if (QueryExtensions.IsOnDemand(key) && (object) key.Metric is StandardMetric)
      {
        List<KeyValuePair<string, FilterValue>> externalFilters = OnDemandMetricQueryBuilder.GetExternalFilters(key, this.Parameters).ToList<KeyValuePair<string, FilterValue>>();
        // If the external filters cannot go into a custom query, none will be chosen, so the
        // stored rows apply and a cached result is usable.
        if (!OnDemandMetricQueryBuilder.CanByUsedInCustomQuery<KeyValuePair<string, FilterValue>>((IReadOnlyCollection<KeyValuePair<string, FilterValue>>) externalFilters, (Func<KeyValuePair<string, FilterValue>, FilterValue>) (item => item.Value)))
          return true;
        HashSet<string> filterNames = externalFilters.Select<KeyValuePair<string, FilterValue>, string>((Func<KeyValuePair<string, FilterValue>, string>) (item => item.Key)).ToHashSet<string>();
        // The drill-down filter joins the filter names only when it applies to this key, so the
        // custom-query lookup sees the same filters the real query would.
        if (this.IsDrillDownFilterApplicable(key))
          filterNames.Add(this.Parameters.DrillDownFilter.DrillDown.Name);
        StandardMetric metric = (StandardMetric) (object) key.Metric;
        // A matching custom query or the empty-data strategy means the metric is computed
        // differently from its stored rows, so a cached sum cannot stand in for it.
        if (!string.IsNullOrEmpty(MetricExtensions.FindCustomQuery(metric, key.DrillDowns, (IEnumerable<string>) filterNames)) || metric.OptimizedQueryStrategy == ExternalKPI.ECalculationMethod.EmptyData)
          return false;
      }
      return true;
    }

    /// <summary>
    /// Gives the declared type of a sub-aggregate column: Int for the count kinds, and the source
    /// type made nullable for First, Last, Min, Max, Percentile and Sum. Range becomes a String
    /// that keeps the source nullability, and Average, Spread, StdDev and Median become
    /// NullableFloat. Any other kind throws.
    /// </summary>
    private static MetadataType GetSubAggregationExpressionType(
      AggregationKind aggregation,
      MetadataType type)
    {
      if (type == null)
        throw new ArgumentNullException(nameof (type));
      switch (aggregation)
      {
        case AggregationKind.Count:
        case AggregationKind.CountAll:
        case AggregationKind.CountDistinct:
          return MetadataType.Int;
        case AggregationKind.First:
        case AggregationKind.Last:
        case AggregationKind.Min:
        case AggregationKind.Max:
        case AggregationKind.Percentile:
          return type.WithIsNullable(true);
        case AggregationKind.Range:
          return MetadataType.String.WithIsNullable(type.IsNullable);
        case AggregationKind.Average:
          return MetadataType.NullableFloat;
        case AggregationKind.Sum:
          return type.WithIsNullable(true);
        case AggregationKind.Spread:
        case AggregationKind.StdDev:
        case AggregationKind.Median:
          return MetadataType.NullableFloat;
        default:
          throw new InvalidOperationException(string.Format("Unsupported AggrigationKind: {0}.", (object) aggregation));
      }
    }

    /// <summary>
    /// Maps the aggregation kind to a SQL aggregate over the typed expression. First, Last,
    /// Percentile and Median have no case here and reach the default branch, which throws.
    /// </summary>
    private static ISqlExpression GetSubAggregationExpressionCore(
      AggregationKind aggregation,
      ITypedExpression<ISqlExpression> expression,
      ConnectionInformation connection)
    {
      if (expression == null)
        throw new ArgumentNullException(nameof (expression));
      if (connection == null)
        throw new ArgumentNullException(nameof (connection));
      switch (aggregation)
      {
        case AggregationKind.Count:
          return (ISqlExpression) expression.Expression.Count();
        case AggregationKind.CountAll:
          // COUNT(*) ignores the expression, so it counts rows including those where the
          // expression is NULL, unlike Count above.
          return (ISqlExpression) SqlExtensions.CountAll(Array.Empty<ISqlExpression>());
        case AggregationKind.CountDistinct:
          return (ISqlExpression) expression.Expression.Count(true);
        case AggregationKind.Min:
          return (ISqlExpression) expression.Expression.Min(false);
        case AggregationKind.Max:
          return (ISqlExpression) expression.Expression.Max(false);
        case AggregationKind.Range:
          // Range produces text of the form "min - max", which is why its declared type is String
          // (CONCAT: MySQL reads || as OR).
          return SqlExtensions.Concat(expression.Expression.Min(false), new SqlConstant(" - "), expression.Expression.Max(false));
        case AggregationKind.Average:
          // On Oracle a non-float expression is converted to float before averaging; other
          // databases, and float expressions on Oracle, use Average(false) directly.
          return connection.DatabaseType == EDatabaseType.Oracle && expression.Type.Kind != ETypeKind.Float ? (ISqlExpression) expression.Expression.ToType(ETypeKind.Float).Average() : (ISqlExpression) expression.Expression.Average(false);
        case AggregationKind.Sum:
          return (ISqlExpression) expression.Expression.Sum(false);
        case AggregationKind.StdDev:
          return (ISqlExpression) expression.Expression.StdDev(false);
        case AggregationKind.Spread:
          // Builds MAX minus MIN as an arithmetic expression; values 3, 7 and 10 give 10 − 3 = 7.
          return (ISqlExpression) new SqlMathExpression((ISqlOperand) expression.Expression.Max(false), SqlExtensions.OpSubtract, (ISqlOperand) expression.Expression.Min(false));
        default:
          throw new InvalidOperationException(string.Format("Unsupported AggrigationKind: {0}.", (object) aggregation));
      }
    }

    /// <summary>
    /// Pairs the SQL from GetSubAggregationExpressionCore with the type from
    /// GetSubAggregationExpressionType, using the connection in Parameters to choose the
    /// database-specific form.
    /// </summary>
    private ITypedExpression<ISqlExpression> GetSubAggregationExpression(
      AggregationKind aggregation,
      ITypedExpression<ISqlExpression> expression)
    {
      MetadataType subAggregationExpressionType = MetricReadersQueryBuilder.GetSubAggregationExpressionType(aggregation, expression.Type);
      return subAggregationExpressionType == (MetadataType) null ? (ITypedExpression<ISqlExpression>) null : MetricReadersQueryBuilder.GetSubAggregationExpressionCore(aggregation, expression, this.Parameters.ConnectionInformation).Typed<ISqlExpression>(subAggregationExpressionType);
    }

    /// <summary>
    /// A table qualifies only if the range lines up with its interval boundaries, its dimensions
    /// include every requested one, and its interval is not above the requested one. When both the
    /// table and the metric are Week1, the alignment check is skipped. A null dimensions argument
    /// skips the dimension check.
    /// </summary>
    private static bool IsAppropriateTable(
      MetricReadersQueryBuilder.PreaggregatedTableKey table,
      DateTimeInterval range,
      IEnumerable<string> dimensions,
      ETimeInterval? interval,
      ETimeInterval? metricInterval)
    {
      if (table == null)
        throw new ArgumentNullException(nameof (table));
      // An invalid range also raises ArgumentNullException, not only a null one.
      if (range.IsNullOrInvalid())
        throw new ArgumentNullException(nameof (range));
      if ((table.Interval != ETimeInterval.Week1 || metricInterval != ETimeInterval.Week1) && !MetricReadersQueryBuilder.IsFitIntoRange(table.Interval, range))
        return false;
      if (dimensions != null && !((ReadOnlySet<string>) table.Dimensions).IsSupersetOf(dimensions))
        return false;
      ETimeInterval tableInterval = table.Interval;
      ETimeInterval? requestedInterval = interval;
      // A null requested interval yields false, so a key without a timed drill-down never uses a
      // pre-aggregated table. Otherwise the table's enum value must be less than or equal to the
      // requested one.
      return requestedInterval.HasValue && (tableInterval <= requestedInterval.GetValueOrDefault() && requestedInterval.HasValue);
    }

    /// <summary>
    /// Non-standard metrics get null. The time interval is the smallest Frequency among the key's
    /// timed drill-downs, or null when there are none.
    /// </summary>
    private MetricReadersQueryBuilder.PreaggregatedTableResult FindPreAggregatedTable(
      MetricResultKey key)
    {
      if (key == null)
        throw new ArgumentNullException(nameof (key));
      if (!((object) key.Metric is StandardMetric metric))
        return (MetricReadersQueryBuilder.PreaggregatedTableResult) null;
      ETimeInterval? timeInterval = key.DrillDowns.Where<ColumnDrillDown>((Func<ColumnDrillDown, bool>) (item => item.Key.IsTimed)).OrderBy<ColumnDrillDown, ETimeInterval>((Func<ColumnDrillDown, ETimeInterval>) (item => item.Key.Frequency)).Select<ColumnDrillDown, ETimeInterval?>((Func<ColumnDrillDown, ETimeInterval?>) (item => new ETimeInterval?(item.Key.Frequency))).FirstOrDefault<ETimeInterval?>();
      IEnumerable<string> dimensionNames = key.DrillDowns.Where<ColumnDrillDown>((Func<ColumnDrillDown, bool>) (column => column.Key.IsDimension)).Select<ColumnDrillDown, string>((Func<ColumnDrillDown, string>) (column => column.Name));
      IEnumerable<string> externalFiltersKeys = OnDemandMetricQueryBuilder.GetExternalFiltersKeys(key, this.Parameters);
      IEnumerable<string> requestedNames = Enumerable.Concat<string>((IEnumerable<string>) dimensionNames, (IEnumerable<string>) externalFiltersKeys);
      // The drill-down filter name is added whenever a filter is set, with no applicability check
      // unlike CanUseAdditiveResult, so tables must also carry that dimension.
      if (this.Parameters.DrillDownFilter != null)
        requestedNames = requestedNames.Append<string>(this.Parameters.DrillDownFilter.DrillDown.Name);
      // Names that are not dimensions of the metric drop out, so only the metric's own dimension
      // ids constrain the table choice.
      List<string> metricDimensions = metric.Dimensions.Select<DimensionItem, string>((Func<DimensionItem, string>) (item => item.Id)).Intersect<string>(requestedNames).ToList<string>();
      List<MetricReadersQueryBuilder.PreaggregatedTableKey> tables = MetricReadersQueryBuilder.GetPreaggregationTableKeys(metric).ToList<MetricReadersQueryBuilder.PreaggregatedTableKey>();
      DateTimeInterval range = key.Interval;
      ETimeInterval metricInterval = metric.StorageSettings.Granulation.InitialInterval;
      return MetricReadersQueryBuilder.FindAppropriate(tables, metricInterval, range, (IReadOnlyCollection<string>) metricDimensions, timeInterval);
    }

    private static IEnumerable<MetricReadersQueryBuilder.PreaggregatedTableKey> GetPreaggregationTableKeys(
      StandardMetric metric)
    {
      if (metric == null)
        throw new ArgumentNullException(nameof (metric));
      // Lazily yields one key per Mpats item; FindPreAggregatedTable materializes the sequence.
      return metric.Mpats.Select<MpatItem, MetricReadersQueryBuilder.PreaggregatedTableKey>((Func<MpatItem, MetricReadersQueryBuilder.PreaggregatedTableKey>) (item => MetricReadersQueryBuilder.GetPreaggregationTableKey(metric, item)));
    }

    private static MetricReadersQueryBuilder.PreaggregatedTableKey GetPreaggregationTableKey(
      StandardMetric metric,
      MpatItem dimension)
    {
      if (metric == null)
        throw new ArgumentNullException(nameof (metric));
      if (dimension == null)
        throw new ArgumentNullException(nameof (dimension));
      // A table's dimension set holds the metric dimensions listed in the item's DimensionIds plus
      // every metric dimension that has a Filter.
      ReadOnlyHashSet<string> hashSet = ((IEnumerable<DimensionItem>) metric.Dimensions).Where<DimensionItem>((Func<DimensionItem, bool>) (item => dimension.DimensionIds.Contains(item.Id) || item.Filter != null)).Select<DimensionItem, string>((Func<DimensionItem, string>) (item => item.Id)).ToHashSet<string>().AsReadOnly<string>();
      string dbName = dimension.DBName;
      ReadOnlyHashSet<string> dimensions = hashSet;
      ETimeInterval scaleInterval = metric.PreAggregationScale(dimension);
      return new MetricReadersQueryBuilder.PreaggregatedTableKey(dbName, dimensions, scaleInterval);
    }

    /// <summary>
    /// Returns null if no table qualifies. Among qualifying tables it prefers the highest Interval
    /// value, then the fewest dimensions.
    /// </summary>
    private static MetricReadersQueryBuilder.PreaggregatedTableResult FindAppropriate(
      IEnumerable<MetricReadersQueryBuilder.PreaggregatedTableKey> tables,
      ETimeInterval metricInterval,
      DateTimeInterval range,
      IReadOnlyCollection<string> dimensions,
      ETimeInterval? interval)
    {
      if (tables == null)
        throw new ArgumentNullException(nameof (tables));
      if (dimensions == null)
        throw new ArgumentNullException(nameof (dimensions));
      if (range == null)
        throw new ArgumentNullException(nameof (range));
      // An existing HashSet is reused to avoid a copy; any other collection is copied once so
      // superset checks across tables stay cheap.
      HashSet<string> dimensionsSet = dimensions as HashSet<string> ?? dimensions.ToHashSet<string>();
      MetricReadersQueryBuilder.PreaggregatedTableKey preaggregatedTableKey = tables.Where<MetricReadersQueryBuilder.PreaggregatedTableKey>((Func<MetricReadersQueryBuilder.PreaggregatedTableKey, bool>) (table => MetricReadersQueryBuilder.IsAppropriateTable(table, range, (IEnumerable<string>) dimensionsSet, interval, new ETimeInterval?(metricInterval)))).OrderByDescending<MetricReadersQueryBuilder.PreaggregatedTableKey, ETimeInterval>((Func<MetricReadersQueryBuilder.PreaggregatedTableKey, ETimeInterval>) (table => table.Interval)).ThenBy<MetricReadersQueryBuilder.PreaggregatedTableKey, int>((Func<MetricReadersQueryBuilder.PreaggregatedTableKey, int>) (table => ((ReadOnlyCollection2<string>) table.Dimensions).Count)).FirstOrDefault<MetricReadersQueryBuilder.PreaggregatedTableKey>();
      // The flag passed to the result is true when the table's interval differs from the requested
      // one or the table has dimensions beyond those requested. For example, with Day1 requested
      // on {A}, a Day1 table on {A, B} gives true and a Day1 table on {A} gives false.
      return preaggregatedTableKey == null ? (MetricReadersQueryBuilder.PreaggregatedTableResult) null : new MetricReadersQueryBuilder.PreaggregatedTableResult(preaggregatedTableKey.DbName, preaggregatedTableKey.Interval != interval || ((IEnumerable<string>) preaggregatedTableKey.Dimensions).Except<string>((IEnumerable<string>) dimensions).Any<string>());
    }

    /// <summary>
    /// Infinite ranges always fit. Otherwise range.From is snapped to the start of its interval,
    /// with weeks starting Monday by default, and walked forward by the interval count. Both ends
    /// must match exactly, so a monthly table rejects a range that begins mid-month.
    /// </summary>
    private static bool IsFitIntoRange(
      ETimeInterval interval,
      DateTimeInterval range,
      DayOfWeek firstDayOfWeek = DayOfWeek.Monday)
    {
      if (range.IsNullOrInvalid())
        throw new ArgumentNullException(nameof (range));
      if (range.IsInfinity)
        return true;
      int intervalCount = (int) TimeIntervalUtils.GetIntervalCount(range, interval, false);
      DateTime periodStart = TimeIntervalUtils.IntervalStart(range.From, interval, firstDayOfWeek, new DateTime?());
      DateTime periodEnd = TimeIntervalUtils.GetPeriodEnd(periodStart, interval, intervalCount, firstDayOfWeek, new DateTime?());
      return periodStart == range.From && periodEnd == range.To;
    }
  }
}
