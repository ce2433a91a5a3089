// Stand-in for Catfood.Shapefile.PointD: one coordinate pair of a shape.
namespace Catfood.Shapefile
{
    public struct PointD
    {
        public PointD(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }
}
