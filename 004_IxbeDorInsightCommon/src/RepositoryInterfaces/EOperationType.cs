/*
 * Repository operation kinds numbered 0 to 3, then Change as 4 and Remove as 5 by position.
 */
namespace IxbeDor.Insight.Common.RepositoryInterfaces
{
    public enum EOperationType
    {
        Create = 0,
        Delete = 1,
        Update = 2,
        DeleteMany = 3,

        // Names the service (012/035) reads
        Change,
        Remove
    }
}
