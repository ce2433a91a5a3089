/*
 * One read-only flag telling whether the program type is cloud.
 */
using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.Common
{
    public interface IProgramType
    {
        bool IsCloud { get; }
    }
}
