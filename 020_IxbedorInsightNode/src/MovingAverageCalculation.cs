/*
 * Computes moving averages over query result rows. The constructor derives the averaging window,
 * the time step and the position of the drill-down that carries each row's time from the query
 * parameters. CalculateMovingAverage then lazily groups the source table's rows by their
 * drill-downs and runs CalculateSeries on each group. CalculateSeries walks the group's time range
 * one step at a time, keeps a queue of per-series values whose times fall inside the sliding
 * window, and emits one averaged row per step. All this state is set only in the constructor and
 * only read afterwards.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.Common.TypeUtils;

#endregion

namespace Ixbedor.Insight.Node
{
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    internal sealed class MovingAverageCalculation
    {
        /// <summary>
        /// Window actually used: one frequency unit longer than the requested period when the right
        /// bound is not aligned to an MA interval start and no result drill-down is timed.
        /// </summary>
        private DateTimePeriod EfficientMovingAveragePeriod { get; set; }

        private DateTimePeriod MovingAveragePeriod { get; set; }

        private ObjectQueryParameters OriginalParameters { get; set; }

        private ObjectQueryParameters Parameters { get; set; }

        private IList<QueryDrillDown> ResultDrillDowns { get; set; }

        private ResultTable SourceTable { get; set; }

        private Frequency MaFrequency { get; set; }

        private ETimeInterval MaInterval { get; set; }

        /// <summary>
        /// Position in each row's DrillDowns of the time that places the row in the window.
        /// </summary>
        private int RowTimeDdIndex { get; set; }

        /// <summary>
        /// Smallest time interval among the result drill-downs, or 0 when none is timed.
        /// </summary>
        private ETimeInterval ResultInterval { get; set; }

        private int SeriesesCount { get; set; }

        /// <summary>
        /// Step of the walk in CalculateSeries: ResultInterval when the result is timed, otherwise
        /// the MA interval.
        /// </summary>
        private ETimeInterval CalculationInterval { get; set; }

        public MovingAverageCalculation(ResultTable table, ObjectQueryParameters originalParameters,
            IList<QueryDrillDown> resultDrillDowns, ObjectQueryParameters parameters)
        {
            if (table == null)
            {
                throw new ArgumentNullException("table");
            }

            if (originalParameters == null)
            {
                throw new ArgumentNullException("originalParameters");
            }

            if (resultDrillDowns == null)
            {
                throw new ArgumentNullException("resultDrillDowns");
            }

            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            SourceTable = table;
            OriginalParameters = originalParameters;
            Parameters = parameters;
            ResultDrillDowns = resultDrillDowns;
            // First throws when no series has a moving average. Only the first such series' period
            // is used, while SeriesesCount covers every series, averaged or not.
            MovingAveragePeriod = OriginalParameters.AllSerieses.First(series => series.MovingAverage.HasValue).
                MovingAverage.Value;
            SeriesesCount = OriginalParameters.AllSerieses.Count;

            MaFrequency = MovingAveragePeriod.Frequency;
            MaInterval = MaFrequency.ToTimeInterval();

            if (Parameters.TimeInterval.Right != null &&
                !ResultDrillDowns.Any(i => i.Key.IsTimed) && Parameters.TimeInterval.Right.Value !=
                parameters.TimeInterval.Right.Value.IntervalStart(MaInterval, parameters.Calendar))
            {
                EfficientMovingAveragePeriod = new DateTimePeriod(MovingAveragePeriod.Frequency,
                    MovingAveragePeriod.Length + 1);
            }
            else
            {
                EfficientMovingAveragePeriod = MovingAveragePeriod;
            }

            // When the query carries more drill-downs than the result, the last query drill-down
            // holds the time. Otherwise the single result drill-down timed at the MA interval is
            // used, and SingleOrDefault throws if there are several.
            if (parameters.DrillDowns.Count != ResultDrillDowns.Count)
            {
                RowTimeDdIndex = parameters.DrillDowns.Count - 1;
            }
            else
            {
                QueryDrillDown minutesDd = ResultDrillDowns.SingleOrDefault(dd => dd.Key.IsTimed && dd.Key.Frequency == MaInterval);
                if (minutesDd != null)
                {
                    RowTimeDdIndex = parameters.DrillDowns.IndexOf(minutesDd);
                }
                else
                {
                    throw new Exception("Unable to calculate when MA Frequency > Minimum DD Frequency");
                }
            }

            ResultInterval = ResultDrillDowns.MinimumTimeInterval() ?? 0;
            CalculationInterval = ResultInterval != 0 ? ResultInterval : MaInterval;
        }

        public IEnumerable<ResultRow> CalculateMovingAverage()
        {
            // This check runs only when enumeration starts. With no timed result drill-down and no
            // right bound, nothing is returned.
            if (ResultInterval == 0 && OriginalParameters.TimeInterval.IsRightInfinity)
            {
                yield break;
            }

            ItemCollection<DrillDownKey> resultAggregationKeys = Parameters.DrillDowns.Select(item => item.Key).AsItemCollection();
            ItemCollection<ResultRow> allRows = SourceTable.PartialRows[resultAggregationKeys];
            var comparer = new DrillDownCollectionEqualityComparer(resultAggregationKeys, resultAggregationKeys);

            // Rows without a time on the row-time drill-down are dropped. Groups from GroupBy are
            // never empty, which CalculateSeries relies on when it reads its first and last rows.
            var rowsBybreakDown = allRows.Where(row => row.DrillDowns[RowTimeDdIndex].Time.HasValue).GroupBy(item => item.DrillDowns, comparer);

            foreach (IGrouping<ItemCollection<ResultDrillDown>, ResultRow> rows in rowsBybreakDown)
            {
                foreach (ResultRow row in CalculateSeries(rows))
                {
                    yield return row;
                }
            }
        }

        private IEnumerable<ResultRow> CalculateSeries(IEnumerable<ResultRow> resultRows)
        {
            if (resultRows == null)
            {
                throw new ArgumentNullException("resultRows");
            }

            var result = new List<ResultRow>();
            var currentValues = new Queue<Tuple<DateTime, double[]>>();
            var comparer = new ResultRowsComparer(RowTimeDdIndex);
            // Sorting by time lets the loop below consume the rows in a single forward pass.
            ResultRow[] rows = resultRows.OrderBy(item => item, (IComparer<ResultRow>)comparer).ToArray();

            // Queues one array per row, indexed by series. A row whose cells are all null is not
            // queued, while a null cell in a queued row stays 0.
            Action<ResultRow, DateTime> AddValues = (row, date) =>
            {
                double[] values = new double[SeriesesCount];
                bool notNull = false;
                for (int i = 0; i < SeriesesCount; i++)
                {
                    if (row.Values[i].Value != null)
                    {
                        notNull = true;
                        values[i] = Convert.ToDouble(row.Values[i].Value);
                    }
                }

                if (notNull)
                {
                    currentValues.Enqueue(Tuple.Create(date, values));
                }
            };

            Func<ResultRow, DateTime> getRowTime = row =>
            {
                return row.DrillDowns[RowTimeDdIndex].Time.Value;
            };

            // End of the walk: the last row's interval start, unless show-all mode is on and a
            // right bound exists, in which case it is the bound's interval start.
            DateTime toTime = (OriginalParameters.ShowAllTimeIntervals == EShowAllTimeIntervals.None || Parameters.TimeInterval.Right == null) 
                ? getRowTime(rows[rows.Length - 1]).IntervalStart(CalculationInterval, Parameters.Calendar) 
                : Parameters.TimeInterval.Right.Value.IntervalStart(CalculationInterval, Parameters.Calendar);

            // The right bound is exclusive. With a daily step and a bound at midnight, toTime
            // would equal the bound, so stepping back one millisecond moves it to the previous
            // day's start.
            if (toTime >= Parameters.TimeInterval.Right)
            {
                toTime = Parameters.TimeInterval.Right.Value.AddMilliseconds(-1).IntervalStart(CalculationInterval, Parameters.Calendar);    
            }            

             // Without a timed result drill-down the walk covers only toTime, producing at most
             // one row.
             DateTime fromTime = ResultInterval != 0 
                                    ? getRowTime(rows[0]).IntervalStart(CalculationInterval, Parameters.Calendar)
                                    : toTime;

            // Clamps the start to the left bound, aligned to the step.
            if (fromTime < Parameters.TimeInterval.Left)
            {
                fromTime = Parameters.TimeInterval.Left.Value.IntervalStart(CalculationInterval, Parameters.Calendar);
            }

            int index = 0;
            ResultRow row = rows[index];
            DateTime rowTime = getRowTime(row);
            for (DateTime currrentDate = fromTime; currrentDate <= toTime; currrentDate = currrentDate.AddInterval(CalculationInterval, 1))
            {
                // A step is emitted when the step differs from the MA interval or show-all mode is
                // on. Otherwise it is emitted only when a row falls exactly on the step's start,
                // as set below.
                bool showAll = CalculationInterval != MaInterval || OriginalParameters.ShowAllTimeIntervals != EShowAllTimeIntervals.None;
                DateTime nextTime = currrentDate.AddInterval(CalculationInterval, 1);
                // The window is [nextTime - EfficientMovingAveragePeriod, nextTime). For a period
                // spanning three daily steps, the step at day D keeps rows from D-2 through D.
                DateTime minimumAllowedTime = nextTime - EfficientMovingAveragePeriod;
                // Consumes sorted rows up to the step's end. Once index reaches rows.Length,
                // rowTime keeps the last row's time and the index check ends the loop.
                while (rowTime < nextTime && index < rows.Length)
                {
                    if (rowTime == currrentDate)
                    {
                        showAll = true;
                    }

                    // Only rows that fall inside the current window are queued.
                    if (rowTime >= minimumAllowedTime)
                    {
                        AddValues(row, rowTime);
                    }

                    index++;
                    if (index < rows.Length)
                    { 
                        row = rows[index];
                        rowTime = getRowTime(row);
                    }
                }

                // Drops queued values from earlier steps that have slid out of the window.
                while (currentValues.Count > 0 && currentValues.Peek().Item1 < minimumAllowedTime)
                {
                    currentValues.Dequeue();
                }

                // A nonempty queue means at least one row was consumed, so index - 1 below is
                // valid and GetAverage never averages an empty set.
                if (showAll && currentValues.Count > 0)
                {
                    double[] values = GetAverage(currentValues.Select(item => item.Item2).AsCollection());
                    // Drill-downs come from the last consumed row, cut to the result's count so
                    // any extra time drill-down is dropped. Their timed entries are then re-dated
                    // to the step.
                    ResultDrillDown[] drillDowns = rows[index - 1].DrillDowns.Take(ResultDrillDowns.Count).ToArray();
                    UpdateDrillDownsDates(drillDowns, currrentDate, Parameters.Calendar);
                    var resultRow = new ResultRow(drillDowns, ToResultCells(values), false);
                    result.Add(resultRow);
                }
            }

            return result;
        }

        private IEnumerable<ResultCell> ToResultCells(double[] items)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            // Each average becomes a cell whose other fields are null.
            return items.Select(item => new ResultCell(item, null, null, null)).AsItemCollection();
        }

        private double[] GetAverage(ICollection<double[]> values)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            double[] result = new double[SeriesesCount];
            for (int index = 0; index < SeriesesCount; index++)
            {
                // Averages each series across all queued arrays. A window holding 2, 4 and 9 for
                // series 0 gives 5.
                result[index] = values.Average(item => item[index]);
            }

            return result;
        }

        private void UpdateDrillDownsDates(IList<ResultDrillDown> drillDowns, DateTime currentTime, CalendarOptions calendar)
        {
            if (drillDowns == null)
            {
                throw new ArgumentNullException("drillDowns");
            }

            for (int i = 0; i < drillDowns.Count; i++)
            {
                ResultDrillDown dd = drillDowns[i];
                // A timed entry is replaced by the step time aligned to its own frequency, and
                // other entries are kept. The array is changed in place, so the caller passes a
                // fresh copy made by ToArray.
                if (dd.IsTimed)
                {
                    drillDowns[i] = new ResultDrillDown(currentTime.IntervalStart(dd.Frequency.Value, calendar), dd.Frequency.Value);
                }
            }
        }
    }
}
