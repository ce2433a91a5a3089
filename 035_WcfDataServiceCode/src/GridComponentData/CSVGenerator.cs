/*
 * Writes the first grid of the component list as delimited text, one line per row. Generate first
 * builds the header rows through the recursive CreateHeaders, which moves _rowIndex past the last
 * header row, and then appends the data rows, so data starts right below the headers. Rows collect
 * in _rows and are joined with line breaks. Every cell takes its separator from ColumnDelimiter,
 * which a subclass can override.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components.Dimensions;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.JavaScriptService;
using IxbeDor.Insight.DataDefs.Project;
using DocumentFormat.OpenXml.Drawing;
using WcfDataService.Code.InsightService;
using IxbeDor.Insight.Common;

namespace WcfDataService.Code.GridComponentData
{
	internal class CSVGenerator : BaseExcelGenerator
	{
		#region Fields

		private readonly List<SRow> _rows = new List<SRow>();
		/// <summary>
		/// A UI culture whose currency decimal separator is "." (e.g. en-US) gives ','. Any other
		/// separator, such as the "," of de-DE, gives '.'.
		/// </summary>
		private readonly char _columnDelimiter = CultureInfo.CurrentUICulture.NumberFormat.CurrencyDecimalSeparator == "." ? ',' : '.';
		#endregion Fields

		#region Internal

		internal CSVGenerator(IList<GridComponentData> componentsData, SessionDocuments sessionDocuments,
			ProjectStorageHolder project, LoginDataMap userProperties, bool flatExport)
			: base(componentsData, sessionDocuments, project, userProperties, flatExport)
		{
		}

		/// <summary>
		/// Only the first GridData is exported; with no components the result is an empty byte
		/// array.
		/// </summary>
		internal override byte[] Generate()
		{
			GridData gridData = _gridsData.FirstOrDefault();
			if (gridData == null)
			{
				return new byte[0];
			}

			CreateHeaders(gridData);

			CreateDataRows();

			StringBuilder result = new StringBuilder();

			_rows.ForEach(row => result.AppendLine(row.ToString()));

			return TypeUtils.TypeConversion.Encoding.GetBytes(result.ToString());
		}

		/// <summary>
		/// Writes each caption into the row for depth deepIdx, once per column of its widest child
		/// level. It then recurses, so all children of one level share the next row, from left to
		/// right. Example: a caption whose widest child level holds 3 captions is written 3 times;
		/// a caption with no children is written once.
		/// </summary>
		protected override void CreateHeaders(GridData gridData, List<GridCell> captionCells, int deepIdx, bool exportUrlAsText)
		{
			if (captionCells.Count == 0)
			{
				return;
			}

			var headRow = GetRow(deepIdx);
			var rowSize = headRow.Count;

			foreach (var captionCell in captionCells)
			{
				var value = new SCell(captionCell.Value, this.ColumnDelimiter, exportUrlAsText);
				headRow.Add(value);
				var childrenCount = MaxChildren(captionCell.Children, 0, new List<int>());
				for (int idx = 0; idx < childrenCount - 1; idx++)
				{
					value = new SCell(captionCell.Value, this.ColumnDelimiter, exportUrlAsText);
					headRow.Add(value);
				}
			}

			foreach (var captionCell in captionCells)
			{
				CreateHeaders(gridData, captionCell.Children, deepIdx + 1, exportUrlAsText);
			}
		}

		protected virtual char ColumnDelimiter
		{
			get
			{
				return _columnDelimiter;
			}
		}

		#endregion Internal

		#region Private

		/// <summary>
		/// Each grid row becomes one text row: first one cell per dimension name, then one cell per
		/// non-null grid cell.
		/// </summary>
		private void CreateDataRows()
		{
			GridData gridData = _gridsData.FirstOrDefault();
			if (gridData == null)
			{
				return;
			}
			bool exportUrlAsText = gridData.ExportUrlAsText;
			// Holds the path of scope values from the top dimension down to the current row, for
			// flat export only; the first top-level row drops the initial empty entry.
			List<string> dimensions = new List<string> { string.Empty };
			SRow row = null;
			foreach (GridRow gridRow in gridData.Rows)
			{
				// A row is still set when the previous grid row was skipped by the flat-export
				// continue, because row is reset only after a written row; the skipped row's SRow
				// is reused.
				if (row == null)
				{
					row = GetRow();
				}
				int num2 = 0;
				if (gridData.HasDimensionColumn())
				{
					// Depth of the row in the dimension tree, 0 for a top-level row.
					num2 = gridRow.DimensionValues.Count - 1;
					if (num2 == -1)
					{
						num2 = 0;

						row.Add(new SCell(gridRow.ScopeCell.Value, this.ColumnDelimiter, true));
					}
					else if (_flatExport)
					{
						// Trace with two dimensions: top-level row A trims the path to [A] and is
						// skipped, since 1 is not 2. Its child a1 extends the path to [A, a1] and
						// is written. Sibling a2 trims back to [A] and writes [A, a2].
						if (dimensions.Count >= gridRow.DimensionValues.Count)
						{
							dimensions.RemoveRange(gridRow.DimensionValues.Count - 1, (dimensions.Count - gridRow.DimensionValues.Count) + 1);
						}
						dimensions.Add(gridRow.ScopeCell.Value);
						if (dimensions.Count != gridData.DimensionNames().ToList().Count)
						{
							continue;
						}
						for (int num4 = 0; num4 < gridRow.DimensionValues.Count; num4++)
						{
							row.Add(new SCell(dimensions[num4], this.ColumnDelimiter, true));
						}
					}
					else
					{
						// One empty cell per level of depth, so the scope value sits in its own
						// dimension's column.
						for (int num5 = 0; num5 < num2; num5++)
						{
							row.Add(new SCell(string.Empty, this.ColumnDelimiter, false));
						}

						row.Add(new SCell(gridRow.ScopeCell.Value, this.ColumnDelimiter, true));
					}
				}
				// Pads so that every row has as many dimension columns as there are dimension
				// names, and the values line up under their headers.
				for (int num6 = num2; num6 < (gridData.DimensionNames().ToList().Count - 1); num6++)
				{
					row.Add(new SCell(string.Empty, this.ColumnDelimiter, exportUrlAsText));
				}
				foreach (GridCell cell in gridRow.Cells)
				{
					// Null cells are skipped without writing an empty placeholder.
					if (cell != null)
					{
						string value = null;
						// Numeric raw values are written with RawValue.ToString(). Other values go
						// through GetValue, which returns the displayed cell.Value unchanged for a
						// non-numeric raw value.
						if (!UseFormattedValue(cell.RawValue))
						{
							value = cell.RawValue.ToString();
						}
						else
						{
							BaseExcelGenerator.CellType type;
							value = GetValue(cell.RawValue, cell.Value, out type, false);
						}
						row.Add(new SCell(value, this.ColumnDelimiter, exportUrlAsText));
					}
				}
				// The next grid row starts a new text row.
				row = null;
			}
		}

		/// <summary>
		/// Indexes are one-based. An index up to the current count returns that existing row;
		/// otherwise a row is appended and _rowIndex moves one past it. The new row always goes at
		/// the end, so the index must be at most one past the last row. Example: GetRow(1) on an
		/// empty list creates row 1 and sets _rowIndex to 2.
		/// </summary>
		private SRow GetRow(int rowIdx)
		{
			if (rowIdx <= _rows.Count)
			{
				return _rows[rowIdx - 1];
			}
			_rowIndex = rowIdx + 1;
			SRow sRow = new SRow();
			_rows.Add(sRow);
			return sRow;
		}

		/// <summary>
		/// After each append _rowIndex points one past the end, so successive calls keep creating
		/// new rows.
		/// </summary>
		private SRow GetRow()
		{
			return GetRow(_rowIndex);
		}

		/// <summary>
		/// True for any value outside the six numeric types, null included.
		/// </summary>
		private bool UseFormattedValue(object rawValue)
		{
			return !IsNumericType(rawValue);
		}

		#endregion Private
	}
}
