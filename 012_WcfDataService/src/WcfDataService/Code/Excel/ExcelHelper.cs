/*
 * Open XML spreadsheet helpers. MergeCells takes 1-based column and row numbers and turns them
 * into A1-style references. It makes sure both corner cells exist, then finds or inserts the
 * sheet's MergeCells element and appends the range. Column letters and numbers convert both ways
 * in bijective base 26. FormatData carries a cell's font, alignment and colours, and hashes them
 * as one concatenated string.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using C = DocumentFormat.OpenXml.Spreadsheet;

namespace WcfDataService.Code.Excel
{
	internal static class ExcelHelper
	{
		/// <summary>
		/// Columns are 1-based: 0 throws from GetColumnName. New rows come from getRow, which is
		/// given the row number.
		/// </summary>
		internal static void MergeCells(this C.Worksheet worksheet
			, int columnStart
			, int rowStart
			, int columnEnd
			, int rowEnd
			, Func<uint, C.Row> getRow)
		{
			string cell1Name = GetCellReference(columnStart, rowStart);
			string cell2Name = GetCellReference(columnEnd, rowEnd);
			MergeCells(worksheet, cell1Name, cell2Name, getRow);
		}

		internal static string GetCellReference(int colIndex, int rowIndex)
		{
			if ((colIndex < 0) || (rowIndex < 0))
				throw new ArgumentOutOfRangeException();

			var columnName = GetColumnName(colIndex);

			return String.Format("{0}{1}", columnName, rowIndex);
		}

		private static void MergeCells(C.Worksheet worksheet
			, string cell1Name
			, string cell2Name
			, Func<uint, C.Row> getRow)
		{
			CreateSpreadsheetCellIfNotExist(worksheet, cell1Name, getRow);
			CreateSpreadsheetCellIfNotExist(worksheet, cell2Name, getRow);

			MergeCells mergeCells;
			// Reuses the first existing MergeCells element, so every merge on the sheet goes into
			// one list.
			if (worksheet.Elements<MergeCells>().Any())
			{
				mergeCells = worksheet.Elements<MergeCells>().First();
			}
			else
			{
				mergeCells = new MergeCells();

				// The chain tries the elements nearest before mergeCells in Open XML schema order
				// first, falling back to SheetData, so the new element is inserted at a valid
				// position. If SheetData is also absent, First throws.
				if (worksheet.Elements<CustomSheetView>().Any())
				{
					worksheet.InsertAfter(mergeCells, worksheet.Elements<CustomSheetView>().First());
				}
				else if (worksheet.Elements<DataConsolidate>().Any())
				{
					worksheet.InsertAfter(mergeCells, worksheet.Elements<DataConsolidate>().First());
				}
				else if (worksheet.Elements<SortState>().Any())
				{
					worksheet.InsertAfter(mergeCells, worksheet.Elements<SortState>().First());
				}
				else if (worksheet.Elements<AutoFilter>().Any())
				{
					worksheet.InsertAfter(mergeCells, worksheet.Elements<AutoFilter>().First());
				}
				else if (worksheet.Elements<Scenarios>().Any())
				{
					worksheet.InsertAfter(mergeCells, worksheet.Elements<Scenarios>().First());
				}
				else if (worksheet.Elements<ProtectedRanges>().Any())
				{
					worksheet.InsertAfter(mergeCells, worksheet.Elements<ProtectedRanges>().First());
				}
				else if (worksheet.Elements<SheetProtection>().Any())
				{
					worksheet.InsertAfter(mergeCells, worksheet.Elements<SheetProtection>().First());
				}
				else if (worksheet.Elements<SheetCalculationProperties>().Any())
				{
					worksheet.InsertAfter(mergeCells, worksheet.Elements<SheetCalculationProperties>().First());
				}
				else
				{
					worksheet.InsertAfter(mergeCells, worksheet.Elements<SheetData>().First());
				}
			}

			// For example, columns 1 to 3 and rows 2 to 4 give the reference "A2:C4".
			var mergeCell = new MergeCell { Reference = new StringValue(cell1Name + ":" + cell2Name) };
			mergeCells.Append(mergeCell);
		}

		// Given cell name and the worksheet containing it, this method creates an empty cell if it doesn't already exists,
		// otherwise it does nothing
		private static void CreateSpreadsheetCellIfNotExist(C.Worksheet worksheet, string cellName, Func<uint, C.Row> getRow)
		{
			var colName = GetColumnName(cellName);
			var rowIndex = GetRowIndex(cellName);
			// Matches rows by RowIndex; rows without one are ignored.
			var row = worksheet.Descendants<C.Row>().FirstOrDefault(r => (r.RowIndex != null) && (r.RowIndex.Value == rowIndex));

			if (row == null)
			{
				// getRow must return a row already placed in the sheet, because the new cell is
				// only appended to it here.
				var newRow = getRow(rowIndex);
				var newCell = new C.Cell { CellReference = new StringValue(cellName) };
				newRow.Append(newCell);
				worksheet.Save();
			}
			else
			{
				if (!row.Elements<C.Cell>().Any(c => c.CellReference.Value == cellName))
				{
					var newCell = new C.Cell { CellReference = new StringValue(cellName) };
					// Inserts before the first cell with a higher column so cells stay in column
					// order; adding C2 to a row holding A2 and D2 puts it before D2.
					var nextCell = row.Elements<C.Cell>().FirstOrDefault(c => GetColumnIndex(GetColumnName(c.CellReference.Value)) > GetColumnIndex(colName));
					if (nextCell != null)
						row.InsertBefore(newCell, nextCell);
					else
						row.Append(newCell);
					worksheet.Save();
				}
			}
		}

		/// <summary>
		/// Returns the first run of letters, e.g. "AB12" gives "AB".
		/// </summary>
		private static string GetColumnName(string cellName)
		{
			var regex = new Regex("[A-Za-z]+");
			return regex.Match(cellName).Value;
		}

		// Given a cell name, parses it and returns the row cell's index.
		private static uint GetRowIndex(string cellName)
		{
			// Returns the first run of digits, e.g. "AB12" gives 12; uint.Parse throws
			// FormatException if the name has none.
			var regex = new Regex(@"\d+");
			string rowPart = regex.Match(cellName).Value;
			return uint.Parse(rowPart);
		}

		/// <summary>
		/// Bijective base 26 with A=1: 28 becomes 27, then 27%26=1 gives 'B' and 27/26-1=0. Next
		/// 0%26=0 gives 'A' in front, and 0/26-1=-1 stops the loop, so the result is "AB".
		/// </summary>
		internal static string GetColumnName(int colIndex)
		{
			colIndex -= 1;
			if (colIndex < 0)
				throw new ArgumentOutOfRangeException();

			var builder = new StringBuilder();

			do
			{
				builder.Insert(0, Convert.ToChar(((int)'A') + colIndex % 26).ToString());
				colIndex = (colIndex / 26) - 1;
			}

			while (colIndex > -1);

			return builder.ToString();
		}

		/// <summary>
		/// Inverse of GetColumnName, case-insensitive: "AB" gives 0*26+1=1, then 1*26+2=28.
		/// Non-letter characters are not rejected.
		/// </summary>
		internal static int GetColumnIndex(string columnName)
		{
			if (string.IsNullOrEmpty(columnName))
				throw new ArgumentNullException("columnName");

			columnName = columnName.ToUpperInvariant();

			int sum = 0;

			for (int i = 0; i < columnName.Length; i++)
			{
				sum *= 26;
				sum += (columnName[i] - 'A' + 1);
			}

			return sum;
		}
	}

	internal class FormatData
	{
		internal string FontFamily { get; set; }
		internal double FontSize { get; set; }
		internal bool IsUnderlined { get; set; }
		internal bool IsItalic { get; set; }
		internal bool IsBold { get; set; }
		internal Alignment Alignment { get; set; }
		internal string Color { get; set; }
		internal string Background { get; set; }

		/// <summary>
		/// Joins every formatting field into one string and hashes it, so instances with equal
		/// field values hash alike. Alignment parts that are not set add nothing.
		/// </summary>
		public override int GetHashCode()
		{
			string alignment = string.Empty;
			if (Alignment != null)
			{
				// Horizontal, Vertical and WrapText are each optional.
				alignment += Alignment.Horizontal?.Value.ToString() + Alignment.Vertical?.Value.ToString();
				if (Alignment.WrapText?.HasValue == true)
					alignment += Alignment.WrapText.Value.ToString();
			}
			return (FontFamily + FontSize + IsUnderlined.ToString() + IsItalic.ToString() + IsBold + alignment + Color + Background).GetHashCode();
		}
	}
}
