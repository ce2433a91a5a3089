/*
 * Holds one grid row: a fixed-size array of metric cells, the row's dimension values in order, a
 * scope caption cell with its own style, flags for total, subtotal and other rows, and colours.
 * Rows are matched against a list of dimension values by comparing ids position by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace WcfDataService.Code.GridComponentData
{
	public class GridRow
	{
		public GridRow(int cellsCount, bool isTotal = false)
		{
			IsTotal = isTotal;
			// Entries start null until filled; ToString skips the empty ones.
			Cells = new GridCell[cellsCount];
		}

		public GridCell[] Cells { get; }

		public GridCellStyle ScopeCellStyle { get; } = new GridCellStyle();

		/// <summary>
		/// The row's caption cell: its last row dimension value, or the total caption.
		/// </summary>
		public GridCell ScopeCell { get; set; }

		/// <summary>
		/// The value indented four spaces per dimension level beyond the first.
		/// </summary>
		public string GetScopeCellValue(string value)
		{
			var sb = new System.Text.StringBuilder();
			// Example: three dimension values run the loop for i = 1 and 2, giving eight spaces;
			// none or one gives no indent.
			for (var i = 1; i < DimensionValues.Count; i++)
			{
				sb.Append(@"    ");
			}
			sb.Append(value);
			return sb.ToString();
		}

		public List<CellData> DimensionValues { get; } = new List<CellData>();

		public List<CellData> AllCells { get; set; }

		public bool IsTotal { get; }

		/// <summary>
		/// A row counts as other when any of its dimension values carries this fixed id.
		/// </summary>
		public bool IsOther => DimensionValues.Any(d=>d.Id=="ea0f98bd-d660-4481-9478-6a551eef835d");

		public string Background { get; set; }

		public string Foreground { get; set; }

		public bool IsSubTotal { get; set; }

		/// <summary>
		/// Compares dimension values by Id only, in order; lists of different length never match.
		/// </summary>
		public bool Equals(List<CellData> dimensionValues)
		{
			if(dimensionValues.Count != DimensionValues.Count)
			{
				return false;
			}

			for (var i = 0; i < DimensionValues.Count; i++)
			{
				if(DimensionValues[i].Id!=dimensionValues[i].Id)
				{
					return false;
				}
			}

			return true;
		}

		public override string ToString()
		{
			var metrics = new List<string>();
			foreach (var cell in Cells)
			{
				if (cell != null)
				{
					metrics.Add(cell.Value);
				}
			}

			return string.Format("({0}): {1}", string.Join("|", DimensionValues), string.Join(",", metrics));
		}
	}
}
