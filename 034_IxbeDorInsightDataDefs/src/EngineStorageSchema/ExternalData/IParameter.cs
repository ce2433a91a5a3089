/*
 * A parameter exposes only a read-only string representation.
 */
using IxbeDor.Insight.Common;
using System.Diagnostics.CodeAnalysis;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData
{
    public interface IParameter
    {
        string Representation { get; }
    }
}
