using System;
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.Query2;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Represents a helper class for generating the query for calculating the percentile rank DPI metrics.
    /// </summary>
    internal sealed class PercentileRankQueryBuilder
    {
        /// <summary>
        /// User variable holding the row number.
        /// </summary>
        private static readonly SqlVariable RowVariable = new SqlVariable("row");

        /// <summary>
        /// Convenience property cached to prevent duplicate instantiations.
        /// </summary>
        private static readonly SqlDirectExpression AssignOp = new SqlDirectExpression(":=");

        #region Constructors

        public PercentileRankQueryBuilder(ReaderParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            Parameters = parameters;
        }

        #endregion

        #region Properties

        private ReaderParameters Parameters { get; set; }

        #endregion

        #region Methods

        public MetricQuery Build(
            MetricResult metricResult,
            Func<ICollection<IQueryResult<ISqlQuery>>, SqlTable> copyTable)
        {
            if (metricResult == null)
            {
                throw new ArgumentNullException(nameof(metricResult));
            }

            if (copyTable == null)
            {
                throw new ArgumentNullException(nameof(copyTable));
            }

            // Every database uses the rank-based form: MariaDB ignores the ORDER BY of the derived
            // table BuildForMySql numbers through a session variable, so its ranks follow table
            // order; MariaDB (and MySQL 8) have RANK() OVER.
            return BuildGeneral(metricResult);
        }

        /// <summary>
        /// Based on the following equation:
        ///  Percentile = ((Rank - 1) + (Count / 2)) / Total * 100
        ///  Rank is the value rank of the result
        ///  Count is the count of the measure values
        ///  Total is the count of all rows
        /// </summary>
        private static MetricQuery BuildGeneral(MetricResult metricResult)
        {
            if (metricResult == null)
            {
                throw new ArgumentNullException(nameof(metricResult));
            }

            OrderedDictionary<ColumnDrillDown, ITypedExpression<ISqlExpression>> drillDowns =
                metricResult.DrillDowns.AsSimple().ToOrderedDictionary();

            ITypedExpression<SqlColumn> measureExpression = metricResult.Result;
            // The rank is ordered by the measure value, ascending.
            SqlOrderBy order = new SqlOrderBy(measureExpression.Expression);
            SqlMathExpression rankSubtract = SqlExtensions.Math(
                order.Rank(),
                SqlExtensions.OpSubtract,
                SqlExtensions.One);

            // Count is the number of rows with the measure's value in the group; half of it
            // centres the rank among tied rows.
            SqlFunction rowCount = SqlExtensions.CountAll(measureExpression.Expression);
            SqlMathExpression rowCountDividedBy2 = SqlExtensions.Math(rowCount, SqlExtensions.OpDivide, new SqlConstant(2.0));

            SqlFunction total = SqlExtensions.CountAll(SqlExtensions.One);
            // Example: rank 3, count 2, total 10 gives ((3 - 1) + 2 / 2) / 10 * 100 = 30. The sum
            // is cast to float before dividing so the division is not integer division, and the
            // final value is truncated to an int.
            SqlFunction result = SqlExtensions.Math(
                SqlExtensions.ToFloat(SqlExtensions.Math(rankSubtract, SqlExtensions.OpAdd, rowCountDividedBy2)),
                SqlExtensions.OpDivide,
                total,
                SqlExtensions.OpMultiply,
                new SqlConstant(100)).ToInt();

            SqlSelect select = new SqlSelect(
                metricResult.Table,
                drillDowns.Values.AsSimple().Expressions().Prepend(result));

            // The percentile is the first selected column, ahead of the drill-down expressions.
            ITypedExpression<SqlFunction> typedResult = result.Typed(MetadataType.Int);
            return new MetricQuery(select, typedResult, drillDowns);
        }

        /// <summary>
        /// MySQL does not have the "WITHIN GROUP" construct. Use a user-variable to assign the rank.
        /// </summary>
        private static MetricQuery BuildForMySql(
            MetricResult metricResult,
            Func<ICollection<IQueryResult<ISqlQuery>>, SqlTable> copyTable)
        {
            if (metricResult == null)
            {
                throw new ArgumentNullException(nameof(metricResult));
            }
            if (copyTable == null)
            {
                throw new ArgumentNullException(nameof(copyTable));
            }

            // Collects the queries created by copyTable; they travel with the MetricQuery so they
            // can run before the main select.
            List<IQueryResult<ISqlQuery>> queryResults = new List<IQueryResult<ISqlQuery>>();

            Func<ITypedExpression<SqlColumn>, SqlTable, ITypedExpression<ISqlExpression>> copy =
                (item, tableCopy) => item.Expression.CreateCopy(tableCopy).Typed(item.Type);

            // Copy the queried table so the measure values can be read from their own reference
            SqlTable copyQueriedTable = copyTable(queryResults);
            ITypedExpression<ISqlExpression> groupByMeasureCopy = copy(metricResult.Result, copyQueriedTable);

            // Get the measure values of the copy, sorted ascending
            SqlSelect sorted = new SqlSelect(
                source: copyQueriedTable,
                columns: new[] { groupByMeasureCopy.Expression },
                orderBy: new[] { new SqlOrderBy(groupByMeasureCopy.Expression) });

            // Use a user variable to provide a row number for calculating the rank. The variable increments for each row of the sorted values.
            SqlSelect rowSelect = new SqlSelect(
                columns: new[] { SqlExtensions.Math(RowVariable, AssignOp, new SqlConstant(-2)) });
            // rowSelect is joined with no condition, so the variable is set to -2 before the rows
            // are numbered.
            SqlJoin cross = new SqlJoin(SqlJoinType.Inner, rowSelect, null, true);

            // Projected rank: the row number plus half the number of rows with the same measure value
            SqlFunction rowCount = SqlExtensions.CountAll();
            // Half the group's row count is added to the row number, which matches the general
            // formula's Count / 2 term for tied values.
            SqlMathExpression rowCountProjection = SqlExtensions.Math(
                RowVariable,
                SqlExtensions.OpAdd,
                SqlExtensions.Math(rowCount, SqlExtensions.OpMultiply, new SqlConstant(0.5)));

            // Alias the measure copy within the sorted query
            ITypedExpression<ISqlExpression> rankAliased = groupByMeasureCopy.Alias(sorted);

            // Group the sorted values and number the rows through the user variable
            SqlSelect ranked = new SqlSelect(
                sorted,
                new ISqlExpression[] { rankAliased.Expression, rowCountProjection },
                new[] { rankAliased.Expression },
                new[] { cross },

                // Increment the row variable for each row.
                new ISqlOperand[]
                {
                    SqlExtensions.Math(RowVariable, AssignOp, RowVariable, SqlExtensions.OpAdd, SqlExtensions.One),
                    SqlExtensions.OpIsNotNull
                });

            // Alias the measure column of the ranked query so it's easier to join back on
            ISqlExpression outerRankSelectColumn = rankAliased.Alias(ranked).Expression;

            // Copy the table once more so the total row count is separate
            SqlTable tableRankCopy = copyTable(queryResults);

            // Count all rows of the data set
            SqlFunction rankCount = SqlExtensions.CountAll();

            // Select the total row count
            SqlSelect rankCountSelect = new SqlSelect(
                source: tableRankCopy,
                columns: new [] { rankCount });

            // Reference the total row count
            SqlReference rankReference = rankCount.Reference(rankCountSelect);

            // Get metric result drill downs for MySQL as well
            var drillDowns = metricResult.DrillDowns.AsSimple().ToDrillDownDictionary();

            // The projected rank is read from the ranked subquery and divided by the total count
            // from rankCountSelect. Example: projection 4, total 10 gives 40.
            SqlReference rankedValues = rowCountProjection.Reference(ranked);

            // Do the percentile calculation. Divide the projected rank by the row count multiplied by 100.
            SqlFunction result = SqlExtensions.Math(rankedValues, SqlExtensions.OpDivide, rankReference, SqlExtensions.OpMultiply, new SqlConstant(100)).ToInt();

            // Return the percentile together with the requested drill down columns
            IEnumerable<ISqlExpression> columns = new ISqlExpression[] { result }.Concat(drillDowns.Values.Expressions());

            // The total-count join uses 1 = 1, so its single row is attached to every row; the
            // ranked join matches each row to its measure value's rank.
            SqlSelect select = new SqlSelect(
                source: metricResult.Table,
                columns: columns,
                joins: new[]
                {
                    new SqlJoin(SqlJoinType.Inner, rankCountSelect, SqlExtensions.Math(SqlExtensions.One, SqlExtensions.OpEqual, SqlExtensions.One), false),
                    new SqlJoin(SqlJoinType.Inner, ranked, SqlExtensions.Math(outerRankSelectColumn, SqlExtensions.OpEqual, metricResult.Result.Expression), false)
                });

            ITypedExpression<SqlFunction> typedResult = result.Typed(MetadataType.Int);
            // queryResults now holds the queries for both table copies, so they are handed on with
            // the query.
            return new MetricQuery(select, typedResult, drillDowns, queryResults);
        }

        #endregion
    }
}
