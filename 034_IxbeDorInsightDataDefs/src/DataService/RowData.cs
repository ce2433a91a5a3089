using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components;

namespace IxbeDor.Insight.DataDefs.DataService
{
    /// <summary>
    /// One row of component data: the drill-down (scope) cells, then one value cell per series.
    /// Both lists start empty, never null.
    /// </summary>
    [DataContract]
    public class RowData
    {
        [DataMember]
        public List<CellData> ScopeCells { get; set; } = new List<CellData>();

        [DataMember]
        public List<CellData> Cells { get; set; } = new List<CellData>();

        /// <summary>
        /// Every cell of the row as the grid lays it out; set by the grid builder.
        /// </summary>
        [DataMember]
        public List<CellData> AllCells { get; set; }

        /// <summary>
        /// None for a data row; the sub-aggregation kind for a subtotal row.
        /// </summary>
        [DataMember]
        public ESubAggregationMode AggregationMode { get; set; }

        /// <summary>
        /// Painting rule that applies to the whole row, if any.
        /// </summary>
        [DataMember]
        public CellPaintingItem RowPaintingItem { get; set; }
    }
}
