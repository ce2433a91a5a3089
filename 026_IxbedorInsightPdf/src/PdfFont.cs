/*
 * Identifies a font by family name and style flags and delegates font ids, option strings and text
 * measurement to PdfGraphics. Equality and hashing use both fields, so a font can key lookups by
 * family and style.
 */
using System.Drawing;

namespace Ixbedor.Insight.Pdf
{
    public struct PdfFont
    {
        public PdfFont(string fontFamily) : this(fontFamily, FontStyle.Regular)
        {
        }

        public PdfFont(string fontFamily, FontStyle fontStyle)
        {
            FontFamily = fontFamily;
            FontStyle = fontStyle;
        }

        public string FontFamily { get; }

        public FontStyle FontStyle { get; }

        public bool Bold => FontStyle.HasFlag(FontStyle.Bold);

        public bool Italic => FontStyle.HasFlag(FontStyle.Italic);

        public double GetTextWidth(PdfGraphics graphics, string text, double fontSize)
        {
            // Measures with PDFlib's info_textline, using the same font options the text would be
            // drawn with.
            return graphics.PdfLib.info_textline(text, "textwidth", GetFontOpt(graphics, fontSize));
        }
        /// <summary>
        /// Returns the font size itself as the height, without looking at font metrics.
        /// </summary>
        public double Height(PdfGraphics graphics, double fontSize)
        {
            return fontSize;
        }


        internal string GetFontOpt(PdfGraphics g, double fontSize)
        {
            return g.GetFontOptions(this, fontSize);
        }

        internal int GetFontId(PdfGraphics g)
        {
            return g.GetFontId(this);
        }

        public bool Equals(PdfFont other)
        {
            return string.Equals(FontFamily, other.FontFamily) && FontStyle == other.FontStyle;
        }

        public override bool Equals(object obj)
        {
            return obj is PdfFont f && Equals(f);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The 397 multiplier mixes the family hash before the style flags are XORed in; a
                // null family hashes as 0.
                return ((FontFamily != null ? FontFamily.GetHashCode() : 0) * 397) ^ (int) FontStyle;
            }
        }
    }
}
