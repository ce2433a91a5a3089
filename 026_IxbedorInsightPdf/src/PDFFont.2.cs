/*
 * Describes a font for PDF output and turns it into an option string for the `pdfLib` object on
 * `PdfGraphics`. `GetTextWidth` sends that string, built by `GetFontOpt`, with the text to
 * `info_textline`. `GetFontOpt` first gets a font handle from `LoadFont` on the same graphics
 * object, so every width query goes through font loading.
 */
using Ixbedor.Insight.Pdf;
using System.Runtime.CompilerServices;
using System;
using System.Collections.Concurrent;
using System.Diagnostics.Contracts;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Drawing;
using System.Linq.Expressions;
using System.Linq;
using System.Text;
namespace Ixbedor.Insight.Pdf
{
    public struct PDFFont
    {
        public string FontFamily { get; set; }
        public string FontPath { get; set; }
        public FontStyle FontStyle { get; set; }

        public bool Embeded { get; set; }
        public byte[] FontData { get; set; }

        /// <summary>
        /// Chains down to the full constructor: Regular style, embedded, no path and an empty
        /// `FontData` array.
        /// </summary>
        public PDFFont(string fontFamily) : this(fontFamily, FontStyle.Regular)
        {
        }

        public PDFFont(string fontFamily, FontStyle fontStyle) : this(fontFamily, fontStyle, true)
        {
        }

        public PDFFont(string fontFamily, FontStyle fontStyle, bool embeded) : this(fontFamily, (string)null, fontStyle, embeded)
        {
        }

        /// <summary>
        /// The chained constructor first sets `FontData` to an empty array, and then the given
        /// `fontData` (null included) replaces it.
        /// </summary>
        public PDFFont(string fontFamily, byte[] fontData, FontStyle fontStyle, bool embeded) : this(fontFamily, (string)null, fontStyle, embeded)
        {
            FontData = fontData;
        }

        public PDFFont(string fontFamily, string fontPath, FontStyle fontStyle, bool embeded)
        {
            this.FontFamily = fontFamily;
            this.FontPath = fontPath;
            this.FontStyle = fontStyle;
            this.Embeded = embeded;
            FontData = new byte[0];
        }

        public double GetTextWidth(PdfGraphics graphics, string text, double fontSize)
        {
            return graphics.pdfLib.info_textline(text, "textwidth", GetFontOpt(graphics, fontSize));
        }

        public double Height(PdfGraphics graphics, double fontSize)
        {
            return fontSize;
        }

        /// <summary>
        /// Bold, Italic, Strikeout and Underline flags each map to one key. For example, font
        /// handle 3, size 12 and Bold|Underline give " font=3 fontsize ={12}  fakebold=true
        /// italicangle=0 strikeout=false underline=true".
        /// </summary>
        internal string GetFontOpt(PdfGraphics g, double fontSize)
        {
            int font = g.LoadFont(this);
            StringBuilder optlist = new StringBuilder();
            optlist.Append(" font=").Append(font);
            optlist.Append(" fontsize ={").Append(fontSize).Append("} ");
            // `bool.ToString()` gives "True"/"False", and it is lowercased here to "true"/"false".
            optlist.Append(" fakebold=").Append(FontStyle.HasFlag(FontStyle.Bold).ToString().ToLower());
            // Italic is rendered as a slant of -12, not as a separate font face.
            optlist.Append(" italicangle=").Append(FontStyle.HasFlag(FontStyle.Italic) ? -12 : 0);
            optlist.Append(" strikeout=").Append(FontStyle.HasFlag(FontStyle.Strikeout).ToString().ToLower());
            optlist.Append(" underline=").Append(FontStyle.HasFlag(FontStyle.Underline).ToString().ToLower());
            return optlist.ToString();
        }
    }
}
