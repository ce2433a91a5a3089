/*
 * Builds the SQL SELECT that lists the distinct date and time values needed by a set of time
 * drill-downs, using the "Dates" table and, for sub-day levels, a cross join to the "Times" table.
 * Build picks out the time drill-downs and gets an InnerQuery for dates and, when needed, one for
 * times. It shifts each time expression onto the current date, adds an optional interval filter,
 * and wraps the resulting SqlSelect. Each drill-down's expression is typed as DateTime and given
 * an alias against that select.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.DataProcessing
{
    internal sealed class DateTimeValuesQuery : IDrillDownsQuery<SqlSelect>
    {
        /// <summary>
        /// Holds one row source (a table or a subselect), its drill-down expressions, and Value,
        /// the expression at the source's row grain given by Precision.
        /// </summary>
        private sealed class InnerQuery
        {
            public InnerQuery(ISqlCode source, IEnumerable<KeyValuePair<ColumnDrillDown, ISqlExpression>> drilldowns,ETimeInterval precision, ISqlExpression value)
            {
                if (source == null)
                {
                    throw new ArgumentNullException(nameof(source));
                }
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                this.Source = source;
                this.DrillDowns = DrillDownReadOnlyDictionary<ISqlExpression>.Create(drilldowns);
                this.Precision = precision;
                this.Value = value;
            }

            public ISqlCode Source { get; private set; }

            public DrillDownReadOnlyDictionary<ISqlExpression> DrillDowns { get; private set; }

            public ETimeInterval Precision { get; private set; }

            public ISqlExpression Value { get; private set; }
        }


        private DateTimeValuesQuery(SqlSelect query, IEnumerable<KeyValuePair<ColumnDrillDown, ISqlExpression>> columns, IList<IQueryResult<ISqlQuery>> queries = null)
        {
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }
            if (columns == null)
            {
                throw new ArgumentNullException(nameof(columns));
            }

            this.Query = query;
            // Every column expression is typed as DateTime before Aliases derives alias references
            // from Query, so both dictionaries share the same keys.
            this.DrillDowns = columns.ToDrillDownDictionary(item => item.Key, item => item.Value.Typed(MetadataType.DateTime)).AsReadOnly();
            this.Aliases = DrillDowns.AliasTyped(Query).ToDrillDownDictionary().AsReadOnly();
            this.Queries = queries.ToReadOnlyList();
        }

        public SqlSelect Query { get; private set; }

        public DrillDownReadOnlyDictionary<ITypedExpression<ISqlExpression>> DrillDowns { get; private set; }

        public DrillDownReadOnlyDictionary<ITypedExpression<SqlReference>> Aliases { get; private set; }

        public ReadOnlyCollection<IQueryResult<ISqlQuery>> Queries { get; private set; }

        public static DateTimeValuesQuery Build(IEnumerable<ColumnDrillDown> drilldowns, CalendarOptions calendar = default(CalendarOptions), DateTimeInterval interval = null)
        {
            if (drilldowns == null)
            {
                throw new ArgumentNullException(nameof(drilldowns));
            }

            // A SortedSet treats items that compare equal as duplicates, so only one drill-down
            // per Frequency is kept.
            SortedSet<ColumnTimeDrillDown> times = drilldowns.OfType<ColumnTimeDrillDown>().ToSortedSet(FrequencyComparer);
            if (!times.Any())
            {
                throw new ArgumentException("There are no time drilldowns found.", nameof(drilldowns));   
            }

            ETimeInterval max = times.Max.Frequency;
            // Any level finer than Day1 means day rows alone cannot supply the values, so the
            // Times source is required.
            bool timesExist = max.CompareTo(ETimeInterval.Day1) < 0;
            InnerQuery datesQuery = GetDatesQuery(times, calendar);
            ISqlExpression date = datesQuery.Value;
            
            InnerQuery timesQuery = timesExist ? GetTimesQuery(times, calendar) : null;

            // Moves a Times value forward by the whole-day count from DatesTimesFirstDate to the
            // current date. For example, a date two days after that first date adds two days to
            // the time value, combining both parts into one datetime.
            var setDate = new Func<ISqlExpression, ISqlExpression>(time => time.DateAdd(ETimeInterval.Day1,SqlExtensions.DateDiff(ETimeInterval.Day1, new SqlConstant(StorageSchemaDefinition.DatesTimesFirstDate), date)));

            // Time expressions go through setDate so their output values carry the date part as
            // well as the time part.
            var drilldownsExpression = (timesExist ? datesQuery.DrillDowns.Concat(Pair.ChangeValue(timesQuery.DrillDowns, item => setDate(item.Value))) : datesQuery.DrillDowns);
            var drilldownsDictionary = DrillDownReadOnlyDictionary<ISqlExpression>.Create(drilldownsExpression);
            
            // The cross join pairs every date row with every time row, so each date gets each time
            // slot.
            SqlJoin[] joins = timesExist ? new[] { SqlJoin.Cross(timesQuery.Source) } : null;
            IEnumerable<ISqlOperand> filter = null;
            if (interval.IsActual)
            {
                // The interval start is moved back to the start of its period at the given
                // precision, and the end is excluded. Rows whose period began before From are then
                // still matched.
                var intervalFilter = new Func<ETimeInterval, ISqlExpression, ISqlOperand[]>((precision, expr) =>
                {
                    DateTime from = interval.From.IntervalStart(precision, calendar);
                    return interval.ChangeFrom(from).CreateFilter(expr, includeEnd: false);
                });
                // With times, the date column is filtered by day and the combined datetime is
                // filtered at the time source's precision, with the two filters joined by AND.
                filter = timesExist 
                    ? intervalFilter(ETimeInterval.Day1, date).Concat(Sequence.Single(SqlOperator.And)).Concat(intervalFilter(timesQuery.Precision, setDate(timesQuery.Value))) 
                    : intervalFilter(ETimeInterval.Day1, date);
            }
            // Distinct is needed only when the finest requested level is coarser than the row
            // grain (Second1 with times, Day1 otherwise). In that case several rows produce the
            // same truncated values.
            SqlSelect query = new SqlSelect(datesQuery.Source, drilldownsDictionary.Values, null, joins, filter) { Distinct = max > (timesExist ? ETimeInterval.Second1 : ETimeInterval.Day1) };
            return new DateTimeValuesQuery(query, drilldownsDictionary);
        }

        /// <summary>
        /// Orders drill-downs by Frequency, reversed.
        /// </summary>
        private static readonly Comparer<ColumnTimeDrillDown> FrequencyComparer = Comparers.CreateComparer<ColumnTimeDrillDown, ETimeInterval>(
            item => item.Frequency).Reverse();
        
        private static KeyValuePair<ColumnDrillDown, TValue> DrillDownPair<TValue>(ColumnDrillDown key, TValue value)
        {
            return Pair.Create(key, value);
        }

        /// <summary>
        /// Keeps drill-downs with Frequency between min and max inclusive. The level equal to min
        /// uses the raw value, because the source rows are already at that grain. Every other level
        /// is truncated with IntervalStart; for example, with Day1 and Month1, Day1 maps to
        /// Dates.Value and Month1 to its month start.
        /// </summary>
        private static DrillDownReadOnlyDictionary<ISqlExpression> BuildDrillDowns(ISqlExpression value, IEnumerable<ColumnTimeDrillDown> drilldowns, ETimeInterval min, ETimeInterval max, CalendarOptions calendar)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            if (drilldowns == null)
            {
                throw new ArgumentNullException(nameof(drilldowns));
            }

            var query =  from item in drilldowns
                                  where item.Frequency >= min && item.Frequency <= max                            
                                  select new { item, expr = item.Frequency != min ? value.IntervalStart(item.Frequency, calendar) : value };
            
            return DrillDownReadOnlyDictionary<ISqlExpression>.Create(query.Select(a => DateTimeValuesQuery.DrillDownPair(a.item, a.expr)));
        }

        private static InnerQuery GetDatesQuery(IEnumerable<ColumnTimeDrillDown> drilldowns, CalendarOptions calendar)
        {
            if (drilldowns == null)
            {
                throw new ArgumentNullException(nameof(drilldowns));
            }
            SqlTable datesTable = new SqlTable("Dates");
            SqlColumn dateColumn = new SqlColumn(datesTable, "Value", DbType.Object, true);
            // Dates rows are one per day, so Day1 is both the lower bound and the row precision.
            DrillDownReadOnlyDictionary<ISqlExpression> drilldownsDictionary = DateTimeValuesQuery.BuildDrillDowns(dateColumn, drilldowns, ETimeInterval.Day1, ETimeInterval.Year1, calendar);
            return new InnerQuery(datesTable, drilldownsDictionary, ETimeInterval.Day1, dateColumn);
        }

        private static InnerQuery GetTimesQuery(IEnumerable<ColumnTimeDrillDown> drilldowns, CalendarOptions calendar)
        {
            if (drilldowns == null)
            {
                throw new ArgumentNullException(nameof(drilldowns));
            }
            SqlTable timesTable = new SqlTable("Times");
            SqlColumn timeColumn = new SqlColumn(timesTable, "Value", DbType.Object, true);
            DrillDownReadOnlyDictionary<ISqlExpression> drilldownsDictionary = DateTimeValuesQuery.BuildDrillDowns(timeColumn, drilldowns, ETimeInterval.Second1, ETimeInterval.Hour1, calendar);
            // If seconds are requested, the raw Times rows are used directly at Second1 precision.
            if (drilldownsDictionary.ContainsKey(ETimeInterval.Second1))
            {
                return new InnerQuery(timesTable, drilldownsDictionary, ETimeInterval.Second1, timeColumn);
            }
            else
            {
                // Otherwise a distinct subselect collapses Times to the coarser levels, so the
                // cross join multiplies dates by fewer rows.
                SqlSelect query = new SqlSelect(timesTable, drilldownsDictionary.Values) { Distinct = true };
                // Expressions are re-pointed at the subselect's output columns, because the outer
                // query reads from the subselect rather than from Times.
                var innerDrillDowns = DrillDownReadOnlyDictionary<ISqlExpression>.Create(Pair.ChangeValueType<ColumnDrillDown, ISqlExpression, ISqlExpression>(drilldownsDictionary, item => item.Value.Reference(query)));
                // The finest remaining level becomes the subselect's precision, and its column
                // becomes Value for filtering.
                ETimeInterval interval = innerDrillDowns.Keys.Cast<ColumnTimeDrillDown>().Min(item => item.Frequency);
                return new InnerQuery(query, innerDrillDowns, interval, innerDrillDowns[interval]);
            }
        }
    }
}
