/*
 * Tells how a location is given: at a fixed position or after some text.
 */
namespace IxbeDor.Insight.DataDefs.FileProcessor
{
    public enum LocationDetails
    {
        FixedPosition,
        AfterTheText
    }
}
