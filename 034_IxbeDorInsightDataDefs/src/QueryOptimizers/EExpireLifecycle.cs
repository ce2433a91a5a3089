/*
 * Expiry timing options, where Never is 0 and so the default value.
 */
namespace IxbeDor.Insight.DataDefs.QueryOptimizers
{
    public enum EExpireLifecycle
    {
        Never,
        AfterUse,
        OnBatchEnd
    }
}
