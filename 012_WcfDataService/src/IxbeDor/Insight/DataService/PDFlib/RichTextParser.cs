/*
 * Models rich text for PDF output as paragraphs with an alignment, each made of text parts that
 * can carry text, a link, an image and a style map of string keys to string values.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using HtmlAgilityPack;

namespace IxbeDor.Insight.DataService.PDFlib
{
    internal class Paragraph
    {
        public TextAlignment Alignment { get; set; }

        public IEnumerable<TextPart> TextParts { get; set; }
    }

    internal class TextPart
    {
        public string Text { get; set; }

        public string Url { get; set; }

        public Image Image { get; set; }

        public Dictionary<string, string> Style { get; set; }
    }

    internal class RichTextParser
    {
        public IEnumerable<Paragraph> Parse(string html)
        {
            return null;
        }
    }
}
