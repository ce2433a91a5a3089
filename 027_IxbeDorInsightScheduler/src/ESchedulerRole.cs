/*
 * Defines two roles a scheduler instance can take: Main or DataLoader.
 */
namespace IxbeDor.Insight.Scheduler
{
    public enum ESchedulerRole
    {
        Main,
        DataLoader
    }
}
