/*
 * Turns a query's drill-downs and series into grouping levels. Each level pairs a set of
 * drill-down keys with the series computed at that grouping and with the series' positions in the
 * query's series list. The record, auto-metric and metric-pool builders differ in which drill-down
 * prefixes become levels and in how series are split. Each builder has a local addLevel closure
 * that appends to shared additive and not-additive lists. Both lists are then sorted by key count,
 * most detailed first, and wrapped in an AggregateLevels.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node
{
    /// <summary>Represents aggregate level builder.</summary>
    public static class AggregateLevelsBuilder
    {
        #region Public methods

        /// <summary>Builds levels for record query.</summary>
        /// <exception cref="ArgumentNullException">Parameters are null.</exception>
        /// <exception cref="ArgumentException">Query isn't record query.</exception>
        public static AggregateLevels BuildForRecord(ObjectQueryParameters parameters, bool supportAdditive = true)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            if (!parameters.IsRecordQuery())
            {
                throw new ArgumentException("!parameters.IsRecordQuery()");
            }

            // Sorting by Level lets every later prefix of this list hold exactly the drill-downs
            // up to some level, which the many-drilldowns loop relies on. OrderBy is stable, so
            // items with the same level keep their query order.
            var drillDowns = parameters.DrillDowns.OrderBy(item => item.Level).ToList();
            var series = parameters.Serieses.ToList();
            var additive = new List<Level>();
            var notadditive = new List<Level>();
            // True only when DisplayRecordsOnLatestLevel is set and either there are no
            // drill-downs or the given set reaches the deepest level. For example, with levels
            // 1,1,2, a set whose highest level is 2 maps to records and a set whose highest is 1
            // does not.
            Func<ICollection<QueryDrillDown>, bool> mapRecords = items =>
            {
                Func<QueryDrillDown, int> itemLevel = item => item.Level;
                return parameters.DisplayRecordsOnLatestLevel &&
                    ((drillDowns.Count == 0) ||
                     ((items.Count != 0) &&
                      (items.Max(itemLevel) == drillDowns[drillDowns.Count - 1].Level)));
            };
            // A level mapped to records, or any level when the query has no series, is added whole
            // without a split. It goes to the additive list only when supportAdditive is true.
            Action<ICollection<QueryDrillDown>, IList<QuerySeries>, IList<int>, bool> addLevel = (dd, sr, indexes, toRecords) =>
            {
                var keys = dd.Select(item => item.Key).ToList();
                if (toRecords || !series.Any())
                {
                    (supportAdditive ? additive : notadditive).Add(Level.Create(keys, series, indexes, toRecords));
                    return;
                }

                var sadditive = new List<QuerySeries>();
                var iadditive = new List<int>();
                var snotadditive = new List<QuerySeries>();
                var inotadditive = new List<int>();

                // sr and indexes are parallel, since indexes[i] is the position of sr[i] in the
                // query's series list. Each split therefore keeps its series matched to their
                // original positions.
                for (int i = 0; i < sr.Count; i++)
                {
                    var item = sr[i];
                    AggregationKind kind = item.RollUpMethod.RollUpType.ToAggregationKind();

                    // With supportAdditive false every series lands in the not-additive group.
                    // CountAll is kept out of the additive group even when IsAdditive reports it
                    // as additive.
                    if (supportAdditive && kind.IsAdditive() && (kind != AggregationKind.CountAll))
                    {
                        sadditive.Add(item);
                        iadditive.Add(indexes[i]);
                    }
                    else
                    {
                        snotadditive.Add(item);
                        inotadditive.Add(indexes[i]);
                    }
                }

                // A group with no series creates no level, so one grouping yields zero, one or two
                // levels.
                if (sadditive.Any())
                {
                    additive.Add(Level.Create(keys, sadditive, iadditive, false));
                }

                if (snotadditive.Any())
                {
                    notadditive.Add(Level.Create(keys, snotadditive, inotadditive, false));
                }
            };

            // No aggregation
            if (parameters.CalculateTotalsMode.HasFlag(CalculateTotalsMode.Totals))
            {
                // Totals level: no keys, every series at positions 0..n-1, and never mapped to
                // records.
                addLevel(new Collection<QueryDrillDown>(), series, Enumerable.Range(0, series.Count).ToList(), false);
            }

            // Because the list is sorted, equal first and last levels mean all drill-downs share
            // one level. That case gets a single level, whose record mapping comes straight from
            // DisplayRecordsOnLatestLevel.
            if ((drillDowns.Count == 0) || (drillDowns[0].Level == drillDowns[drillDowns.Count - 1].Level))
            {
                // First or the only one drilldown
                addLevel(drillDowns, series, Enumerable.Range(0, series.Count).ToList(), parameters.DisplayRecordsOnLatestLevel);
            }
            else
            {
                // Many drilldowns
                for (int i = 0; i < drillDowns.Count; )
                {
                    int take = drillDowns[i].Level;
                    var templateItems = new List<QueryDrillDown>(); // Drill down fields except levels lower than the current treated level
                    for (int index = 0; (index < drillDowns.Count) && (drillDowns[index].Level <= take); index++)
                    {
                        templateItems.Add(drillDowns[index]);
                    }
                    var templateSeries = new List<QuerySeries>();
                    var indexes = new List<int>();
                    for (int j = 0; j < series.Count; j++)
                    {
                        var item = series[j];
                        // Series also carry a Level and join only the groupings at or below their
                        // own level, keeping their original index.
                        if (item.Level <= take)
                        {
                            templateSeries.Add(item);
                            indexes.Add(j);
                        }
                    }

                    bool toRecords = mapRecords(templateItems);
                    addLevel(templateItems, templateSeries, indexes, toRecords);

                    // The prefix always contains drillDowns[i] itself, so its length is greater
                    // than i and the loop always moves forward.
                    i = templateItems.Count;
                }
            }

            // Levels with more keys come first, which puts the totals level last.
            // OrderByDescending is stable, so levels with equal key counts keep the order they
            // were added in.
            additive = additive.OrderByDescending(item => item.DrillDowns.Count).ToList();
            notadditive = notadditive.OrderByDescending(item => item.DrillDowns.Count).ToList();

            return new AggregateLevels(additive, notadditive);
        }

        /// <summary>Builds levels for autometric query.</summary>
        /// <exception cref="ArgumentNullException">Parameters are null.</exception>
        public static AggregateLevels BuildForAutoMetric(ObjectQueryParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            // Unlike the record builder, drill-downs are used in their given order, without
            // sorting by Level.
            var drillDowns = parameters.DrillDowns;
            var series = parameters.Serieses.ToList();
            var additive = new List<Level>();
            var notadditive = new List<Level>();
            Action<ICollection<QueryDrillDown>, IList<QuerySeries>, IList<int>> addLevel = (dd, sr, indexes) =>
            {
                var keys = dd.Select(item => item.Key).ToList();

                var sadditive = new List<QuerySeries>();
                var iadditive = new List<int>();
                var snotadditive = new List<QuerySeries>();
                var inotadditive = new List<int>();

                for (int i = 0; i < sr.Count; i++)
                {
                    var item = sr[i];
                    AggregationKind kind = item.RollUpMethod.RollUpType.ToAggregationKind();

                    // There is no supportAdditive switch here. Additive kinds other than CountAll
                    // always go to the additive list.
                    if (kind.IsAdditive() && (kind != AggregationKind.CountAll))
                    {
                        sadditive.Add(item);
                        iadditive.Add(indexes[i]);
                    }
                    else
                    {
                        snotadditive.Add(item);
                        inotadditive.Add(indexes[i]);
                    }
                }

                if (sadditive.Any())
                {
                    additive.Add(Level.Create(keys, sadditive, iadditive, false));
                }

                if (snotadditive.Any())
                {
                    notadditive.Add(Level.Create(keys, snotadditive, inotadditive, false));
                }
            };

            // No aggregation
            if (parameters.CalculateTotalsMode.HasFlag(CalculateTotalsMode.Totals))
            {
                addLevel(new Collection<QueryDrillDown>(), series, Enumerable.Range(0, series.Count).ToList());
            }

            // Every level gets the full series list and the same indexes 0..n-1.
            var indexes = Enumerable.Range(0, series.Count).ToList();
            // One level per prefix, from all drill-downs down to the first one alone. For example,
            // three drill-downs give prefixes of 3, 2 and 1 keys, plus a totals level when
            // requested. No drill-downs adds nothing here.
            for (int take = drillDowns.Count; take > 0; take--)
            {
                var templateItems = drillDowns.Take(take).ToList(); // Drill down fields except levels lower than the current treated level

                addLevel(templateItems, series, indexes);
            }

            additive = additive.OrderByDescending(item => item.DrillDowns.Count).ToList();
            notadditive = notadditive.OrderByDescending(item => item.DrillDowns.Count).ToList();

            return new AggregateLevels(additive, notadditive);
        }

        /// <summary>Builds levels for metric pool query.</summary>
        /// <exception cref="ArgumentNullException">Parameters are null.</exception>
        /// <exception cref="ArgumentException">Query isn't metric poll query.</exception>
        public static AggregateLevels BuildForMetricPool(ObjectQueryParameters parameters, MetricPool metricPool)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            if (!parameters.IsMetricPoolQuery())
            {
                throw new ArgumentException("!parameters.IsMetricPoolQuery()");
            }

            // metricPool is checked for null; the rest of the method does not read it.
            if (metricPool == null)
            {
                throw new ArgumentNullException("metricPool");
            }

            var drillDowns = parameters.DrillDowns;
            var series = parameters.Serieses.ToList();
            var additive = new List<Level>();
            var notadditive = new List<Level>();
            Action<ICollection<QueryDrillDown>, IList<QuerySeries>, IList<int>> addLevel = (dd, sr, indexes) =>
            {
                var keys = dd.Select(item => item.Key).ToList();

                var sadditive = new List<QuerySeries>();
                var iadditive = new List<int>();
                var snotadditive = new List<QuerySeries>();
                var inotadditive = new List<int>();

                for (int i = 0; i < sr.Count; i++)
                {
                    var item = sr[i];
                    // Every series goes to the not-additive group, so the additive list of the
                    // result stays empty for metric pool queries.
                    snotadditive.Add(item);
                    inotadditive.Add(indexes[i]);
                }

                if (sadditive.Any())
                {
                    additive.Add(Level.Create(keys, sadditive, iadditive, false));
                }

                if (snotadditive.Any())
                {
                    notadditive.Add(Level.Create(keys, snotadditive, inotadditive, false));
                }
            };

            // No aggregation
            if (parameters.CalculateTotalsMode.HasFlag(CalculateTotalsMode.Totals) || !drillDowns.Any())
            {
                addLevel(new Collection<QueryDrillDown>(), series, Enumerable.Range(0, series.Count).ToList());
            }

            var indexes = Enumerable.Range(0, series.Count).ToList();
            // take is the exclusive lower bound on prefix length. With CalculateSubTotals,
            // prefixes run from all drill-downs down to one, so three drill-downs give 3, 2 and 1.
            // Without it only the full prefix is built: take=2, i=3. With zero drill-downs take
            // and i are both 0 and the loop body never runs.
            for (int take = parameters.CalculateSubTotals ? 0 : ((drillDowns.Count > 0) ? drillDowns.Count - 1 : 0), i = drillDowns.Count; i > take; i--)
            {
                var templateItems = drillDowns.Take(i).ToList(); // Drill down fields except levels lower than the current treated level

                addLevel(templateItems, series, indexes);
            }

            additive = additive.OrderByDescending(item => item.DrillDowns.Count).ToList();
            notadditive = notadditive.OrderByDescending(item => item.DrillDowns.Count).ToList();

            return new AggregateLevels(additive, notadditive);
        }

        #endregion

        #region Nested types

        /// <summary>Aggregate information.</summary>
        public sealed class AggregateLevels
        {
            #region Constructors

            /// <summary>
            /// Initializes a new instance of <see cref="AggregateLevels"/> class
            /// </summary>
            /// <param name="additive">Contains aggregtes with adidittive series.</param>
            /// <param name="notAdditive">Contains aggregtes with notadidittive series.</param>
            public AggregateLevels(IList<Level> additive, IList<Level> notAdditive)
            {
                this.Additive = additive.AsReadOnly();
                this.NotAdditive = notAdditive.AsReadOnly();
            }

            #endregion

            #region Public properties

            /// <summary>Contains aggregtes with adidittive series.</summary>
            public ReadOnlyCollection<Level> Additive { get; private set; }

            /// <summary>Contains aggregtes with notadidittive series.</summary>
            public ReadOnlyCollection<Level> NotAdditive { get; private set; }
            
            /// <summary>Gets levels count.</summary>
            public Int32 LevelsCount { get { return this.Additive.Count + this.NotAdditive.Count; } }

            #endregion
        }

        /// <summary>Represents aggregation info for single level.
        /// Contains series and drilldowns.</summary>
        public sealed class Level
        {
            #region Constructor

            /// <summary>Initializes new instance of <see cref="Level"/> class.</summary>
            public static Level Create(ICollection<DrillDownKey> drillDowns, ICollection<QuerySeries> series, IList<Int32> indexes, Boolean toRecords)
            {
                // Copies the inputs into read-only collections, so a level cannot be altered
                // through its properties once built.
                return new Level
                {
                    DrillDowns = drillDowns.ToReadOnlyList(),
                    Series = series.ToReadOnlyList(),
                    SeriesIndexes = indexes.ToReadOnlyList(),
                    ToRecords = toRecords
                };
            }

            /// <summary>
            /// The private constructor means levels are only made through Create, with every
            /// property set.
            /// </summary>
            private Level()
            {
            }

            #endregion

            #region Public properties

            /// <summary>Contains keys to group by.</summary>
            public ReadOnlyCollection<DrillDownKey> DrillDowns { get; private set; }

            /// <summary>Represents series calculated on this level.</summary>
            public ReadOnlyCollection<QuerySeries> Series { get; private set; }

            /// <summary>Represents indexes of query series.</summary>
            public ReadOnlyCollection<Int32> SeriesIndexes { get; private set; }

            /// <summary>Specifies whether this level is mapped to records.</summary>
            public Boolean ToRecords { get; private set; }
            #endregion
        }

        #endregion
    }
}
