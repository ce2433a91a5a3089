using System;
using System.Collections.Generic;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataDefs.KPITypeData;

namespace IxbeDor.Insight.DataProcessing
{
  /// <summary>
  /// Represents implementation of the <see cref="EStatementType.FirstFunctionForEvent"/> and <see cref="EStatementType.LASTFunctionForEvent"/> operations
  /// for the "Trend" data grid category.
  /// </summary>
  internal static class FirstLastHelper
  {
    /// <summary>
    /// Generates label expression for "Trend" query to define First/Last values for the aggregation by SQL Server databases.
    /// </summary>
    /// <param name="partitionBy">
    /// The partition identifiers.
    /// </param>
    /// <param name="orderBy">
    /// Ordere that is used for sorting.
    /// </param>
    /// <param name="kind">
    /// Indicates what operation should be performed - <see cref="AggregationKind.First"/> or <see cref="AggregationKind.Last"/>.
    /// </param>
    public static ITypedExpression<ISqlExpression> GetSqlServerSourceLabel(IEnumerable<ITypedExpression<ISqlExpression>> partitionBy, ITypedExpression<ISqlExpression> orderBy, AggregationKind kind)
    {
      // CASE WHEN ROW_NUMBER() OVER(<partitionBy> ORDER BY <order>) = 1 THEN 1 ELSE 0 END

      if(partitionBy == null) {
        throw new ArgumentNullException(nameof(partitionBy));
      }

      if(orderBy == null) {
        throw new ArgumentNullException(nameof(orderBy));
      }

      // ROW_NUMBER restarts at 1 in each partition, so exactly one row per partition is labelled
      // 1.
      var partition = new SqlFunction("ROW_NUMBER");
      partition.PartitionBy.AddRange(partitionBy.Expressions());
      // Last reuses the same function with a descending order, so the row numbered 1 holds the
      // latest value.
      var sortBy = Sort(orderBy, kind);
      partition.OrderBy.Add(sortBy);

      // CASE WHEN ROW_NUMBER() ... = 1 THEN 1 ELSE 0 END marks the chosen row with 1 and every
      // other row with 0.
      var condition = new KeyValuePair<ISqlExpression, ISqlExpression>(new SqlMathExpression(partition, SqlOperator.Equal, SqlExtensions.One), SqlExtensions.One);
      return new SqlCase(null, SqlExtensions.Zero, condition).Typed(MetadataType.Int);
    }

    /// <summary>
    /// Generates result query to apply "First"/"Last" operation for "Trend" query executed agains SQL Server database.
    /// </summary>
    /// <param name="label">
    /// The label that represents sort order.
    /// </param>
    /// <param name="result">
    /// The query that produces a result of "First"/"Last" operation.
    /// </param>
    /// <param name="type">
    /// The type of operation - "First" or "Last". Used to distinguish "MIN" and "MAX" aggregate functions for result query.
    /// </param>
    /// <returns>
    /// An SQL agregate function.
    /// </returns>
    public static ITypedExpression<ISqlExpression> SqlServerResult(ITypedExpression<ISqlExpression> label, ITypedExpression<ISqlExpression> result, AggregationKind type)
    {
      if(label == null) {
        throw new ArgumentNullException(nameof(label));
      }

      if(result == null) {
        throw new ArgumentNullException(nameof(result));
      }

      // Unlabelled rows give NULL, which aggregates skip, so the aggregate sees only the labelled
      // values.
      var condition = new KeyValuePair<ISqlExpression, ISqlExpression>(new SqlMathExpression(label.Expression, SqlOperator.Equal, SqlExtensions.One), result.Expression);
      var valueCase = new SqlCase(null, SqlExtensions.Null, condition);
      // When a group holds several labelled rows, First keeps the smallest and any other kind the
      // largest of them.
      var function = type == AggregationKind.First ? "MIN" : "MAX";
      // The result keeps the type of the value expression, not the Int type of the label.
      return new SqlFunction(function, valueCase).Typed(result.Type);
    }

    /// <summary>
    /// Implements generic "First"/"Last" operation as part of "Trend" query generation.
    /// </summary>
    /// <param name="source">
    /// The source query to add the order label column to.
    /// </param>
    /// <param name="result">
    /// The value of the "First"/"Last" operation to perform.
    /// </param>
    /// <param name="partitionBy">
    /// The partition identifiers.
    /// </param>
    /// <param name="orderBy">
    /// The order for the values.
    /// </param>
    /// <param name="type">
    /// Indicates the operation to perform - "First" or "Last".
    /// </param>
    public static ITypedExpression<ISqlExpression> GetResultGenereal(SqlSelect source, ITypedExpression<ISqlExpression> result, IEnumerable<ITypedExpression<ISqlExpression>> partitionBy, ITypedExpression<ISqlExpression> orderBy, AggregationKind type)
    {
      // This is a two-level query: the label column is added to source first, and the outer
      // aggregate then reads it through an alias of source. The column must be in source before
      // that alias refers to it.
      if(result == null) {
        throw new ArgumentNullException(nameof(result));
      }

      if(partitionBy == null) {
        throw new ArgumentNullException(nameof(partitionBy));
      }

      if(orderBy == null) {
        throw new ArgumentNullException(nameof(orderBy));
      }

      // The label of the orders of the data values.
      var label = GetSqlServerSourceLabel(partitionBy, orderBy, type);

      // Add calculation of the orders of the data values.
      source.AddColumn(label.Expression);

      // Generate query to get the "First"/"Last" value for the data.
      return SqlServerResult(label.Alias(source), result, type);
    }

    /// <summary>
    /// Defines if specified <paramref name="statementType"/> value is <see cref="AggregationKind.First"/> or <see cref="AggregationKind.Last"/>.
    /// </summary>
    /// <param name="statementType">
    /// The statement type value to test.
    /// </param>
    public static bool IsFirstLast(this EStatementType statementType)
    {
      // Statement types with no aggregation kind are never First or Last.
      var aggregationKind = statementType.AsAggregationKind();
      return aggregationKind != null && IsFirstLast(aggregationKind.Value);
    }

    /// <summary>
    /// Defines if specified <paramref name="kind"/> value is <see cref="AggregationKind.First"/> or <see cref="AggregationKind.Last"/>.
    /// </summary>
    /// <param name="kind">
    /// The statement type value to test.
    /// </param>
    public static bool IsFirstLast(AggregationKind kind)
    {
      return kind == AggregationKind.First || kind == AggregationKind.Last;
    }

    /// <summary>
    /// Generates ORDER BY statement for SQL to sort results of the SQL query.
    /// </summary>
    /// <param name="time">
    /// The expression to sort by.
    /// </param>
    /// <param name="kind">
    /// Specifies order type.
    /// </param>
    /// <returns>
    /// An ORDER BY statement for SQL to sort results of the SQL query.
    /// </returns>
    public static SqlOrderBy Sort(ITypedExpression<ISqlExpression> time, AggregationKind kind)
    {
      if(time == null) {
        throw new ArgumentNullException(nameof(time));
      }

      // Only First sorts ascending; every other kind sorts descending, so that row number 1 is the
      // last value.
      var sortOrder = kind == AggregationKind.First ? SqlOrderByDirection.Ascending : SqlOrderByDirection.Descending;
      return time.ToOrderBy(sortOrder);
    }
  }
}
