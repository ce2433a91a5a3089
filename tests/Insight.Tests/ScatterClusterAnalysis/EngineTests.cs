/*
 * Checks that the scatter cluster engine splits 100 two-column rows, drawn around two centres far
 * apart, into two clusters of 50 rows each, each with power 0.5 and averages near their centres.
 * The record's items and the definition's series link each series id to a field. The
 * configuration's dimensions and the id list passed to Run name the same two series, in the same
 * order as the row cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.ClusterAnalysis;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using Xunit;

namespace Insight.Tests.ScatterClusterAnalysis
{
    public class EngineTests
    {
        [Fact]
        public void TwoBlobsOfNumericPointsAreFoundAsTwoClustersOfHalfThePower()
        {
            // Each id must agree across the definition, the configuration's dimensions and the
            // list passed to Run.
            var x = Guid.NewGuid();
            var y = Guid.NewGuid();
            var record = new RecordDocument();
            record.Items.Add(new DimensionItem { Id = "x", Type = ETypeKind.Float });
            record.Items.Add(new DimensionItem { Id = "y", Type = ETypeKind.Int });
            var definition = new BaseDataDefinition();
            definition.Series.Add(new RecordSeries { SeriesId = x, FieldPath = "x" });
            definition.Series.Add(new RecordSeries { SeriesId = y, FieldPath = "y" });
            // A fixed seed makes the generated points, and so the clusters, the same on every run.
            var random = new Random(1);
            var rows = new List<ResultRow>();
            // The x offset is a double in [0,5) and the y offset an integer 0..4. For centre 80, x
            // falls in [80,85) and y in 80..84, so the two blobs stay about 70 apart.
            foreach (var centre in new[] { 10, 80 })
                for (int i = 0; i < 50; i++)
                    rows.Add(new ResultRow(null, new[] { new ResultCell(centre + random.NextDouble() * 5), new ResultCell(centre + random.Next(5)) }));
            var configuration = new ClusterConfiguration
            {
                Dimensions = new List<ClusterDimensionDefinition> { new ClusterDimensionDefinition { SeriesId = x }, new ClusterDimensionDefinition { SeriesId = y } },
                Power = 0.05, Density = 0.5, ShowClusters = true
            };

            // Ordering by mean x puts the blob near 10 at index 0 and the blob near 80 at index 1.
            var clusters = global::ScatterClusterAnalysis.Engine.Engine.Run(rows, record, configuration, new List<Guid> { x, y }, definition).Clusters.OrderBy(c => (double)c.AvarageValues[0]).ToArray();

            Assert.Equal(2, clusters.Length);
            Assert.All(clusters, c => Assert.Equal(50, c.ObjectsCount));
            // 50 of the 100 rows gives 0.5, compared to three decimal places.
            Assert.All(clusters, c => Assert.Equal(0.5, c.Power, 3));
            Assert.InRange((double)clusters[0].AvarageValues[0], 10, 15);
            // For the second cluster the y mean is checked; integer offsets 0..4 keep it between
            // 80 and 84.
            Assert.InRange((double)clusters[1].AvarageValues[1], 80, 85);
        }
    }
}
