/*
 * One font file as FontManager uses it: family name, the name PDFlib loads it under, bold and
 * italic flags, raw bytes and an optional Unicode range in PDFlib form.
 */
namespace Ixbedor.Insight.Pdf.Fonts
{
    public class FontDescription
    {
        public string FontFamily { get; }
        public string FileName { get; }
        public bool Bold { get; }
        public bool Italic { get; }
        public byte[] FontData { get; }
        /// <summary>
        /// Null unless given; FontManager turns it into forcechars when this font serves as a
        /// fallback.
        /// </summary>
        public string UnicodeRange { get; }

        public FontDescription(string fontFamily, string fileName, bool bold, bool italic, byte[] fontData, string unicodeRange = null)
        {
            Bold = bold;
            Italic = italic;
            FontFamily = fontFamily;
            FileName = fileName;
            FontData = fontData;
            UnicodeRange = unicodeRange;
        }
    }
}
