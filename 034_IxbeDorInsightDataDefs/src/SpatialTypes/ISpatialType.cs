/*
 * Gives a spatial value a method that returns it as well-known text.
 */
namespace IxbeDor.Insight.DataDefs.SpatialTypes
{
    public interface ISpatialType
    {
        string GetWellKnownText();
    }
}
