/*
 * Holds constant fit-status strings and a result record for one table drawing pass: how many rows
 * the table has, which rows were drawn, the area they took and whether the table is done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PDFlib_dotnet;

namespace Ixbedor.Insight.Pdf
{
    class FitStatus
    {
        public const string Error = "_error";
        public const string BoxFull = "_boxfull";
        public const string Stop = "_stop";
    }

    public class TableInfo
    {
        public int TableRowCount { get; internal set; }
        public Rect Bound { get; internal set; }
        public IEnumerable<Row> DrawedRows { get; internal set; }
        public bool IsFinished { get; internal set; }

        public override string ToString()
        {
            return $"RowCount: {DrawedRows.Count()}, TableRowCount: {TableRowCount}, Bound: {Bound}, IsFinished: {IsFinished}";
        }
    }
}
