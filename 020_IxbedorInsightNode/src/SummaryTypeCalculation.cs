/*
 * Computes running totals of series values for each time interval of a result table, restarting
 * them at each summary-type period. The constructor derives the shared state: the summary type of
 * the first series that has one, its period interval, and the timed drill-down that gives the row
 * time, whose index and frequency set the step between output rows. CalculateSummaryType takes the
 * cached partial rows, groups them by drill-downs and passes each group to CalculateSeries.
 * CalculateSeries walks the sorted rows interval by interval, carries totals across gaps and emits
 * rows through AddRow.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataProcessing;
using JetBrains.Annotations;

namespace Ixbedor.Insight.Node
{
   sealed class SummaryTypeCalculation
   {
      public SummaryTypeCalculation([NotNull] ResultTable table, [NotNull] ObjectQueryParameters originalParameters,
                                    [NotNull] IList<QueryDrillDown> resultDrillDowns, [NotNull] ObjectQueryParameters parameters)
      {
         if (table == null) throw new ArgumentNullException("table");
         if (originalParameters == null) throw new ArgumentNullException("originalParameters");
         if (resultDrillDowns == null) throw new ArgumentNullException("resultDrillDowns");
         if (parameters == null) throw new ArgumentNullException("parameters");

         SourceTable = table;
         OriginalParameters = originalParameters;
         Parameters = parameters;
         ResultDrillDowns = resultDrillDowns;
         // First throws when no original series has a summary type.
         SummaryType = OriginalParameters.Serieses.First(s => s.SummaryType.HasValue).SummaryType.Value;
         // The counter arrays and output cells have this many entries, read from the start of each
         // row's Values.
         SeriesesCount = Parameters.AllSerieses.Count;
         StFrequency = SummaryType.ToFrequency();
         StInterval = StFrequency.ToTimeInterval();
         // This picks the timed drill-down with the lowest Frequency value as the row time; First
         // throws when no drill-down is timed.
         QueryDrillDown rowTimeDrillDown = ResultDrillDowns.Where(i => i.Key.IsTimed).OrderBy(i => i.Key.Frequency).First();
         ResultInterval = rowTimeDrillDown.Key.Frequency;
         RowTimeDdIndex = ResultDrillDowns.IndexOf(rowTimeDrillDown);
         // A row without a time value would throw here, which is why CalculateSummaryType drops
         // such rows first.
         GetRowTime = row => row.DrillDowns[RowTimeDdIndex].Time.Value;
      }

      [NotNull]
      ResultTable SourceTable { get; set; }

      [NotNull]
      ObjectQueryParameters OriginalParameters { get; set; }

      [NotNull]
      ObjectQueryParameters Parameters { get; set; }

      [NotNull]
      [ItemNotNull]
      IList<QueryDrillDown> ResultDrillDowns { get; set; }

      ETimeInterval ResultInterval { get; set; }

      int RowTimeDdIndex { get; set; }

      Frequency StFrequency { get; set; }

      ETimeInterval StInterval { get; set; }

      ESummaryType SummaryType { get; set; }

      int SeriesesCount { get; set; }

      [NotNull]
      Func<ResultRow, DateTime> GetRowTime { get; set; }

      [NotNull]
      [ItemNotNull]
      public IEnumerable<ResultRow> CalculateSummaryType()
      {
         // delete all time ResultDrillDowns
         ItemCollection<DrillDownKey> partialKey = Parameters.DrillDowns.Select(item => item.Key).AsItemCollection();
         // The dictionary indexer throws KeyNotFoundException when no rows are cached under these
         // drill-down keys.
         ItemCollection<ResultRow> cachedRows = ((IDictionary<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>>)SourceTable.PartialRows)[partialKey];

         // group by Non-Time Attributes
         DrillDownCollectionEqualityComparer nonTimeComparer = new DrillDownCollectionEqualityComparer(partialKey, partialKey);
         IEnumerable<IGrouping<ItemCollection<ResultDrillDown>, ResultRow>> groups =
            cachedRows.Where(row => row.DrillDowns[RowTimeDdIndex].Time.HasValue).GroupBy(item => item.DrillDowns, nonTimeComparer);

         // apply calculation for every group
         foreach (var group in groups)
         {
            // GroupBy never yields an empty group, which CalculateSeries needs when it reads
            // rows[0]. Rows are yielded lazily, so a group is only computed when the caller
            // enumerates that far.
            foreach (ResultRow row in CalculateSeries(group))
            {
               yield return row;
            }
         }
      }

      /// <summary>
      /// Emits one row for each interval whose totals are not all zero. Example with monthly rows,
      /// yearly periods, the interval January to April, and rows January = 2 and March = 3: January
      /// emits 2, the gap emits February with the carried 2, March adds 3 and emits 5, and the
      /// final fill emits April with 5.
      /// </summary>
      [NotNull]
      [ItemNotNull]
      IEnumerable<ResultRow> CalculateSeries([NotNull] [ItemNotNull] IEnumerable<ResultRow> resultRows)
      {
         if (resultRows == null) throw new ArgumentNullException("resultRows");

         var result = new List<ResultRow>();
         var comparerByRowTime = new ResultRowsComparer(RowTimeDdIndex);
         ResultRow[] rows = resultRows.ToArray();
         // The walk only moves forward, so unsorted rows would be misread as lying before the
         // interval.
         Array.Sort(rows, comparerByRowTime);

         // A user-defined interval takes precedence over the query's time interval.
         DateTimeRange userDefInterval = OriginalParameters.MetricIntervalOptions.UserDefinedInterval ?? OriginalParameters.TimeInterval;
         DateTime currentTime = userDefInterval.IsLeftInfinity ? GetRowTime(rows[0]) : userDefInterval.Left.Value;
         // The right bound is exclusive: one tick is taken off before snapping, so a bound of
         // April 1 with monthly rows makes March 1 the last interval.
         DateTime lastTime = userDefInterval.IsRightInfinity
                                ? GetRowTime(rows.Last())
                                : (userDefInterval.Right.Value - TimeSpan.FromTicks(1)).IntervalStart(ResultInterval, Parameters.Calendar);
         DateTime startIntervalForSummaryType = currentTime.IntervalStart(StInterval, Parameters.Calendar);
         double[] summaryTypeCounters = new double[SeriesesCount];
         int i = 0;
         // Only the non-time drill-downs of this row are kept; AddRow replaces every timed one.
         ResultRow templateRow = rows[0];

         while (currentTime <= lastTime && i < rows.Length)
         {
            ResultRow row = rows[i];
            DateTime rowTime = GetRowTime(row);
            // Rows before the interval are added without being emitted, so the first emitted total
            // already includes them.
            if (rowTime < currentTime)
            {
               // aggregate row if it date before interval
               for (int n = 0; n < SeriesesCount; n++)
               {
                  if (row.Values[n].Value != null)
                  {
                     summaryTypeCounters[n] += Convert.ToDouble(row.Values[n].Value);
                  }
               }

               ++i;
               continue;
            }

            // if row is outside interval on next row
            while (currentTime < rowTime)
            {
               // check if new summarytype-period started
               if (currentTime.IntervalStart(StInterval, Parameters.Calendar) != startIntervalForSummaryType)
               {
                  for (int n = 0; n < SeriesesCount; n++)
                  {
                     summaryTypeCounters[n] = 0;
                  }

                  currentTime = rowTime;
                  startIntervalForSummaryType = currentTime.IntervalStart(StInterval, Parameters.Calendar);
                  break;
               }

               // Gap intervals repeat the totals carried within the current period.
               if (summaryTypeCounters.Any(item => item != 0))
               {
                  AddRow(result, templateRow, currentTime, summaryTypeCounters);
               }

               // go to next interval
               currentTime = currentTime.IntervalEnd(ResultInterval, Parameters.Calendar);
            }

            // check if new sumtype-period started
            DateTime newStartIntervalForSummaryType = currentTime.IntervalStart(StInterval, Parameters.Calendar);
            if (newStartIntervalForSummaryType != startIntervalForSummaryType)
            {
               // reset summary counter and start date
               for (int n = 0; n < SeriesesCount; n++)
               {
                  summaryTypeCounters[n] = 0;
               }

               startIntervalForSummaryType = newStartIntervalForSummaryType;
            }

            // aggregate row if it date after interval
            for (int n = 0; n < SeriesesCount; n++)
            {
               if (row.Values[n].Value != null)
               {
                  summaryTypeCounters[n] += Convert.ToDouble(row.Values[n].Value);
               }
            }

            // add new row if start new interval
            if (summaryTypeCounters.Any(item => item != 0))
            {
               // The emitted total includes every earlier row of the same period, not only this
               // row.
               AddRow(result, templateRow, currentTime, summaryTypeCounters);
            }

            // i stays on the last index rather than passing it, so the walk ends through the
            // branches below. Because of this, i reaches rows.Length only through the
            // before-interval branch.
            if (i < rows.Length - 1)
            {
               ++i;
            }
            else if (summaryTypeCounters.Any(item => item != 0))
            {
               // generate lefts rows
               for (currentTime = currentTime.IntervalEnd(ResultInterval, Parameters.Calendar);
                    currentTime <= lastTime;
                    currentTime = currentTime.IntervalEnd(ResultInterval, Parameters.Calendar))
               {
                  // Filling stops at the end of the current period, where the totals would reset.
                  if (currentTime.IntervalStart(StInterval, Parameters.Calendar) != startIntervalForSummaryType)
                  {
                     break;
                  }

                  AddRow(result, templateRow, currentTime, summaryTypeCounters);
               }

               break;
            }
            else
            {
               break;
            }

            // Steps one result interval past the row just emitted.
            currentTime = currentTime.IntervalEnd(ResultInterval, Parameters.Calendar);
         }

         // When every row lies before the interval start, their carried total fills the interval
         // up to lastTime as after a last row, until the current summary period ends.
         for (; i == rows.Length && summaryTypeCounters.Any(item => item != 0) && currentTime <= lastTime
                && currentTime.IntervalStart(StInterval, Parameters.Calendar) == startIntervalForSummaryType;
              currentTime = currentTime.IntervalEnd(ResultInterval, Parameters.Calendar))
         {
            AddRow(result, templateRow, currentTime, summaryTypeCounters);
         }

         return result;
      }

      /// <summary>
      /// Builds an output row from a fresh array of the template's drill-downs, so the template row
      /// keeps its own drill-downs, with one double cell per series.
      /// </summary>
      void AddRow([NotNull] List<ResultRow> rows, [NotNull] ResultRow templateRow, DateTime dateTime, [NotNull] double[] values)
      {
         if (rows == null) throw new ArgumentNullException("rows");
         if (templateRow == null) throw new ArgumentNullException("templateRow");
         if (values == null) throw new ArgumentNullException("values");

         ResultDrillDown[] drillDowns = templateRow.DrillDowns.ToArray();
         UpdateDrillDownsDates(drillDowns, dateTime, Parameters.Calendar);
         var resultCells = new ResultCell[SeriesesCount];
         for (int i = 0; i < SeriesesCount; ++i)
         {
            // Each value is copied into its cell, so later changes to the shared counter array
            // leave rows already added unchanged.
            resultCells[i] = new ResultCell(values[i]);
         }

         var newResultRow = new ResultRow(drillDowns, resultCells);
         rows.Add(newResultRow);
      }

      /// <summary>
      /// Each timed drill-down is replaced by one starting at the interval that holds currentTime,
      /// at that drill-down's own frequency, so a yearly drill-down next to monthly rows gets the
      /// start of the year. Entries that are not timed stay as they are.
      /// </summary>
      void UpdateDrillDownsDates([NotNull] ResultDrillDown[] drillDowns, DateTime currentTime, CalendarOptions calendar)
      {
         if (drillDowns == null) throw new ArgumentNullException("drillDowns");

         for (int i = 0; i < drillDowns.Length; ++i)
         {
            ResultDrillDown item = drillDowns[i];
            if (item.IsTimed)
            {
               drillDowns[i] = new ResultDrillDown(currentTime.IntervalStart(item.Frequency.Value, calendar), item.Frequency.Value);
            }
         }
      }
   }
}
