/*
 * Holds a container's row sets together with per-dimension index arrays and value mappings. It
 * also reads a row's time through the object accessor, using the configured time dimension key.
 */
namespace Ixbedor.Insight.Node.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using IxbeDor.Insight.Common.TypeUtils;

    internal sealed partial class RowContainer<TModel>
    {
        private sealed class IndexedContainer
        {
            /// <summary>
            /// Reads dimension values, including the row time, from model instances.
            /// </summary>
            private readonly IObjectAccessor<TModel> Accessor;

            /// <summary>
            /// Dimension whose value GetRowTime reads as the row's time.
            /// </summary>
            private readonly string RowTimeDimensionKey;

            public IndexedContainer(
                IList<RowSet> rowSets,
                IDictionary<string, IndexInfo<int>[]> dimensionIndexSets,
                IDictionary<string, object> dimensionIndexSetMappings,
                IObjectAccessor<TModel> accessor,
                string rowTimeDimensionKey,
                ETimeInterval interval)
            {
                this.RowSets = rowSets;
                this.DimensionIndexSets = dimensionIndexSets;
                this.DimensionIndexSetMappings = dimensionIndexSetMappings;
                // Starts empty, and nothing in this class fills it.
                this.DimensionAvgRowCountPerValue = new Dictionary<string, double>();
                this.Accessor = accessor;
                this.RowTimeDimensionKey = rowTimeDimensionKey;
                this.Interval = interval;
            }

            public IList<RowSet> RowSets { get; private set; }

            public IDictionary<string, IndexInfo<int>[]> DimensionIndexSets { get; private set; }

            public IDictionary<string, object> DimensionIndexSetMappings { get; private set; }

            public IDictionary<string, double> DimensionAvgRowCountPerValue { get; private set; }

            public ETimeInterval Interval { get; }

            /// <summary>
            /// The number of rows in all row sets.
            /// </summary>
            public int Count => this.RowSets.Sum(rowSet => rowSet.Rows.Count);

            /// <summary>
            /// rowSetIndex selects the row set and index the row inside it; the result is null when
            /// the accessor finds no time.
            /// </summary>
            public DateTime? GetRowTime(int rowSetIndex, int index)
            {
                return this.Accessor.GetRowTime(this.RowSets[rowSetIndex].Rows[index], this.RowTimeDimensionKey);
            }
        }
    }
}
