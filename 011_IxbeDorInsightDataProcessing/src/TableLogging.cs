using System;
using System.Collections.Generic;
using System.Text;

namespace IxbeDor.Insight.DataProcessing
{
	/// <summary>
	///     Helps create logging for table printing.
	/// </summary>
	public sealed class TableLogging
	{

		public const int AlignmentLeft   = 0;
		public const int AlignmentCenter = 1;
		public const int AlignmentRight  = 2;

		/// <summary>
		///     Starts new logging with a start row for column headers.
		/// </summary>
		/// <param name="values">Required. The list of strings to add in the start row.</param>
		/// <param name="alignments">
		///     Optional. A custom function that returns a Text Alignment for a given index and text in the
		///     <see cref="values" /> argument.
		/// </param>
		/// <param name="capacity">Optional. A 32-bit integer that specifies the total number of rows that the list can initially store.</param>
		public void Start(IReadOnlyList<string> values, Func<int, string, int> alignments = null, int capacity = 0)
		{
			if (values == null)
			{
				throw new ArgumentNullException(nameof(values));
			}

			// Start resets all rows, so calling it again discards earlier data.
			Rows = new(capacity);

			var texts = new string[values.Count];
			Lengths    = new int[values.Count];
			Alignments = new TextAlignment[values.Count];

			for (var index = 0; index < texts.Length; index++)
			{
				var value = values[index];
				// Header cells are quoted, so a column named Id takes four characters of width.
				var quotedHeader  = $@"""{value}""";

				texts[index]   = quotedHeader;
				Lengths[index] = quotedHeader.Length;
				var alignment = alignments == null ? AlignmentLeft : alignments(index, value);
				// The alignment int is cast unchecked; a value outside 0 to 2 fails only later in
				// AlignText.
				Alignments[index] = (TextAlignment) alignment;
			}

			Rows.Add(texts);
		}

		/// <summary>
		///     Adds a new row with data.
		/// </summary>
		/// <param name="values">Required. The list of strings to add in the new data row.</param>
		public void Add(IReadOnlyList<string> values)
		{
			if (values == null)
			{
				throw new ArgumentNullException(nameof(values));
			}

			// Add requires a prior Start, which sets the column widths and alignments.
			if (Lengths == null || Alignments == null || Rows == null)
			{
				throw new InvalidOperationException();
			}

			var texts = new string[values.Count];

			// A row longer than the header overflows Lengths; rows are expected to have as many
			// cells as the header.
			for (var index = 0; index < values.Count; index++)
			{
				var cell = values[index];
				texts[index] = cell;
				// Column width is the longest cell seen, header included.
				Lengths[index] = Math.Max(Lengths[index], cell.Length);
			}

			Rows.Add(texts);
		}

		private static string AlignText(string value, TextAlignment alignment, int length)
		{
			switch (alignment)
			{
				case TextAlignment.Left:
					return value.PadRight(length);

				case TextAlignment.Center:
					// Odd padding puts the extra space after; width 7 for "abcd" gives one space
					// before and two after.
					var extra       = length - value.Length;
					var extraBefore = extra / 2;
					var extraAfter  = extra - extraBefore;

					return new string(' ', extraBefore) + value + new string(' ', extraAfter);

				case TextAlignment.Right:
					return value.PadLeft(length);

				default:
					throw new ArgumentOutOfRangeException(nameof(alignment), alignment, null);
			}
		}

		/// <summary>
		///     Writes the table into a string builder.
		/// </summary>
		public void Write(StringBuilder builder)
		{
			if (builder == null)
			{
				throw new ArgumentNullException(nameof(builder));
			}

			if (Lengths == null || Alignments == null || Rows == null)
			{
				throw new InvalidOperationException();
			}

			for (var rowIndex = 0; rowIndex < Rows.Count; rowIndex++)
			{
				var row = Rows[rowIndex];

				for (var columnIndex = 0; columnIndex < row.Length; columnIndex++)
				{
					var message = row[columnIndex];
					var alignment = AlignText(message, Alignments[columnIndex], Lengths[columnIndex]);
					builder.Append(alignment);

					if (columnIndex < row.Length - 1)
					{
						builder.Append(@" | ");
					}
				}

				// No line break after the last row, so the caller decides how the table ends.
				if (rowIndex < Rows.Count - 1)
				{
					builder.AppendLine();
				}
			}
		}

		public override string ToString()
		{
			var builder = new StringBuilder();
			Write(builder);

			return builder.ToString();
		}

		private List<string[]> Rows { get; set; } = new();

		private int[] Lengths { get; set; }

		private TextAlignment[] Alignments { get; set; }

		public int Count
		{
			get
			{
				if (Rows == null)
				{
					return 0;
				}

				if (Lengths == null)
				{
					return Rows.Count;
				}

				// Once Start has run, the first row is the header and is not counted.
				return Rows.Count - 1;
			}
		}

		private enum TextAlignment
		{
			Left   = AlignmentLeft,
			Center = AlignmentCenter,
			Right  = AlignmentRight
		}
	}
}
