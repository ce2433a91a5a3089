/*
 * Update timing options, where OnNewKey is 0 and so the default value.
 */
namespace IxbeDor.Insight.DataDefs.QueryOptimizers
{
    public enum EUpdateLifecycle
    {
        OnNewKey,
        Never,
        NotExecute
    }
}
