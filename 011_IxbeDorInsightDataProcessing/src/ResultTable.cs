/*
 * Holds the serializable result of a query: plain rows or partial rows grouped under drill-down
 * key lists, plus total and other cells, per-column date intervals, row counts and a one-time set
 * of drill-down filter values. Tables come from Create for plain rows or CreatePartial for grouped
 * rows, and both go through the private constructor, which sets every member. The partial-row
 * dictionary is sorted with a shared static comparer. OnDeserializing recreates that dictionary
 * when data-contract deserialization skips the constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DataService;

namespace IxbeDor.Insight.DataProcessing
{
    [Serializable]
    [DebuggerDisplay("{DebuggerDisplay}")]
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class ResultTable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ItemCollection<ResultRow> rows;

        /// <summary>
        /// Maps a list of drill-down keys to the rows stored for it, ordered by
        /// PartialRowsComparer.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ItemSortedDictionary<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>> partialRows;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ItemCollection<object> drilldownFilterValues;


        /// <summary>
        /// Runs before any instance exists, so the comparer is ready when
        /// CreatePartialRowsDictionary first uses it. The comparer is built from each key list's
        /// Count, so lists are ordered by how many DrillDownKey items they hold.
        /// </summary>
        static ResultTable()
        {
            PartialRowsComparer = Comparers.CreateComparer((ICollection<DrillDownKey> item) => item.Count);
        }


        private ResultTable(
            IEnumerable<ResultRow> rows = null,
            IEnumerable<KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>>> parts = null,
            IEnumerable<ResultCell> totals = null,
            IEnumerable<ResultCell> others = null,
            IEnumerable<KeyValuePair<int, DateTimeInterval>> intervals = null,
            int? totalRowCount = null)
        {
            Rows = rows.AsItemCollection();

            partialRows = CreatePartialRowsDictionary();

            if (parts != null)
            {
                // Inserts the given pairs into the dictionary built just above with
                // PartialRowsComparer.
                PartialRows.Add(parts);
            }

            TotalCells = totals.AsItemCollection();
            OtherCells = others.AsItemCollection();
            TotalRowCount = totalRowCount;
            // A null sequence yields an empty map. Otherwise ToDictionary throws ArgumentException
            // on a repeated column index; pairs for columns 0 and 2 give a map with just those two
            // keys.
            ColumnIntervals = intervals != null ? new ItemDictionary<int, DateTimeInterval>(intervals.ToDictionary(item => item.Key, item => item.Value)) : new ItemDictionary<int, DateTimeInterval>();
            // Filter values start unset and empty; SetDrillDownFilterValues is the path that fills
            // them.
            HasDrillDownFilterValues = false;
            DrillDownFilterValues = new ItemCollection<object>();
        }


        /// <summary>
        /// Builds a table of plain rows with no partial rows, the same as Create.
        /// </summary>
        public ResultTable(
            IEnumerable<ResultRow> rows = null,
            IEnumerable<ResultCell> totals = null,
            IEnumerable<ResultCell> others = null,
            IEnumerable<KeyValuePair<int, DateTimeInterval>> intervals = null,
            int? totalRowCount = null)
            : this(rows, null, totals, others, intervals, totalRowCount)
        {
        }


        public static IComparer<ICollection<DrillDownKey>> PartialRowsComparer
        {
            get;
            private set;
        }


        [DataMember(EmitDefaultValue = false)]
        public ItemDictionary<int, DateTimeInterval> ColumnIntervals { get; private set; }


        [DataMember(EmitDefaultValue = false)]
        public ItemCollection<ResultRow> Rows
        {
            [DebuggerStepThrough]
            get
            {
                return rows;
            }
            private set
            {
                rows = value;
            }
        }

        /// <summary>
        /// True once at least one key list is present in PartialRows.
        /// </summary>
        public bool HasPartialRows
        {
            [DebuggerStepThrough]
            get
            {
                return PartialRows.Any();
            }
        }

        /// <summary>
        /// Has no setter, so the dictionary made in the constructor or in OnDeserializing stays the
        /// one used for the table's life.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public ItemSortedDictionary<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>> PartialRows
        {
            [DebuggerStepThrough]
            get
            {
                return partialRows;
            }
        }


        [DataMember(EmitDefaultValue = false)]
        public int? OriginalRowCount { get; set; }


        [DataMember(EmitDefaultValue = false)]
        public int? TotalRowCount { get; set; }


        [DataMember]
        public ItemCollection<ResultCell> TotalCells { get; private set; }


        [DataMember]
        public ItemCollection<ResultCell> OtherCells { get; private set; }


        [DataMember(EmitDefaultValue = false)]
        public bool HasDrillDownFilterValues { get; set; }


        [DataMember(EmitDefaultValue = false)]
        public ItemCollection<object> DrillDownFilterValues
        {
            [DebuggerStepThrough]
            get
            {
                return drilldownFilterValues;
            }
            private set
            {
                drilldownFilterValues = value;
            }
        }


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string DebuggerDisplay
        {
            [DebuggerStepThrough]
            get
            {
                var buffer = new StringBuilder();

                if (Rows.Any())
                {
                    buffer.Append("Rows=").Append(Rows.Count);
                }
                if (PartialRows.Any())
                {
                    if (buffer.Length > 0)
                    {
                        buffer.Append(", ");
                    }
                    buffer.Append("PartialRows=").Append(PartialRows.Count);
                }
                if (TotalCells.Any())
                {
                    if (buffer.Length > 0)
                    {
                        buffer.Append(", ");
                    }
                    buffer.Append("TotalCells=").Append(TotalCells.Count);
                }
                if (OtherCells.Any())
                {
                    if (buffer.Length > 0)
                    {
                        buffer.Append(", ");
                    }
                    buffer.Append("OtherCells=").Append(OtherCells.Count);
                }
                if (TotalRowCount.HasValue)
                {
                    if (buffer.Length > 0)
                    {
                        buffer.Append(", ");
                    }
                    buffer.Append("TotalRowCount=").Append(TotalRowCount.GetValueOrDefault());
                }
                if (HasDrillDownFilterValues)
                {
                    if (buffer.Length > 0)
                    {
                        buffer.Append(", ");
                    }
                    buffer.Append("DrillDownFilterValues=").Append(DrillDownFilterValues.Count);
                }

                return buffer.ToString();
            }
        }


        public static ResultTable Create(
            IEnumerable<ResultRow> rows = null,
            IEnumerable<ResultCell> totals = null,
            IEnumerable<ResultCell> others = null,
            IEnumerable<KeyValuePair<int, DateTimeInterval>> intervals = null,
            int? totalRowCount = null)
        {
            return new ResultTable(rows, null, totals, others, intervals, totalRowCount);
        }


        /// <summary>
        /// Builds a table whose content is grouped under drill-down key lists; rows is passed as
        /// null.
        /// </summary>
        public static ResultTable CreatePartial(
            IEnumerable<KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>>> parts = null,
            IEnumerable<ResultCell> totals = null,
            IEnumerable<ResultCell> others = null,
            IEnumerable<KeyValuePair<int, DateTimeInterval>> intervals = null,
            int? totalRowCount = null)
        {
            return new ResultTable(null, parts, totals, others, intervals, totalRowCount);
        }


        /// <summary>
        /// Can succeed once per table. It throws InvalidOperationException when the flag is already
        /// set or the collection already holds values. The first call sets the flag and adds
        /// values, so a second call throws. An empty sequence still sets the flag, which makes any
        /// later call throw as well.
        /// </summary>
        public void SetDrillDownFilterValues(IEnumerable<object> values)
        {
            if (HasDrillDownFilterValues)
            {
                throw new InvalidOperationException("HasDrillDownFilterValues == true");
            }
            if (DrillDownFilterValues.Any())
            {
                throw new InvalidOperationException("DrillDownFilterValues.Any()");
            }

            HasDrillDownFilterValues = true;
            DrillDownFilterValues.Add(values);
        }


        private static ItemSortedDictionary<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>> CreatePartialRowsDictionary()
        {
            return new ItemSortedDictionary<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>>(PartialRowsComparer);
        }


        /// <summary>
        /// Data-contract deserialization does not run constructors, so partialRows would stay null.
        /// This creates it with PartialRowsComparer before members are read, because PartialRows
        /// has no setter through which a new dictionary could be assigned.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            if (partialRows == null)
            {
                partialRows = CreatePartialRowsDictionary();
            }
        }
    }
}
