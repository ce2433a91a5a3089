// Stand-in for Catfood.Shapefile.RectangleD: the bounding box of a shape (Top is the larger Y).
namespace Catfood.Shapefile
{
    public struct RectangleD
    {
        public RectangleD(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }

        public double Top { get; set; }

        public double Right { get; set; }

        public double Bottom { get; set; }
    }
}
