// Stand-in for PDFlib_dotnet.PDFlib (see PDFlib.cs): images and templates placed with fit_image.
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;

namespace PDFlib_dotnet
{
    public partial class PDFlib
    {
        private readonly Dictionary<int, object> _images = new Dictionary<int, object>();
        private int _nextImage;

        private int AddImage(object image)
        {
            int handle = _nextImage++;
            _images[handle] = image;
            return handle;
        }

        /// <summary>
        /// Loads a PNG, JPEG, GIF, BMP or TIFF image from a virtual file or a file.
        /// </summary>
        public int load_image(string imagetype, string filename, string optlist)
        {
            var opts = new OptList(optlist);
            var data = ReadFile(filename);
            if (data == null) return Fail("load_image", $"Couldn't open image file '{filename}'", opts);
            try
            {
                return AddImage(XImage.FromStream(new MemoryStream(data)));
            }
            catch (Exception ex)
            {
                return Fail("load_image", $"Couldn't read image '{filename}': {ex.Message}", opts);
            }
        }

        public void close_image(int image)
        {
            _images.Remove(image);
        }

        /// <summary>
        /// width and height of an image or template in points.
        /// </summary>
        public double info_image(int image, string keyword, string optlist)
        {
            var size = ImageSize(GetImage("info_image", image));
            switch (keyword.ToLowerInvariant())
            {
                case "width":
                case "imagewidth": return size.Width;
                case "height":
                case "imageheight": return size.Height;
                default: return 0;
            }
        }

        /// <summary>
        /// Places an image or template with (x, y) as the lower left reference point. Options:
        /// boxsize, fitmethod (nofit, meet, auto, entire, clip), position, matchbox.
        /// </summary>
        public void fit_image(int image, double x, double y, string optlist)
        {
            var canvas = Current("fit_image");
            var img = GetImage("fit_image", image);
            var opts = new OptList(optlist);
            var natural = ImageSize(img);
            var boxSize = opts.Has("boxsize") ? OptList.ParseNumbers(opts.Get("boxsize")) : null;
            var box = boxSize != null && boxSize.Length >= 2
                ? Box(canvas, x, y, boxSize[0], boxSize[1])
                : Box(canvas, x, y, natural.Width, natural.Height);
            PlaceImage(canvas, image, box, opts);
        }

        internal void PlaceImage(Canvas canvas, int image, XRect box, OptList opts)
        {
            var img = GetImage("fit_image", image);
            var natural = ImageSize(img);
            var fitMethod = OptList.Unbrace(opts.Get("fitmethod", "nofit")).ToLowerInvariant();
            double w = natural.Width, h = natural.Height;
            if (natural.Width > 0 && natural.Height > 0)
            {
                double sx = box.Width / natural.Width, sy = box.Height / natural.Height;
                switch (fitMethod)
                {
                    case "meet":
                        w *= Math.Min(sx, sy);
                        h *= Math.Min(sx, sy);
                        break;
                    case "auto":
                        if (sx < 1 || sy < 1)
                        {
                            w *= Math.Min(sx, sy);
                            h *= Math.Min(sx, sy);
                        }
                        break;
                    case "entire":
                        w = box.Width;
                        h = box.Height;
                        break;
                    case "slice":
                        w *= Math.Max(sx, sy);
                        h *= Math.Max(sx, sy);
                        break;
                }
            }

            // position: horizontal and vertical keywords or percentages; "left bottom" by default.
            var position = OptList.Unbrace(opts.Get("position", "left bottom")).ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string horizontal = position.Length > 0 ? position[0] : "left";
            string vertical = position.Length > 1 ? position[1] : horizontal == "center" ? "center" : "bottom";
            double px = horizontal == "center" || horizontal == "50" ? box.Left + (box.Width - w) / 2 : horizontal == "right" || horizontal == "100" ? box.Right - w : box.Left;
            double py = vertical == "center" || vertical == "50" ? box.Top + (box.Height - h) / 2 : vertical == "top" || vertical == "100" ? box.Top : box.Bottom - h;
            var target = new XRect(px, py, w, h);
            bool clip = fitMethod == "clip" || fitMethod == "slice";

            canvas.Draw(g =>
            {
                var state = g.Save();
                if (clip) g.IntersectClip(box);
                if (img is TemplateCanvas template) template.PlaceOn(g, target);
                else g.DrawImage((XImage)img, target);
                g.Restore(state);
            });

            if (opts.GetBool("showborder", false))
            {
                var pen = new XPen(XColors.Black, 0.5);
                canvas.Draw(g => g.DrawRectangle(pen, box));
            }

            if (opts.Has("matchbox"))
                new MatchBoxSpec(opts.GetList("matchbox")).Place(canvas, target);
        }

        private object GetImage(string api, int image)
        {
            if (!_images.TryGetValue(image, out var img)) throw Error(api, $"Invalid image handle {image}");
            return img;
        }

        private static XSize ImageSize(object img)
        {
            if (img is TemplateCanvas template) return new XSize(template.Width, template.Height);
            var x = (XImage)img;
            return new XSize(x.PointWidth, x.PointHeight);
        }
    }
}
