/*
 * Creation timing options: OnSystemStart is 0 and the default, then OnBatchStart and OnFirstUse.
 */
namespace IxbeDor.Insight.DataDefs.QueryOptimizers
{
    public enum ECreateLifecycle
    {
        OnSystemStart,
        OnBatchStart,
        OnFirstUse
    }
}
