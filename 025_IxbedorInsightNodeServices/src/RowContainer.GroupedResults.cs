/*
 * Collects row ranges into groups and turns them into result groupings, in two stages. In the date
 * stage, entries are bucketed in DateResult by interval start. Any call that needs model groups
 * first moves to the model stage. That conversion keys each bucket by its first row and sets
 * DateResult to null, after which date additions throw. Group<TDimension>, reached through
 * GroupMethodInfo, splits every model group by a dimension's values. GetResult finally wraps each
 * group's ranges as an IGrouping.
 */
namespace Ixbedor.Insight.Node.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.Common.TypeUtils;
    using IxbeDor.Insight.DataProcessing;

    internal sealed partial class RowContainer<TModel>
    {
        internal sealed class GroupedResult
        {
            /// <summary>
            /// Group is a generic method definition, so it must be closed with MakeGenericMethod
            /// before it can be invoked. First throws if no declared non-public instance method has
            /// that name.
            /// </summary>
            internal static readonly MethodInfo GroupMethodInfo = typeof(GroupedResult)
                .GetMethods(BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance)
                .First(item => item.Name == nameof(Group));

            /// <summary>
            /// Starts in the date stage with an empty DateResult and a null ModelResult. A null
            /// groupInterval makes Add(date, ...) throw, but AddSingleSegment still works.
            /// </summary>
            public GroupedResult(
                IList<RowSet> rowSets,
                ETimeInterval? groupInterval,
                CalendarOptions calendar,
                LogWriter log = null)
            {
                this.RowSets = rowSets;
                this.GroupInterval = groupInterval;
                this.Log = log;
                this.Calendar = calendar;
                this.DateResult = new Dictionary<DateTime, ICollection<IndexInfo<int>>>();
            }

            /// <summary>
            /// Leaves both dictionaries null, so callers must set them in an object initializer, as
            /// CreateForAggregation does.
            /// </summary>
            private GroupedResult(IList<RowSet> rowSets, CalendarOptions calendar, LogWriter log = null)
            {
                this.RowSets = rowSets;
                this.Log = log;
                this.Calendar = calendar;
            }

            private ETimeInterval? GroupInterval { get; set; }

            private IList<RowSet> RowSets { get; set; }

            private IDictionary<DateTime, ICollection<IndexInfo<int>>> DateResult { get; set; }

            private IDictionary<TModel, ICollection<IndexInfo<int>>> ModelResult { get; set; }

            private CalendarOptions Calendar { get; set; }

            private LogWriter Log { get; set; }

            /// <summary>
            /// Starts directly in the model stage, so Add(date, ...) and AddSingleSegment both
            /// throw "Date stage is finished" on this instance.
            /// </summary>
            internal static GroupedResult CreateForAggregation(
                IList<RowSet> rowSets,
                CalendarOptions calendar,
                LogWriter log = null)
            {
                return new GroupedResult(rowSets, calendar, log)
                {
                    ModelResult = new Dictionary<TModel, ICollection<IndexInfo<int>>>(),
                    DateResult = null
                };
            }

            /// <summary>
            /// Merges another result's model groups into this one, which must already be in the
            /// model stage. If the other result is still in the date stage, it is converted first,
            /// and that mutates it. A key new to this result takes over the other's collection
            /// instance. For an existing key, the other's entries are appended; for example, 2
            /// entries plus 3 gives 5 under one model.
            /// </summary>
            public void Add(GroupedResult result)
            {
                if (result == null)
                {
                    throw new ArgumentNullException(nameof(result));
                }

                if (result.ModelResult == null)
                {
                    result.ConvertDateResultToModelResult();
                }

                foreach (var item in result.ModelResult)
                {
                    ICollection<IndexInfo<int>> indexInfos;
                    if (!this.ModelResult.TryGetValue(item.Key, out indexInfos))
                    {
                        this.ModelResult.Add(item);
                    }
                    else
                    {
                        indexInfos.AddRange(item.Value);
                    }
                }
            }

            /// <summary>
            /// Dates are replaced by IntervalStart for the group interval and calendar, so dates
            /// with the same interval start share one list. The stage check comes before the
            /// interval check.
            /// </summary>
            public void Add(DateTime date, IndexInfo<int> indexInfo)
            {
                if (this.DateResult == null)
                {
                    throw new InvalidOperationException("Date stage is finished");
                }

                if (this.GroupInterval == null)
                {
                    throw new InvalidOperationException("Can't add date interval when not grouping by dates");
                }

                date = date.IntervalStart(this.GroupInterval.Value, this.Calendar);

                ICollection<IndexInfo<int>> indexInfos;
                if (!this.DateResult.TryGetValue(date, out indexInfos))
                {
                    indexInfos = new List<IndexInfo<int>>();
                    this.DateResult.Add(date, indexInfos);
                }

                indexInfos.Add(indexInfo);
            }

            /// <summary>
            /// Filters whichever stage is active, replacing each group's entries with the filter's
            /// output. Keys are copied to an array because assigning through the indexer while
            /// enumerating Keys would invalidate the enumerator. A group filtered to empty keeps
            /// its key. In the date stage, the later conversion drops such groups.
            /// </summary>
            public void FilterSegments(
                Func<IEnumerable<IndexInfo<int>>, IEnumerable<IndexInfo<int>>> filterProc)
            {
                if (filterProc == null)
                {
                    throw new ArgumentNullException("filterProc");
                }

                if (this.DateResult != null)
                {
                    foreach (var date in this.DateResult.Keys.ToArray())
                    {
                        this.DateResult[date] = filterProc(this.DateResult[date]).AsCollection();
                    }
                }
                else
                {
                    foreach (var model in this.ModelResult.Keys.ToArray())
                    {
                        this.ModelResult[model] = filterProc(this.ModelResult[model]).AsCollection();
                    }
                }
            }

            /// <summary>
            /// Stores the whole list as one bucket under DateTime.MinValue without needing a group
            /// interval. The list is not copied. A second call, or an existing MinValue bucket,
            /// makes Dictionary.Add throw ArgumentException.
            /// </summary>
            internal void AddSingleSegment(IList<IndexInfo<int>> indexInfos)
            {
                if (indexInfos == null)
                {
                    throw new ArgumentNullException(nameof(indexInfos));
                }

                if (this.DateResult == null)
                {
                    throw new InvalidOperationException("Date stage is finished");
                }

                this.DateResult.Add(DateTime.MinValue, indexInfos);
            }

            /// <summary>
            /// Splits every current model group by the values of one dimension. The groups are
            /// rebuilt into a fresh dictionary, which then replaces ModelResult. The mapping object
            /// is cast to IndexInfo&lt;TDimension&gt;[]. Add throws if two sub-groups produce the
            /// same representative model.
            /// </summary>
            private void Group<TDimension>(string dimensionId, object dimensionIndexSetMapping, IndexInfo<int>[] rangeMappings)
            {
                if (this.ModelResult == null)
                {
                    this.ConvertDateResultToModelResult();
                }

                var valueMappings = dimensionIndexSetMapping as IndexInfo<TDimension>[];
                var newModels = new Dictionary<TModel, ICollection<IndexInfo<int>>>();
                foreach (var item in this.ModelResult)
                {
                    foreach (var newItem in this.SplitRange(item.Value, valueMappings, rangeMappings))
                    {
                        newModels.Add(newItem.Key, newItem.Value);
                    }
                }

                this.ModelResult = newModels;
            }

            /// <summary>
            /// Each value mapping's Range selects a slice of rangeMappings, the ranges of rows
            /// holding that value. For example, Start 3 and Length 2 selects entries 3 and 4. That
            /// slice is intersected with the group's ranges, and each non-empty intersection yields
            /// a sub-group keyed by its first row. The source is materialised once because it is
            /// intersected once per value. Being an iterator, the method runs only as Group
            /// enumerates it.
            /// </summary>
            private IEnumerable<KeyValuePair<TModel, IList<IndexInfo<int>>>> SplitRange<TDimension>(
                IEnumerable<IndexInfo<int>> source,
                IList<IndexInfo<TDimension>> valueMappings,
                IndexInfo<int>[] rangeMappings)
            {
                var sourceList = source as IList<IndexInfo<int>> ?? source.ToList();

                foreach (var valueMapping in valueMappings)
                {
                    var mapping = new ArraySegment<IndexInfo<int>>(
                        rangeMappings,
                        valueMapping.Range.Start,
                        valueMapping.Range.Length);
                    var indexes = GetListIntersection(sourceList, mapping).ToList();
                    if (indexes.Count > 0)
                    {
                        yield return
                            new KeyValuePair<TModel, IList<IndexInfo<int>>>(
                                this.GetRow(indexes[0].Value, indexes[0].Range.Start),
                                indexes);
                    }
                }
            }

            /// <summary>
            /// rowSetIndex picks the row set and position picks the row within it, matching the
            /// IndexInfo layout of Value and Range.Start.
            /// </summary>
            private TModel GetRow(int rowSetIndex, int position)
            {
                return this.RowSets[rowSetIndex].Rows[position];
            }

            /// <summary>
            /// Each non-empty bucket is keyed by the model at its first entry's start; empty
            /// buckets are dropped. Dictionary.Add throws if two buckets start with equal models.
            /// </summary>
            private void ConvertDateResultToModelResult()
            {
                this.ModelResult = new Dictionary<TModel, ICollection<IndexInfo<int>>>(this.DateResult.Count);
                foreach (var item in this.DateResult)
                {
                    if (item.Value.Any())
                    {
                        var first = item.Value.First();
                        this.ModelResult.Add(this.GetRow(first.Value, first.Range.Start), item.Value);
                    }
                }

                // Clearing DateResult is what marks the date stage as finished for Add and
                // AddSingleSegment.
                this.DateResult = null;
            }

            /// <summary>
            /// Ensures the model stage, then times the conversion. The log reports the group count
            /// and the sum of all range lengths; groups with ranges of 3, and of 5 and 2, log 2
            /// groups and 10 records. Each group's ranges are expanded by RangesToChunked with
            /// rowFilters and an uncancellable default token.
            /// </summary>
            public IList<IGrouping<TModel, TModel>> GetResult(RowContainerProcessFilterCollection<TModel> rowFilters)
            {
                if (this.ModelResult == null)
                {
                    this.ConvertDateResultToModelResult();
                }

                using (this.Log.StartStopwatch(
                    "GroupedResult.GetResult for {0} groups / {1} total records", 
                    this.ModelResult.Count,
                    this.ModelResult.Sum(i => i.Value.Sum(j => j.Range.Length))))
                {
                    var result = new List<IGrouping<TModel, TModel>>(this.ModelResult.Count);
                    foreach (var item in this.ModelResult)
                    {
                        result.Add(
                            new ResultGrouping(item.Key, RangesToChunked(this.RowSets, item.Value, rowFilters, default(System.Threading.CancellationToken))));
                    }

                    return result;
                }
            }
        }
    }
}
