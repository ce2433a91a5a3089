/*
 * Edits per field or per record; it has no data-contract attributes.
 */
namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    public enum EEditMode
    {
        Field,
        Record
    }
}
