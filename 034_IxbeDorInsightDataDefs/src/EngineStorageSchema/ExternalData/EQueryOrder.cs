/*
 * Query sort order: ascending, descending, or NONE for no order.
 */
namespace IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData
{
    public enum EQueryOrder
    {
        ASC,
        DESC,
        NONE
    }
}
