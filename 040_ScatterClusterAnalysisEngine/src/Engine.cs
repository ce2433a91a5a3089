/*
 * Runs a density-based cluster search over result rows plotted by several series. Run builds a
 * one-off engine whose constructor turns configured dimensions into expanded dimensions, expands
 * each row into one or more cluster objects, and builds analyzed dimensions with their overall
 * visible ranges. FindClusters then splits a root partition recursively, picks cluster candidates
 * by density and power, and turns them into Cluster results ordered by PartitionComparerByPower.
 * Every step shares one EngineEnvironment, so the order matters: the analyzed dimension count must
 * be known before objects are created, and objects must exist before analyzed dimensions are
 * filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.ClusterAnalysis;
using IxbeDor.Insight.Common.ClusterAnalysis.Ranges;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using ScatterClusterAnalysis.Engine.AnalyzedDimensions;
using ScatterClusterAnalysis.Engine.ExpandedDimensions;
using ScatterClusterAnalysis.Engine.Stuff;

namespace ScatterClusterAnalysis.Engine
{
    public class Engine
    {
        #region Fields

        /// <summary>
        /// Above this many values, a nominal overall range is trimmed to the values used by
        /// clusters plus the most frequent others.
        /// </summary>
        private const int MaxValuesCountToDisplay = 20;

        private readonly EngineEnvironment _environment;

        #endregion Fields

        #region Constructors

        private Engine(IEnumerable<ResultRow> result, RecordDocument record, ClusterConfiguration clusterConfiguration, List<Guid> seriesIds, BaseDataDefinition dataDefinition)
        {
            _environment = new EngineEnvironment
            {
                RootPartition = null,
                ClusterObjects = null,
                ExpandedDimensions = new List<IExpandedDimension>(),
                Configuration = clusterConfiguration,
                ClusterResult = new ClusterResult()
            };

            CreateExpandedDimensions(record, seriesIds, dataDefinition);

            CreateClusterObjects(result);

            CreateAnalyzedDimensions();
        }

        #endregion Constructors

        #region Methods

        public static ClusterResult Run(IEnumerable<ResultRow> result, RecordDocument record, ClusterConfiguration clusterConfiguration, List<Guid> seriesIds, BaseDataDefinition dataDefinition)
        {
            return new Engine(result, record, clusterConfiguration, seriesIds, dataDefinition).FindClusters();
        }

        /// <summary>
        /// Skips a configured dimension whose series is not a RecordSeries in the data definition,
        /// has no field path or no matching record item, or is missing from seriesIds.
        /// dimensionIndex accumulates the analyzed slots each expanded dimension reports: if the
        /// first reports 1 and the second 2, they start at 0 and 1 and the total is 3.
        /// </summary>
        private void CreateExpandedDimensions(RecordDocument record, List<Guid> seriesIds, BaseDataDefinition dataDefinition)
        {
            var dimensionIndex = 0;
            foreach (var dimensionDefinition in _environment.Configuration.Dimensions)
            {
                var series = dataDefinition.Series.FirstOrDefault(k => k.SeriesId == dimensionDefinition.SeriesId) as RecordSeries;
                if (series == null)
                {
                    continue;
                }

                var dimension = !string.IsNullOrEmpty(series.FieldPath) ? record.Items.GetItemOrDefault(series.FieldPath, null) : null;
                if (dimension == null)
                {
                    continue;
                }

                // This position is the column of the series inside each ResultRow, which
                // Dimension.GetValue reads.
                var position = seriesIds.IndexOf(dimensionDefinition.SeriesId);
                if (position == -1)
                {
                    continue;
                }

                var expandedDimension = new Dimension(dimensionDefinition, position, dimension, series.Appearance.Caption);

                IExpandedDimension expDimension;

                // Only non-categorical DateTime fields get date-specific expansion; a DateTime
                // field that is flagged as a category or translated is expanded like any other
                // field.
                if ((expandedDimension.Field.Type == ETypeKind.DateTime) && !expandedDimension.IsCategory)
                {
                    if (expandedDimension.UseTimeGridInformation)
                    {
                        expDimension = new TimeGridExpandedDimension(expandedDimension, dimensionIndex);
                    }
                    else
                    {
                        expDimension = new DateTimeExpandedDimension(expandedDimension, dimensionIndex);
                    }
                }
                else
                {
                    expDimension = new ExpandedDimension(expandedDimension, dimensionIndex);
                }

                dimensionIndex += expDimension.GetAnalyzedDimensionCount();

                _environment.ExpandedDimensions.Add(expDimension);
            }

            _environment.AnalyzedDimensionCount = dimensionIndex;
        }

        /// <summary>
        /// Each expanded dimension in turn may replace one object with several; a null or empty
        /// result keeps the object as it is. Expansions compound: an object split into 2 by one
        /// dimension and each of those into 3 by the next ends up as 6 objects.
        /// </summary>
        private void CreateClusterObjects(IEnumerable<ResultRow> result)
        {
            var clusterObjects = new List<ClusterObject>(result.Select(row => new ClusterObject(row, _environment.AnalyzedDimensionCount)));

            foreach (var expandedDimension in _environment.ExpandedDimensions)
            {
                var temporaryClusterObjects = new List<ClusterObject>();
                foreach (var clusterObject in clusterObjects)
                {
                    var expandedElements = expandedDimension.FillClusterObject(clusterObject);

                    if ((expandedElements != null) && (expandedElements.Length > 0))
                    {
                        temporaryClusterObjects.AddRange(expandedElements);
                    }
                    else
                    {
                        temporaryClusterObjects.Add(clusterObject);
                    }
                }

                clusterObjects = temporaryClusterObjects;
            }

            _environment.ClusterObjects = clusterObjects.ToArray();
        }

        /// <summary>
        /// One overall range per analyzed dimension, computed over all cluster objects; nominal
        /// ones may be trimmed later by RemoveExcessiveNominalValues.
        /// </summary>
        private void CreateVisibleRanges()
        {
            _environment.ClusterResult.Ranges = new VisibleRange[_environment.AnalyzedDimensions.Length];

            for (var i = 0; i < _environment.ClusterResult.Ranges.Length; i++)
            {
                _environment.ClusterResult.Ranges[i] = _environment.AnalyzedDimensions[i].GetRange(_environment.ClusterObjects);
            }
        }

        /// <summary>
        /// Each expanded dimension writes its own slots into the shared array, so the array is
        /// sized to AnalyzedDimensionCount before the loop, and ranges are built only once it is
        /// filled.
        /// </summary>
        private void CreateAnalyzedDimensions()
        {
            _environment.AnalyzedDimensions = new AnalyzedDimension[_environment.AnalyzedDimensionCount];

            foreach (var expandedDimension in _environment.ExpandedDimensions)
            {
                expandedDimension.FillAnalyzedDimensions(_environment.AnalyzedDimensions, _environment.ClusterObjects);
            }

            CreateVisibleRanges();
        }

        /// <summary>
        /// Histograms are computed over all objects first because Partition derives its volume from
        /// histogram bin counts.
        /// </summary>
        private void CreateRootPartition()
        {
            foreach (var analyzedDimension in _environment.AnalyzedDimensions)
            {
                analyzedDimension.ComputeHistogram(_environment.ClusterObjects);
            }

            _environment.RootPartition = new Partition(_environment, _environment.AnalyzedDimensions);
        }

        /// <summary>
        /// MinimalPartitionSize is Power times the object count, truncated: with Power 0.05 and
        /// 1000 objects it is 50, so only partitions with more than 50 objects split further.
        /// </summary>
        private void CalculateGlobalConstants()
        {
            _environment.ChiSplitThreshold = Histogram.GetChi(1, _environment.Configuration);
            _environment.ChiAmbiguityThreshold = Histogram.GetChi(2, _environment.Configuration);
            _environment.MinimalPartitionSize = (int)(_environment.Configuration.Power * _environment.ClusterObjects.Length);
        }

        /// <summary>
        /// Constants are set after the root exists but before Split, since Split reads
        /// MinimalPartitionSize and hands the environment to FindSplitIndex.
        /// </summary>
        private ClusterResult FindClusters()
        {
            CreateRootPartition();

            CalculateGlobalConstants();

            _environment.ClusterCandidates = new List<Partition>();
            var allClusters = new List<Partition>();

            _environment.RootPartition.Split();

            // Objects per unit of root volume, where volume is the product of the bin counts.
            var averageDensity = _environment.RootPartition.Objects.Length / _environment.RootPartition.Volume;

            // Above 0.5 the threshold moves linearly from the average density (at 0.5) to the
            // maximal density (at 1): with average 4, maximum 10 and Density 0.75 it is 2*6*0.75 +
            // 8 - 10 = 7. At or below 0.5 it scales the average from 0 up to the average itself.
            if (_environment.Configuration.Density > 0.5)
            {
                var maximalDensity = _environment.RootPartition.GetMaxDensity();
                _environment.MinimalPartitionDensity = 2 * (maximalDensity - averageDensity) * _environment.Configuration.Density + (2 * averageDensity) - maximalDensity;
            }
            else
            {
                _environment.MinimalPartitionDensity = 2 * _environment.Configuration.Density * averageDensity;
            }

            _environment.RootPartition.FillClusterCandidatesList();

            foreach (var partition in _environment.ClusterCandidates)
            {
                allClusters.AddRange(partition.GetClusters());
            }

            allClusters.Sort(new PartitionComparerByPower());

            foreach (var partition in allClusters)
            {
                // Builds each cluster's ranges and average values and links its objects to it.
                partition.PrepareCluster();
            }

            _environment.ClusterResult.Clusters = allClusters.Select(partition => partition.Cluster).ToArray();

            RemoveExcessiveNominalValues();

            return _environment.ClusterResult;
        }

        /// <summary>
        /// For each nominal overall range, collects the range at the same index from every cluster
        /// and trims the overall one against them.
        /// </summary>
        private void RemoveExcessiveNominalValues()
        {
            for (var i = 0; i < _environment.ClusterResult.Ranges.Length; i++)
            {
                var nominalRange = _environment.ClusterResult.Ranges[i] as NominalRange;
                if (nominalRange != null)
                {
                    var ranges = _environment.ClusterResult.Clusters.Select(cluster => (NominalRange)cluster.Ranges[i]).ToList();
                    RemoveExcessiveNominalValues(nominalRange, ranges, _environment.AnalyzedDimensions[i].Histogram);
                }
            }
        }

        // removes nominal values from the range if they are not present on clusters and
        // if the overall count of possible values is more than the maxValuesCountToDisplay
        private void RemoveExcessiveNominalValues(NominalRange nominalRange, List<NominalRange> aClusterRanges, Histogram aHistrogram)
        {
            // Ranges with at most MaxValuesCountToDisplay values are left untouched.
            if (nominalRange.ValueByIndex.Length > MaxValuesCountToDisplay)
            {
                var valuesToRetain = new List<object>();
                var indicesToRetain = new List<int>();
                for (var i = 0; i < nominalRange.ValueByIndex.Length; i++)
                {
                    if (aClusterRanges.Any(clusterRange => clusterRange.IndexByValue.ContainsKey(nominalRange.ValueByIndex[i])))
                    {
                        valuesToRetain.Add(nominalRange.ValueByIndex[i]);
                        indicesToRetain.Add(i);
                    }
                }

                // When clusters use fewer values than the limit, the list is topped up with the
                // most frequent unused values, taking histogram bins from the highest count down
                // until the limit or the full value count is reached; a bin index is used directly
                // as an index into ValueByIndex. Example: 30 values with 5 used by clusters gain
                // the 15 most frequent others, giving 20.
                if ((valuesToRetain.Count < MaxValuesCountToDisplay) && (valuesToRetain.Count != nominalRange.ValueByIndex.Length))
                {
                    var sortedValueHistogramBins = new List<IntPair>(aHistrogram.BinsCount);
                    sortedValueHistogramBins.AddRange(aHistrogram.Bins.Select((t, i) => new IntPair(i, t)));

                    // Ascending by count, so the loop below walks from the end to take the largest
                    // counts first.
                    sortedValueHistogramBins.Sort();

                    for (var i = sortedValueHistogramBins.Count - 1;
                         (i >= 0) && (valuesToRetain.Count < MaxValuesCountToDisplay) && (valuesToRetain.Count != nominalRange.ValueByIndex.Length);
                         i--)
                    {
                        var resultIndex = sortedValueHistogramBins[i].Index;

                        if (!indicesToRetain.Contains(resultIndex))
                        {
                            valuesToRetain.Add(nominalRange.ValueByIndex[resultIndex]);
                        }
                    }
                }

                // Both lookups are rebuilt with new consecutive indices, so a value's index can
                // change, and Step becomes 1 over the retained count.
                nominalRange.ValueByIndex = valuesToRetain.ToArray();
                nominalRange.IndexByValue = new Dictionary<object, int>(nominalRange.ValueByIndex.Length);

                for (var i = 0; i < nominalRange.ValueByIndex.Length; i++)
                {
                    nominalRange.IndexByValue.Add(nominalRange.ValueByIndex[i], i);
                }

                nominalRange.Step = 1.0 / nominalRange.IndexByValue.Count;
            }
        }

        #endregion Methods

        /// <summary>
        /// Pairs a histogram bin index with its count; CompareTo orders by count alone and casts
        /// its argument to IntPair.
        /// </summary>
        private class IntPair : IComparable
        {
            #region Fields

            public readonly int Index;

            private readonly int _value;

            #endregion Fields

            #region Constructors

            public IntPair(int aIndex, int aValue)
            {
                Index = aIndex;
                _value = aValue;
            }

            #endregion Constructors

            #region Methods

            public int CompareTo(object obj)
            {
                return _value.CompareTo(((IntPair)obj)._value);
            }

            #endregion Methods
        }
    }
}
