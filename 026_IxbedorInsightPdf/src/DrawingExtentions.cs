/*
 * Adds a fixed amount, or another Size's width and height, to both dimensions; Size is a struct,
 * so the caller's value is untouched.
 */
using System.Windows;

namespace Ixbedor.Insight.Pdf
{
    public static class DrawingExtentions
    {
        public static Size Grow(this Size size, double grow)
        {
            size.Height += grow;
            size.Width += grow;
            return size;
        }

        public static Size Grow(this Size size, Size grow)
        {
            size.Height += grow.Height;
            size.Width += grow.Width;
            return size;
        }
    }
}
