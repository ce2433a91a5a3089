/*
 * Fills gaps in time-based query results and, when the query has a custom calendar, keeps only
 * rows and intervals that fall in its working periods. GetRowsFilter builds a predicate from the
 * calendar's working ranges. FilterRows uses it to drop rows, and AddBaseValue uses it to skip
 * intervals while GetTimeDrillDownValues generates the time values. Process runs the filter on one
 * row set and, when asked, the later steps, among them InsertMissingRows. InsertMissingRows
 * crosses the generated time combinations with every distinct non-time combination, adds empty
 * rows where no data exists, and sorts again through ApplySort. Row sets are changed in place:
 * their collections are cleared and refilled, so the dictionary keeps the same collection objects.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing
{
    public static partial class ResultProcessing
    {
        /// <summary>
        /// Builds the interval predicate for all row sets from the timed drill-down with the
        /// smallest frequency code. Only with a custom calendar, at least one row set and a timed
        /// drill-down does it do real work; otherwise the predicate accepts everything.
        /// </summary>
        private static Func<DateTime, ETimeInterval, bool> GetRowsFilter(ItemSortedDictionary<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>> rows, ResultProcessingParameters processingParameters)
        {
            if (processingParameters == null) {
                throw new ArgumentNullException("processingParameters");
            }
            ObjectQueryParameters parameters = processingParameters.Parameters;
            QueryDrillDown timedDrillDown = ((IEnumerable<QueryDrillDown>)parameters.DrillDowns).Where<QueryDrillDown>((QueryDrillDown item) => item.Key.IsTimed).WithMin<QueryDrillDown, int>((QueryDrillDown item) => (int)item.Key.Frequency);
            if (parameters.CustomCalendar != null && rows.Count > 0 && timedDrillDown != null) {
                // Frequency codes above 12 are not checked against the calendar, here or in the
                // returned predicate.
                if ((int)timedDrillDown.Key.Frequency <= 12) {
                    DateTimeRange timeInterval = parameters.TimeInterval;
                    // Picks the non-empty row set that has a time column and the most drill-down
                    // keys; its rows give the actual time span of the data.
                    KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>> timedRows = ((IEnumerable<KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>>>)rows).Where<KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>>>((KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>> item) => {
                        if (item.Value.Count <= 0) {
                            return false;
                        }
                        return item.Key.Any<DrillDownKey>((DrillDownKey d) => d.IsTimed);
                    }).OrderByDescending<KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>>, int>((KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>> item) => item.Key.Count).FirstOrDefault<KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>>>();
                    // A default KeyValuePair has a null Key, which means no set qualified, so
                    // nothing is filtered.
                    if (timedRows.Key == null) {
                        return (DateTime start, ETimeInterval fr) => true;
                    }
                    int timeIndex = timedRows.Key.IndexOf(timedDrillDown.Key);
                    // An open end of the query interval becomes an infinite bound.
                    DateTime from = timeInterval.Left ?? DateTimeInterval.InfinityFrom;
                    DateTime to = timeInterval.Right ?? DateTimeInterval.InfinityTo;
                    // Unless every interval must be shown, the bounds shrink to the earliest and
                    // latest row time, so only the span that holds data is asked of the calendar.
                    if (parameters.ShowAllTimeIntervals != EShowAllTimeIntervals.All) {
                        // Index 0 exists because the chosen set was required to have rows.
                        DateTime minTime = timedRows.Value[0].DrillDowns[timeIndex].Time.Value;
                        DateTime maxTime = minTime;
                        foreach (ResultRow row in timedRows.Value) {
                            DateTime time = row.DrillDowns[timeIndex].Time.Value;
                            if (minTime > time) {
                                minTime = time;
                            }
                            if (maxTime < time) {
                                maxTime = time;
                            }
                        }
                        // Takes the later of the query start and the first row time, then moves it
                        // back to the start of its interval.
                        from = (minTime <= from ? from : minTime);
                        from = from.IntervalStart(timedDrillDown.Key.Frequency, parameters.Calendar);
                        to = (maxTime >= to ? to : maxTime);
                    }
                    // Runs in both branches, so the end always reaches the end of its interval.
                    to = to.IntervalEnd(timedDrillDown.Key.Frequency, parameters.Calendar);
                    CustomCalendarCalculation customCalendarCalculation = new CustomCalendarCalculation(new DateTime?(from), new DateTime?(to), new CustomCalendar[] { parameters.CustomCalendar });
                    DateTimeRange[] ranges = customCalendarCalculation.GetWorkingRanges(parameters.CustomCalendar.Name, from, to).ToArray<DateTimeRange>();
                    // Overlapping ranges compare as equal, so a binary search finds any working
                    // range that intersects the probe. Other ranges are ordered by start, using
                    // Right when Left is open. The search gives a correct answer only if the
                    // ranges are in ascending order and do not overlap.
                    Comparer<DateTimeRange> rangesComparer = Comparers.Create<DateTimeRange>((DateTimeRange first, DateTimeRange second) => {
                        if (first.Intersects(second, false) || second.Intersects(first, false)) {
                            return 0;
                        }
                        DateTime? firstStart = first.Left ?? first.Right;
                        DateTime? secondStart = second.Left ?? second.Right;
                        if (firstStart < secondStart) {
                            return -1;
                        }
                        return 1;
                    });
                    if (ranges.Any<DateTimeRange>())
                    {
                        // The predicate tests the whole interval of the given frequency that
                        // contains start. Example with monthly steps: a start of the 15th gives a
                        // probe from the 1st of that month to the 1st of the next. It is accepted
                        // if any working range overlaps that month.
                        return ((DateTime start, ETimeInterval frequency) => {
                            if ((int)frequency > 12) {
                                return true;
                            }
                            DateTime intervalStart = start.IntervalStart(frequency, parameters.Calendar);
                            DateTimeRange interval = new DateTimeRange(new DateTime?(intervalStart), new DateTime?(intervalStart.AddInterval(frequency, 1)));
                            return Array.BinarySearch<DateTimeRange>(ranges, interval, rangesComparer) >= 0;
                        });
                    }
                    // The calendar has no working ranges in the span, so every checked interval is
                    // rejected.
                    return (DateTime start, ETimeInterval fr) => false;
                }
            }
            return (DateTime start, ETimeInterval fr) => true;
        }

        /// <summary>
        /// Prepares one row set: rows outside the interval filter are dropped. With completely set,
        /// the set also gets the post-processing steps (time bounds, missing rows, fixed values,
        /// absent lines and cumulative values).
        /// </summary>
        private static void Process(KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>> resultSet, ResultProcessingParameters parameters, Func<DateTime, ETimeInterval, bool> intervalFilter, bool completely)
        {
            if (parameters == null) {
                throw new ArgumentNullException("parameters");
            }
            // Filtering runs on every call, even when completely is false.
            FilterRows(resultSet, parameters.Parameters, intervalFilter);
            if (completely) {
                AjustTimeBounds(resultSet, parameters);
                // Receives the same filter, so generated intervals skip the same non-working
                // periods as the dropped rows.
                InsertMissingRows(resultSet, parameters.Parameters, intervalFilter);
                ApplyFixedValues(resultSet, parameters);
                ApplyAbsentLines(resultSet, parameters);
                ApplyCumulativeValues(resultSet, parameters);
            }
        }

        /// <summary>
        /// Drops rows whose time falls in an interval the filter rejects. Only sets with a custom
        /// calendar and a time column of frequency code up to 12 are touched.
        /// </summary>
        private static void FilterRows(KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>> resultSet, ObjectQueryParameters parameters, Func<DateTime, ETimeInterval, bool> intervalFilter)
        {
            if (parameters == null) {
                throw new ArgumentNullException("parameters");
            }
            if (intervalFilter == null) {
                throw new ArgumentNullException("intervalFilter");
            }
            if (parameters.CustomCalendar != null && resultSet.Key.Any<DrillDownKey>((DrillDownKey item) => {
                if (!item.IsTimed) {
                    return false;
                }
                return (int)item.Frequency <= 12;
            })) {
                // The timed key with the smallest frequency code decides, just as in
                // GetRowsFilter, and its column position gives each row's time.
                DrillDownKey drillDownKey = ((IEnumerable<DrillDownKey>)resultSet.Key).Where<DrillDownKey>((DrillDownKey item) => item.IsTimed).WithMin<DrillDownKey, int>((DrillDownKey item) => (int)item.Frequency);
                int index = resultSet.Key.IndexOf(drillDownKey);
                List<ResultRow> filteredRows = ((IEnumerable<ResultRow>)resultSet.Value).Where<ResultRow>((ResultRow row) => intervalFilter(row.DrillDowns[index].Time.Value, drillDownKey.Frequency)).ToList<ResultRow>();
                // The collection is cleared and refilled only when a row was removed. Refilling
                // keeps the same collection object that the dictionary holds.
                if (resultSet.Value.Count != filteredRows.Count) {
                    resultSet.Value.Clear();
                    ((ICollection<ResultRow>)resultSet.Value).AddRange<ResultRow>(filteredRows);
                }
            }
        }

        /// <summary>
        /// Builds every time combination a complete result should contain, from the first to the
        /// last interval of the data, or of the query range when all intervals are requested. It
        /// also collects the rows whose main time is null. Returns null when nothing is to be
        /// generated.
        /// </summary>
        private static ResultProcessing.TimeDrillDownValues GetTimeDrillDownValues(KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>> resultSet, ObjectQueryParameters parameters, Func<DateTime, ETimeInterval, bool> intervalFilter, bool checkNulls)
        {
            if (parameters == null) {
                throw new ArgumentNullException("parameters");
            }
            if (intervalFilter == null) {
                throw new ArgumentNullException("intervalFilter");
            }
            ItemCollection<ResultRow> rows = resultSet.Value;
            // Generation is off, the set is empty, or its rows have no drill-downs.
            if (parameters.ShowAllTimeIntervals == EShowAllTimeIntervals.None || rows.Count == 0 || rows[0].DrillDowns.Count == 0)
            {
                return null;
            }
            // Pairs each timed key with its column position, ordered by frequency. Entry 0 drives
            // interval generation, and the order also matches the values inside each generated
            // time row.
            OrderedDictionary<DrillDownKey, int> indexes = ((IEnumerable<KeyValuePair<DrillDownKey, int>>)(
                from item in ((IEnumerable<DrillDownKey>)resultSet.Key).Select<DrillDownKey, KeyValuePair<DrillDownKey, int>>(new Func<DrillDownKey, int, KeyValuePair<DrillDownKey, int>>(Pair.Create<DrillDownKey, int>)).Where<KeyValuePair<DrillDownKey, int>>((KeyValuePair<DrillDownKey, int> item) => item.Key.IsTimed)
                orderby item.Key.Frequency
                select item)).ToOrderedDictionary<DrillDownKey, int>(null);
            // Returns null if none of the timed keys has an entry in the query's drill-downs
            // (every lookup gives null).
            if (!(from a in indexes.Select<KeyValuePair<DrillDownKey, int>, QueryDrillDown>((KeyValuePair<DrillDownKey, int> fvp) => parameters.DrillDowns[fvp.Key])
                  where a != null
                  select a).Select((QueryDrillDown a) => 1).Any<int>()) {
                return null;
            }
            Func<ResultRow, int, ResultDrillDown> selector = (ResultRow row, int index) => row.DrillDowns[index];
            KeyValuePair<DrillDownKey, int> firstTime = indexes[0];
            ETimeInterval frequency = firstTime.Key.Frequency;
            ResultDrillDown minimum = null;
            ResultDrillDown maximum = null;
            List<ItemCollection<ResultDrillDown>> nullRows = new List<ItemCollection<ResultDrillDown>>();
            // Scans the first time column for the earliest and latest values and, with checkNulls,
            // collects the drill-downs of rows without a time.
            foreach (ResultRow row in rows)
            {
                ResultDrillDown current = selector(row, firstTime.Value);
                DateTime? time = current.Time;
                if (checkNulls && !time.HasValue) {
                    nullRows.Add(row.DrillDowns);
                }
                // A row replaces the minimum when none is stored yet or the stored one has no
                // time. Comparisons with a null time are false, so otherwise a null-time row never
                // displaces a timed one. The same holds for the maximum.
                if ((object)minimum == null || !minimum.Time.HasValue || time < minimum.Time) {
                    minimum = current;
                }
                if ((object)maximum == null || !maximum.Time.HasValue || time > maximum.Time) {
                    maximum = current;
                }
            }
            if (minimum == null) {
                return null;
            }
            DateTimeInterval firstInterval = minimum.Interval(parameters);
            DateTime end = maximum.Interval(parameters).To;
            DateTimeInterval range = parameters.TimeInterval.ToInterval();
            // With all intervals requested and a bounded query range, the span grows to cover the
            // range ends as well as the data.
            if (parameters.ShowAllTimeIntervals == EShowAllTimeIntervals.All && !range.IsInfinity) {
                DateTimeInterval startInterval = GetFrequencyInterval(firstInterval.From, frequency, parameters);
                if (!range.IsFromInfinity && !startInterval.Contains(range.From)) {
                    // The earlier of the range start and the data start, aligned to its interval.
                    DateTime dateTime = range.From.Min(firstInterval.From);
                    firstInterval = GetFrequencyInterval(dateTime, frequency, parameters);
                }
                DateTimeInterval endInterval = GetFrequencyInterval(end, frequency, parameters);
                if (!range.IsToInfinity && !endInterval.Contains(range.To)) {
                    // Stepping back one tick puts an exclusive range end that falls exactly on a
                    // boundary into the interval before it, not the one after it. Max keeps the
                    // end from moving before the data's last interval.
                    DateTime dateTime = range.To.AddTicks(-1L).IntervalStart(frequency, parameters.Calendar).Max(endInterval.From);
                    end = GetFrequencyInterval(dateTime, frequency, parameters).To;
                }
                // A range end later than the last interval end extends the generation limit to it.
                if (!range.IsToInfinity && range.To > end) {
                    end = range.To;
                }
            }
            DateTime firstEnd = firstInterval.To;
            DateTime from = firstInterval.From;
            DateTime next = firstInterval.To;
            List<ResultDrillDown> baseValues = new List<ResultDrillDown>();
            // Emits interval starts until the next boundary reaches end. Example with monthly
            // steps, a first interval of January and end at April 1: the loop adds January and
            // February, and the check below adds March. If end were February 1, only January is
            // added.
            do {
                AddBaseValue(baseValues, new DateTime?(from), frequency, intervalFilter);
                from = next;
                next = next.AddInterval(frequency, 1);
            }
            while (next < end);
            // Adds the last interval, which the loop leaves out whenever the span is longer than
            // the first interval.
            if (firstEnd < end) {
                AddBaseValue(baseValues, new DateTime?(from), frequency, intervalFilter);
            }
            if (nullRows.Any<ItemCollection<ResultDrillDown>>()) {
                // A null-time base value is placed first so that rows without a time get their own
                // combination.
                baseValues.Insert(0, new ResultDrillDown(new DateTime?(), frequency));
            }
            List<ItemCollection<ResultDrillDown>> timeRows = new List<ItemCollection<ResultDrillDown>>();
            foreach (ResultDrillDown baseValue in baseValues) {
                ItemCollection<ResultDrillDown> values = new ItemCollection<ResultDrillDown>(indexes.Count) {
                    baseValue
                };
                // The other time columns, later in frequency order, take the base time aligned to
                // their own frequency. Max raises that value to the range start.
                for (int i = 1; i < indexes.Count; i++)
                {
                    DrillDownKey key = indexes[i].Key;
                    DateTime? baseTime = baseValue.Time;
                    DateTime? start = (baseTime.HasValue ? new DateTime?(baseTime.GetValueOrDefault().IntervalStart(key.Frequency, parameters.Calendar)) : new DateTime?());
                    values.Add(new ResultDrillDown(start.Max(new DateTime?(range.From)), key.Frequency));
                }
                timeRows.Add(values);
            }
            return new ResultProcessing.TimeDrillDownValues(indexes, timeRows, nullRows);
        }

        internal static void InsertMissingRows(KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>> resultSet, ObjectQueryParameters parameters, Func<DateTime, ETimeInterval, bool> intervalFilter)
        {
            if (parameters == null) {
                throw new ArgumentNullException("parameters");
            }
            if (intervalFilter == null) {
                throw new ArgumentNullException("intervalFilter");
            }
            // checkNulls is true, so rows without a time keep their non-time values in NullRows.
            ResultProcessing.TimeDrillDownValues timeDrillDownValues = ResultProcessing.GetTimeDrillDownValues(resultSet, parameters, intervalFilter, true);
            if (timeDrillDownValues == null) {
                return;
            }
            // Column positions of the non-time drill-downs; together with the time positions they
            // cover every column of the set.
            IReadOnlyList<int> scopeIndexes = ((IEnumerable<KeyValuePair<DrillDownKey, int>>)((IEnumerable<DrillDownKey>)resultSet.Key).Select<DrillDownKey, KeyValuePair<DrillDownKey, int>>(new Func<DrillDownKey, int, KeyValuePair<DrillDownKey, int>>(Pair.Create<DrillDownKey, int>)).Where<KeyValuePair<DrillDownKey, int>>((KeyValuePair<DrillDownKey, int> item) => !item.Key.IsTimed)).Select<KeyValuePair<DrillDownKey, int>, int>((KeyValuePair<DrillDownKey, int> item) => item.Value).ToReadOnlyList<int>();
            // Non-time combinations that occurred with a null time. Only these are paired with the
            // null-time base value.
            ISet<ICollection<ResultDrillDown>> scopeNulls = ((IEnumerable<ItemCollection<ResultDrillDown>>)timeDrillDownValues.NullRows).Select<ItemCollection<ResultDrillDown>, ItemCollection<ResultDrillDown>>((ItemCollection<ResultDrillDown> values) => {
                ItemCollection<ResultDrillDown> resultDrillDowns = new ItemCollection<ResultDrillDown>(scopeIndexes.Count);
                foreach (int index in scopeIndexes) {
                    resultDrillDowns.Add(values[index]);
                }
                return resultDrillDowns;
            }).ToHashSet<ICollection<ResultDrillDown>>(ResultProcessing.DrillDownCollectionComparer);
            IReadOnlyList<int> timeIndexes = timeDrillDownValues.Indexes.Values;
            // Distinct non-time combinations in order of first appearance, compared by value
            // through DrillDownCollectionComparer.
            List<ItemCollection<ResultDrillDown>> scopeValues = ((IEnumerable<ResultRow>)resultSet.Value).Select<ResultRow, ItemCollection<ResultDrillDown>>((ResultRow row) => {
                ItemCollection<ResultDrillDown> resultDrillDowns = new ItemCollection<ResultDrillDown>(scopeIndexes.Count);
                foreach (int index in scopeIndexes) {
                    resultDrillDowns.Add(row.DrillDowns[index]);
                }
                return resultDrillDowns;
            }).Distinct<ICollection<ResultDrillDown>>(ResultProcessing.DrillDownCollectionComparer).Cast<ItemCollection<ResultDrillDown>>().ToList<ItemCollection<ResultDrillDown>>();
            // Every time row is crossed with every non-time combination. Example: three months and
            // two regions give six keys, and if four rows exist, two empty rows are added.
            List<ItemCollection<ResultDrillDown>> allKeys = (
                from times in timeDrillDownValues.Rows
                from scopes in scopeValues
                let row = CombineDrillDowns(times, scopes, timeIndexes, scopeIndexes, scopeNulls)
                where row != null
                select row).ToList<ItemCollection<ResultDrillDown>>();
            // The generated keys form the outer side of the join, so they set the order. Each key
            // keeps all its existing rows, and a key with none gets one empty row sized like the
            // first row. That row exists because GetTimeDrillDownValues returned null for an empty
            // set. Existing rows whose key was not generated do not appear in the result.
            List<ResultRow> rows = allKeys.GroupJoin<ItemCollection<ResultDrillDown>, ResultRow, ICollection<ResultDrillDown>, KeyValuePair<ItemCollection<ResultDrillDown>, IEnumerable<ResultRow>>>(resultSet.Value, (ItemCollection<ResultDrillDown> item) => item, (ResultRow row) => row.DrillDowns, (ItemCollection<ResultDrillDown> key, IEnumerable<ResultRow> matches) => Pair.Create<ItemCollection<ResultDrillDown>, IEnumerable<ResultRow>>(key, matches.DefaultIfEmpty<ResultRow>()), ResultProcessing.DrillDownCollectionComparer).SelectMany<KeyValuePair<ItemCollection<ResultDrillDown>, IEnumerable<ResultRow>>, ResultRow>((KeyValuePair<ItemCollection<ResultDrillDown>, IEnumerable<ResultRow>> pair) => CompleteRows(pair, resultSet.Value[0].Values.Count)).ToList<ResultRow>();
            // The join order is time-major, so rows are sorted again by the query's ordering.
            IList<ResultRow> resultRows = ResultProcessing.ApplySort(resultSet.Key, parameters, rows);
            // Replaced in place so the dictionary keeps the same collection object.
            resultSet.Value.Clear();
            ((ICollection<ResultRow>)resultSet.Value).AddRange<ResultRow>(resultRows);
        }

        /// <summary>
        /// The interval of the given frequency that contains the date, in the query's calendar.
        /// </summary>
        private static DateTimeInterval GetFrequencyInterval(DateTime date, ETimeInterval frequency, ObjectQueryParameters parameters)
        {
            if (parameters == null) {
                throw new ArgumentNullException("parameters");
            }
            return date.Interval(frequency, parameters.Calendar);
        }

        /// <summary>
        /// Adds the time value of one base interval, unless the interval filter rejects the
        /// interval (for example a non-working period of a custom calendar).
        /// </summary>
        private static void AddBaseValue(ICollection<ResultDrillDown> baseValues, DateTime? from, ETimeInterval frequency, Func<DateTime, ETimeInterval, bool> intervalFilter)
        {
            if (baseValues == null) {
                throw new ArgumentNullException("baseValues");
            }
            if (intervalFilter == null) {
                throw new ArgumentNullException("intervalFilter");
            }
            // A value without a time is added without asking the filter.
            if (from.HasValue && !intervalFilter(from.Value, frequency)) {
                return;
            }
            baseValues.Add(new ResultDrillDown(from, frequency));
        }

        /// <summary>
        /// Puts one time combination and one non-time combination together in the column order of
        /// the set. The null-time combination is paired only with the non-time values that
        /// occurred with a null time; other pairs give null.
        /// </summary>
        private static ItemCollection<ResultDrillDown> CombineDrillDowns(ItemCollection<ResultDrillDown> times, ItemCollection<ResultDrillDown> scopes, IReadOnlyList<int> timeIndexes, IReadOnlyList<int> scopeIndexes, ISet<ICollection<ResultDrillDown>> scopeNulls)
        {
            if (times == null) {
                throw new ArgumentNullException("times");
            }
            if (scopes == null) {
                throw new ArgumentNullException("scopes");
            }
            if (timeIndexes == null) {
                throw new ArgumentNullException("timeIndexes");
            }
            if (scopeIndexes == null) {
                throw new ArgumentNullException("scopeIndexes");
            }
            if (scopeNulls == null) {
                throw new ArgumentNullException("scopeNulls");
            }
            // A null first time marks the null-time combination. It is paired only with non-time
            // values seen alongside a null time; every other pairing gives null and is skipped.
            if (times.Count > 0 && !times[0].Time.HasValue && !scopeNulls.Contains(scopes)) {
                return null;
            }
            // The array size equals the number of keys, since each key is either timed or not;
            // every slot is filled by one of the two loops.
            ResultDrillDown[] values = new ResultDrillDown[timeIndexes.Count + scopeIndexes.Count];
            for (int i = 0; i < timeIndexes.Count; i++) {
                values[timeIndexes[i]] = times[i];
            }
            for (int i = 0; i < scopeIndexes.Count; i++) {
                values[scopeIndexes[i]] = scopes[i];
            }
            return new ItemCollection<ResultDrillDown>(values.ToList());
        }

        /// <summary>
        /// Returns the existing rows of one drill-down combination, or, when it has none (the
        /// single null left by DefaultIfEmpty), a new row with empty cells.
        /// </summary>
        private static IEnumerable<ResultRow> CompleteRows(KeyValuePair<ItemCollection<ResultDrillDown>, IEnumerable<ResultRow>> pair, int valuesCount)
        {
            foreach (ResultRow row in pair.Value) {
                // DefaultIfEmpty leaves a single null for a key without rows; that null becomes a
                // row with valuesCount empty cells.
                yield return row ?? new ResultRow(pair.Key, Enumerable.Repeat(ResultCell.Empty, valuesCount), false);
            }
        }

        private static IList<ResultRow> ApplySort(ICollection<DrillDownKey> keys, ObjectQueryParameters parameters, IList<ResultRow> result)
        {
            if (keys == null) {
                throw new ArgumentNullException("keys");
            }
            if (parameters == null) {
                throw new ArgumentNullException("parameters");
            }
            if (result == null) {
                throw new ArgumentNullException("result");
            }
            // The first key, by column position, whose query drill-down has an ordering decides
            // the primary sort; keys before it play no part.
            int firstSort = ((IEnumerable<DrillDownKey>)keys).IndexOf(key => parameters.OrderBy.ContainsKey(parameters.DrillDowns[key]));
            if (firstSort < 0) {
                // No ordering applies, so a copy in the current order is returned.
                return result.ToList<ResultRow>();
            }
            SortOptions sortOptions = parameters.OrderBy[parameters.DrillDowns[keys.ElementAt<DrillDownKey>(firstSort)]];
            // Compares the drill-down values with the translation comparer, ascending or
            // descending as that ordering asks.
            IOrderedEnumerable<ResultRow> resultRows = (sortOptions.IsDescending ? result.OrderByDescending<ResultRow, ResultDrillDown>((ResultRow item) => item.DrillDowns[firstSort], ResultDrillDown.ByTranslationComparer) : result.OrderBy<ResultRow, ResultDrillDown>((ResultRow item) => item.DrillDowns[firstSort], ResultDrillDown.ByTranslationComparer));
            // Each later key is passed in turn to the other ApplySort overload, together with the
            // ordering built so far.
            return ((IEnumerable<ResultRow>)((IEnumerable<DrillDownKey>)keys).Skip<DrillDownKey>(firstSort + 1).Aggregate<DrillDownKey, IOrderedEnumerable<ResultRow>>(resultRows, (IOrderedEnumerable<ResultRow> current, DrillDownKey drillDown) => ResultProcessing.ApplySort(current, drillDown, keys, parameters))).ToList<ResultRow>();
        }
    }
}
