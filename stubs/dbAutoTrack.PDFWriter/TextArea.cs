// Stand-in for dbAutoTrack.PDFWriter.TextArea (dbAutoTrack PDFWriter block of styled, wrapped
// paragraphs with padding; hyperlinks become link annotations).
using dbAutoTrack.PDFWriter.Graphics;
using System.Collections.Generic;
using System.Linq;

namespace dbAutoTrack.PDFWriter
{
    public class TextArea
    {
        private readonly List<TextLayout.Paragraph> _paragraphs = new List<TextLayout.Paragraph>();

        public TextArea(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; set; }
        public float Height { get; set; }
        public float LeftPad { get; set; }
        public float RightPad { get; set; }
        public float TopPad { get; set; }
        public float BottomPad { get; set; }
        public TextAlignment Alignment { get; set; } = TextAlignment.Left;

        public void NewPara(TextAlignment alignment)
        {
            _paragraphs.Add(new TextLayout.Paragraph { Alignment = alignment });
        }

        public void AddContent(string text, TextStyle style)
        {
            AddContent(text, style, null);
        }

        public void AddContent(string text, TextStyle style, string hyperlink)
        {
            if (_paragraphs.Count == 0) NewPara(Alignment);
            _paragraphs.Last().Runs.Add(new TextLayout.Run { Text = text, Style = style, Link = hyperlink });
        }

        internal TextLayout Layout()
        {
            return new TextLayout(_paragraphs, System.Math.Max(0, Width - LeftPad - RightPad), true);
        }

        /// <summary>
        /// Height of the laid out text plus the top and bottom padding.
        /// </summary>
        public float MeasureHeight()
        {
            return (float)Layout().Height + TopPad + BottomPad;
        }
    }
}
