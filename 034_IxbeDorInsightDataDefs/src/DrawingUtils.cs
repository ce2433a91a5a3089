/*
 * Rescales image bytes to an exact width and height with bicubic interpolation and re-encodes the
 * result as PNG, returning the input array itself when it is null, empty, already that size, or
 * not readable as an image.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// Image helpers.
    /// </summary>
    public static class DrawingUtils
    {
        /// <summary>
        /// The image scaled to the given size and stored as PNG; input that is not an image is
        /// returned as it is.
        /// </summary>
        public static byte[] ResizeImage(byte[] image, int width, int height)
        {
            if (image == null || image.Length == 0)
            {
                return image;
            }
            try
            {
                using (var input = new MemoryStream(image))
                using (var source = Image.FromStream(input))
                {
                    // Same-size input comes back in its original encoding, not converted to PNG.
                    if (source.Width == width && source.Height == height)
                    {
                        return image;
                    }
                    using (var target = new Bitmap(width, height))
                    using (Graphics graphics = Graphics.FromImage(target))
                    using (var output = new MemoryStream())
                    {
                        // Aspect ratio is not kept: the source is stretched to fill the whole
                        // target.
                        graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        graphics.DrawImage(source, 0, 0, width, height);
                        target.Save(output, ImageFormat.Png);
                        return output.ToArray();
                    }
                }
            }
            catch (ArgumentException)
            {
                // Bytes that are not a valid image, and a width or height that is not positive,
                // raise ArgumentException, so the original bytes are handed back.
                return image;
            }
        }
    }
}
