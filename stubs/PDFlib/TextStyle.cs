// Part of the PDFlib stand-in: the text formatting options of a textflow or text line (font,
// size, colour, alignment, leading, simulated styles).
using System;
using PdfSharp.Drawing;

namespace PDFlib_dotnet
{
    internal class TextStyle
    {
        public int Font = -1;
        public double FontSize = 12;
        public XColor? FillColor = XColors.Black;
        public string Alignment = "left";
        public string Leading = "100%";
        public bool FakeBold;
        public double ItalicAngle;
        public bool Underline;
        public bool Strikeout;

        public TextStyle Clone()
        {
            return (TextStyle)MemberwiseClone();
        }

        /// <summary>
        /// Applies the formatting options found in <paramref name="opts"/>; the others stay.
        /// </summary>
        public void Apply(OptList opts)
        {
            if (opts.Has("font")) Font = (int)opts.GetDouble("font", Font);
            if (opts.Has("fontsize")) FontSize = opts.GetDouble("fontsize", FontSize);
            if (opts.Has("fillcolor")) FillColor = OptList.ParseColor(opts.Get("fillcolor"));
            if (opts.Has("alignment")) Alignment = OptList.Unbrace(opts.Get("alignment")).ToLowerInvariant();
            if (opts.Has("leading")) Leading = OptList.Unbrace(opts.Get("leading"));
            if (opts.Has("fakebold")) FakeBold = opts.GetBool("fakebold", FakeBold);
            if (opts.Has("italicangle")) ItalicAngle = opts.GetDouble("italicangle", ItalicAngle);
            if (opts.Has("underline")) Underline = opts.GetBool("underline", Underline);
            if (opts.Has("strikeout")) Strikeout = opts.GetBool("strikeout", Strikeout);
        }

        public double LeadingValue => OptList.ParseLength(Leading, FontSize, FontSize);

        /// <summary>
        /// fakebold and a nonzero italicangle pick the bold and italic font styles here, with no
        /// slant by the given angle. PDFlib simulates both on the font's own glyphs.
        /// </summary>
        public XFontStyleEx XStyle
        {
            get
            {
                var style = XFontStyleEx.Regular;
                if (FakeBold) style |= XFontStyleEx.Bold;
                if (Math.Abs(ItalicAngle) > 0.001) style |= XFontStyleEx.Italic;
                if (Underline) style |= XFontStyleEx.Underline;
                if (Strikeout) style |= XFontStyleEx.Strikeout;
                return style;
            }
        }
    }
}
