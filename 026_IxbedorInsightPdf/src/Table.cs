/*
 * Builds a PDFlib table through its rows and lays it out in one or more fragments. Rows and their
 * cells add PDFlib cells to TableHandler. Draw then fits the table into a rectangle, reads back
 * which rows landed, and runs AfterFit on each drawn cell to stroke borders and place images. When
 * the table does not fit, the caller calls Continue with a new rectangle between fragments. The
 * PDFlib table is deleted when drawing ends unless it is kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using IxbeDor.Insight.Common;
using Ixbedor.Insight.Pdf.Settings;
using PDFlib_dotnet;

namespace Ixbedor.Insight.Pdf
{
    public class Table
    {
        internal readonly PdfGraphics Graphics;
        internal readonly TableStyle TableStyle;
        /// <summary>
        /// Counter value put into match box names so cells of different tables never share a name;
        /// Interlocked keeps it distinct across threads.
        /// </summary>
        internal readonly long UniqId;
        private DrawerContex _contex;
        /// <summary>
        /// -1 until the first cell is added, which lets add_table_cell create the table.
        /// </summary>
        internal int TableHandler = -1;

        private static long UniqIdCount = 1;

        public List<double> Columns { get; set; } = new List<double>();

        internal Table(TableStyle tableStyle, PdfGraphics graphics)
        {
            UniqId = Interlocked.Increment(ref UniqIdCount);
            TableStyle = tableStyle;
            Graphics = graphics;
            Rows = new RowCollection(this);
        }

        public int CellPadding { get; set; }

        public RowCollection Rows { get; set; }

        public Border Border { get; set; }

        public EGridlines ShowLines { get; set; }


        /// <summary>
        /// Valid only while a Draw enumeration is paused after a yield; it supplies the next
        /// rectangle and lets the loop fit another fragment.
        /// </summary>
        public void Continue(Rect rect)
        {
            if (_contex == null)
            {
                throw new InvalidOperationException("Excecute Draw before Continue or drawing is finished");
            } 
            _contex.IsContinue = true;
            _contex.Rect = rect;
        }

        /// <summary>
        /// Leaving the foreach disposes the iterator, so its finally runs: the table is deleted
        /// unless keepTable is set, and Continue can no longer be used. Only one fragment is drawn.
        /// </summary>
        public TableInfo DrawOne(Rect rect, bool keepTable = false)
        {
            foreach (TableInfo ti in Draw(rect, keepTable))
            {
                Logger.Info($"table draw one isFinish = {ti.IsFinished}");
                return ti;
            }

            return new TableInfo
                   { IsFinished = true };
        }

        /// <summary>
        /// Deferred: nothing is fitted until enumeration starts. Each step fits into the current
        /// Rect and yields. The loop ends once the table is finished or the caller did not call
        /// Continue before asking for the next item.
        /// </summary>
        public IEnumerable<TableInfo> Draw(Rect rect, bool keepTable = false)
        {
            _contex = new DrawerContex(this)
                      {
                          Rect = rect
                      };
            try
            {
                TableInfo tableInfo;
                do
                {
                    _contex.IsContinue = false;
                    tableInfo = _contex.Draw();
                    yield return tableInfo;
                } while (_contex.IsContinue && !tableInfo.IsFinished);
            }
            finally
            {
                _contex.FinishDraw(keepTable);
                _contex = null;
            }
        }

        private class DrawerContex
        {
            private readonly Table _table;
            public Rect Rect;
            public bool IsContinue;
            private readonly string _opt;
            private readonly double _fullTableWidth;

            public DrawerContex(Table table)
            {
                _table = table;
                // Tiny shrink limits let fitmethod auto shrink content almost without limit.
                _opt = "fitmethod=auto vertshrinklimit=0.0001 horshrinklimit=0.0001";
                // Leading rows marked Header become PDFlib header rows; the option is skipped when
                // every row is a header.
                var headerIndex = Rows.TakeWhile(r => r.Header).Count();
                if (headerIndex < Rows.Count)
                {
                    _opt += $" header={headerIndex}";
                }
                _fullTableWidth = _table.Columns.Sum();
            }

            public void FinishDraw(bool keepTable)
            {
                if (!keepTable)
                {
                    Graphics.PdfLib.delete_table(_table.TableHandler, "");
                }
            }

            private PdfGraphics Graphics => _table.Graphics;
            private int TableHandler => _table.TableHandler;
            private RowCollection Rows => _table.Rows;
            private Border Border => _table.Border;

            private TableInfo GetTableInfo(string res)
            {
                PDFlib p = Graphics.PdfLib;
                var bound = new Rect(p.info_table(TableHandler, "x4"), p.info_table(TableHandler, "y4"), p.info_table(TableHandler, "objectwidth"),
                                     p.info_table(TableHandler, "objectheight"));

                // PDFlib row numbers are one-based and include header rows, so body row n maps to
                // Rows[n - 1]: firstbodyrow 3 and lastbodyrow 5 add Rows[2] to Rows[4]. A
                // firstbodyrow of 0 adds no body rows.
                var firstbodyrow = (int) p.info_table(TableHandler, "firstbodyrow");
                var lastbodyrow = (int) p.info_table(TableHandler, "lastbodyrow");
                var r = Rows.TakeWhile(t => t.Header).ToList();
                if (firstbodyrow > 0)
                {
                    for (int q = firstbodyrow - 1; q < lastbodyrow; q++)
                        r.Add(Rows[q]);
                }
                // fit_table returns _stop once every row is placed; any other result means rows
                // remain for a Continue.
                return new TableInfo
                       {
                           DrawedRows = r,
                           Bound = bound,
                           TableRowCount = Rows.Count,
                           IsFinished = res == "_stop"
                       };
            }

            public TableInfo Draw()
            {
                TableInfo tableInfo = DrawTable();
                DrawBorder(tableInfo);
                return tableInfo;
            }

            private TableInfo DrawTable()
            {
                // When Rect is narrower than the columns' total width, the table is fitted at full
                // width but clipped to Rect, so columns are cut off rather than squeezed.
                var nullDisposble = IsTrancatedTable ? Graphics.ClipRectangle(Rect) : Disposable.Empty;
                try
                {
                    string res = FitTable();
                    TableInfo t = GetTableInfo(res);

                    // Match boxes exist only after fit_table, so cell drawing must follow it.
                    PostFitProcess(t);
                    return t;
                }
                finally
                {
                    nullDisposble?.Dispose();
                }
            }

            private void DrawBorder(TableInfo tableInfo)
            {
                if (Border != null)
                {
                    Rect rect = Rect;
                    // The outline takes Rect's position and width but the fitted table's height.
                    rect.Height = tableInfo.Bound.Height;
                    Graphics.DrawRectangle(rect, Border.LineWidth, Border.Color);
                }
            }

            private string FitTable()
            {
                Rect rect = GetTableRect();
                Point bl = rect.BottomLeft;
                Point tr = rect.TopRight;
                // errorpolicy=exception makes PDFlib throw on errors instead of returning an error
                // result.
                return Graphics.PdfLib.fit_table(TableHandler, bl.X, bl.Y, tr.X, tr.Y, _opt + " errorpolicy=exception");
            }

            private Rect GetTableRect()
            {
                Rect rect = Rect;
                if (IsTrancatedTable)
                {
                    rect.Width = _fullTableWidth;
                }

                return rect;
            }

            private bool IsTrancatedTable => Rect.Width < _fullTableWidth;

            private void PostFitProcess(TableInfo tableInfo)
            {
                foreach (Row row in tableInfo.DrawedRows)
                {
                    foreach (Cell cell in row.Cells)
                    {
                        cell.AfterFit(Graphics);
                    }
                }
            }
        }
    }
}
