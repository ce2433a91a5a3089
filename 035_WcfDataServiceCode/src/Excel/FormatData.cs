namespace WcfDataService.Code.Excel
{
	using DocumentFormat.OpenXml.Spreadsheet;

	/// <summary>
	/// Class that contains appearance format data
	/// </summary>
	internal class FormatData
	{
		/// <summary>
		/// Gets or sets the font family
		/// </summary>
		internal string FontFamily { get; set; }

		/// <summary>
		/// Gets or sets the font size
		/// </summary>
		internal double FontSize { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether type is a underlined
		/// </summary>
		internal bool IsUnderlined { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether type is a italic
		/// </summary>
		internal bool IsItalic { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether type is a bold
		/// </summary>
		internal bool IsBold { get; set; }

		/// <summary>
		/// Gets or sets the alignment
		/// </summary>
		internal Alignment Alignment { get; set; }

		/// <summary>
		/// Gets or sets the color
		/// </summary>
		internal string Color { get; set; }

		/// <summary>
		/// Gets or sets the background
		/// </summary>
		internal string Background { get; set; }

		/// <summary>
		/// Generate hash code for current instance
		/// </summary>
		/// <returns>Hash code</returns>
		public override int GetHashCode()
		{
			// Builds a text key from every formatting value so that equal formats produce the same
			// hash and a style can be reused.
			string alignment = string.Empty;
			if (this.Alignment != null)
			{
				// Horizontal, Vertical and WrapText are each optional.
				if (this.Alignment.Horizontal != null && this.Alignment.Horizontal.HasValue)
				{
					alignment += this.Alignment.Horizontal.Value.ToString();
				}

				if (this.Alignment.Vertical != null && this.Alignment.Vertical.HasValue)
				{
					alignment += this.Alignment.Vertical.Value.ToString();
				}

				if (this.Alignment.WrapText != null && this.Alignment.WrapText.HasValue)
				{
					alignment += this.Alignment.WrapText.Value.ToString();
				}
			}

			// Values are joined with no separator, so different field splits can produce the same
			// text, for example a family ending in a digit followed by a size.
			var toHash =
				this.FontFamily
				+ this.FontSize
				+ this.IsUnderlined
				+ this.IsItalic
				+ this.IsBold
				+ alignment
				+ this.Color
				+ this.Background;

			// Equals is not overridden, so hash-based collections still compare instances by
			// reference; the hash is useful only where the caller compares this value directly.
			return toHash.GetHashCode();
		}
	}
}
