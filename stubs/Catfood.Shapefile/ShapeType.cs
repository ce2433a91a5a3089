// Stand-in for Catfood.Shapefile.ShapeType: the kind of geometry a shapefile record holds (Esri shape type codes).
namespace Catfood.Shapefile
{
    public enum ShapeType
    {
        Null = 0,
        Point = 1,
        PolyLine = 3,
        Polygon = 5,
        MultiPoint = 8
    }
}
