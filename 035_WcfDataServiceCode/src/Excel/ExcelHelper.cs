namespace WcfDataService.Code.Excel
{
	using DocumentFormat.OpenXml;
	using DocumentFormat.OpenXml.Spreadsheet;
	using System;
	using System.Linq;
	using System.Text;
	using System.Text.RegularExpressions;

	/// <summary>
	/// Helper for Excel generation
	/// </summary>
	internal static class ExcelHelper
	{
		/// <summary>
		/// Merge Excel cells
		/// </summary>
		/// <param name="worksheet">Worksheet</param>
		/// <param name="columnStart">Column start index</param>
		/// <param name="rowStart">Row start index</param>
		/// <param name="columnEnd">Column end index</param>
		/// <param name="rowEnd">Row end index</param>
		/// <param name="getRow">Result row of the method</param>
		internal static void MergeCells(this DocumentFormat.OpenXml.Spreadsheet.Worksheet worksheet, int columnStart, int rowStart, int columnEnd, int rowEnd, Func<uint, Row> getRow)
		{
			// Indices are 1-based: column 1 maps to "A" and row 1 stays 1, so (1,1) gives "A1" and
			// (28,3) gives "AB3".
			var cell1Name = ExcelHelper.GetCellReference(columnStart, rowStart);
			var cell2Name = ExcelHelper.GetCellReference(columnEnd, rowEnd);

			MergeCells(worksheet, cell1Name, cell2Name, getRow);
		}

		/// <summary>
		/// Returns column and row indices for cell
		/// </summary>
		/// <param name="colIndex">Coloumn index</param>
		/// <param name="rowIndex">Row index</param>
		/// <returns>Coordinates</returns>
		internal static string GetCellReference(int colIndex, int rowIndex)
		{
			// Zero passes this check for both values; GetColumnName then rejects column 0, while
			// row 0 is accepted and yields a reference such as "A0".
			if (colIndex < 0 || rowIndex < 0)
			{
				throw new ArgumentOutOfRangeException();
			}

			string column = ExcelHelper.GetColumnName(colIndex);

			return string.Format("{0}{1}", column, rowIndex);
		}

		/// <summary>
		/// Merge cells with specified names
		/// </summary>
		/// <param name="worksheet">Excel worksheet with open xml</param>
		/// <param name="cell1Name">Name of first cell</param>
		/// <param name="cell2Name">Name of the secons cell</param>
		/// <param name="getRow">Function to restore row reference</param>
		private static void MergeCells(DocumentFormat.OpenXml.Spreadsheet.Worksheet worksheet, string cell1Name, string cell2Name, Func<uint, Row> getRow)
		{
			// Both corner cells are made to exist in the sheet data before the range is recorded,
			// so the merge references cells that are present.
			CreateSpreadsheetCellIfNotExist(worksheet, cell1Name, getRow);
			CreateSpreadsheetCellIfNotExist(worksheet, cell2Name, getRow);

			MergeCells mergeCells;
			if (worksheet.Elements<MergeCells>().Any())
			{
				mergeCells = worksheet.Elements<MergeCells>().First();
			}
			else
			{
				// A worksheet holds at most one MergeCells element, so it is reused when present
				// and created only once.
				mergeCells = new MergeCells();

				// Insert a MergeCells object into the specified position.
				if (worksheet.Elements<CustomSheetView>().Any())
				{
					// The schema fixes the order of worksheet children; MergeCells goes after the
					// last of these optional elements that exists, checked from the latest allowed
					// position backwards, and after SheetData when none of them is present.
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

			// Create the merged cell and append it to the MergeCells collection.
			MergeCell mergeCell = new MergeCell()
			{
				Reference = new StringValue(cell1Name + ":" + cell2Name)
			};

			// Ranges are appended without checking for overlap or duplicates, so merging the same
			// range twice adds a second entry.
			mergeCells.Append(mergeCell);
		}

		/// <summary>
		/// If not exist creates specified on the current position spreadsheet cell if it doesn't exist
		/// </summary>
		/// <param name="worksheet">Excel worksheet with open xml</param>
		/// <param name="cellName">Name of the cell</param>
		/// <param name="getRow">Function to restore row reference</param>
		private static void CreateSpreadsheetCellIfNotExist(Worksheet worksheet, string cellName, Func<uint, Row> getRow)
		{
			var columnName = GetColumnName(cellName);
			var rowIndex = GetRowIndex(cellName);

			// Rows are matched by RowIndex, so every existing row must carry one or this lookup
			// throws.
			Row row = worksheet.Descendants<Row>().FirstOrDefault(r => r.RowIndex.Value == rowIndex);
			if (row == null)
			{
				// The caller supplies the new row and is expected to set its RowIndex; the row is
				// appended at the end of the sheet data, not inserted in row order.
				row = getRow(rowIndex);

				Cell cell = new Cell { CellReference = new StringValue(cellName) };
				row.Append(cell);
				worksheet.Descendants<SheetData>().First().Append(row);
				// The part is saved after each added cell, so merging two new corners saves up to
				// twice.
				worksheet.Save();

				return;
			}

			// A new cell is appended at the end of the row, so its position follows insertion
			// order, not column order.
			var cellExists = row.Elements<Cell>().Any(c => c.CellReference.Value == cellName);

			if (!cellExists)
			{
				Cell cell = new Cell { CellReference = new StringValue(cellName) };
				row.Append(cell);
				worksheet.Save();
			}
		}

		/// <summary>
		/// Returns column name from combined column and and row index
		/// </summary>
		/// <param name="cellName">Name of the cell</param>
		/// <returns>Column name</returns>
		private static string GetColumnName(string cellName)
		{
			const string RowRegEx = @"[A-Za-z]+";

			Regex regex = new Regex(RowRegEx);
			var match = regex.Match(cellName);

			return match.Value;
		}

		/// <summary>
		/// Returns row index from combined column and row index
		/// </summary>
		/// <param name="cellName">Cell index</param>
		/// <returns>Row index</returns>
		private static uint GetRowIndex(string cellName)
		{
			const string RowRegEx = @"\d+";

			Regex regex = new Regex(RowRegEx);
			var match = regex.Match(cellName);

			// Takes the first run of digits; a reference without digits makes uint.Parse throw.
			return uint.Parse(match.Value);
		}

		/// <summary>
		/// Returns column name by given columnIndex
		/// </summary>
		/// <param name="colIndex">Column index</param>
		/// <returns>Column name</returns>
		internal static string GetColumnName(int colIndex)
		{
			// Shifts the 1-based index to 0-based so that 0 maps to 'A'.
			--colIndex;

			if (colIndex < 0)
			{
				throw new ArgumentOutOfRangeException();
			}

			var columnName = new StringBuilder();

			do
			{
				// 65 is the code of 'A'; each pass prepends one letter, least significant first.
				columnName.Insert(0, Convert.ToChar((colIndex % 26) + 65).ToString());
				// The extra minus one makes the base-26 digits have no zero: 26 gives "Z" and 27
				// gives "AA".
				colIndex = (colIndex / 26) - 1;
			}
			while (colIndex > -1);

			return columnName.ToString();
		}
	}
}
