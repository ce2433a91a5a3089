// Part of the PDFlib stand-in: a PDFlib template (reusable drawing placed later with fit_image);
// its drawing is recorded and replayed where it is placed.
using System;
using System.Collections.Generic;
using PdfSharp.Drawing;

namespace PDFlib_dotnet
{
    internal class TemplateCanvas : Canvas
    {
        private readonly List<Action<XGraphics>> _recorded = new List<Action<XGraphics>>();

        public TemplateCanvas(double width, double height) : base(width, height)
        {
        }

        public override void Draw(Action<XGraphics> draw)
        {
            _recorded.Add(draw);
        }

        /// <summary>
        /// Replays the template into <paramref name="rect"/>, scaled from its own size.
        /// </summary>
        public void PlaceOn(XGraphics gfx, XRect rect)
        {
            var state = gfx.Save();
            gfx.TranslateTransform(rect.X, rect.Y);
            if (Width > 0 && Height > 0)
                gfx.ScaleTransform(rect.Width / Width, rect.Height / Height);
            foreach (var draw in _recorded)
                draw(gfx);
            gfx.Restore(state);
        }
    }
}
