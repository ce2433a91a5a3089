// Part of the PDFlib stand-in: what drawing goes to (a page or a template), with the matchbox
// rectangles placed on it. Coordinates are top-down (origin top left, y grows downward).
using System;
using System.Collections.Generic;
using PdfSharp.Drawing;

namespace PDFlib_dotnet
{
    internal abstract class Canvas
    {
        protected Canvas(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }

        public double Height { get; }

        public Dictionary<string, List<XRect>> MatchBoxes { get; } = new Dictionary<string, List<XRect>>();

        public abstract void Draw(Action<XGraphics> draw);

        public void AddMatchBox(string name, XRect rect)
        {
            if (string.IsNullOrEmpty(name)) return;
            if (!MatchBoxes.TryGetValue(name, out var list))
                MatchBoxes[name] = list = new List<XRect>();
            list.Add(rect);
        }
    }
}
