/*
 * Analyzer for Guid dimensions that reads column 0 of each row as a nullable Guid. It registers no
 * narrower candidate types and does not override AnalyzeValue, so only the base class's handling
 * applies.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;

using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.DataProcessing.DataAnalysis
{
    [SuppressMessage("ReSharper", "ClassWithVirtualMembersNeverInherited.Local", Justification = "Keeping things together")]
    internal sealed class GuidDimensionAnalyzer : DimensionAnalyzer<Guid>
    {
        public GuidDimensionAnalyzer(DimensionMetadata dimention, StorageOptimizationAnalyzer storageAnalyzer)
            : base(dimention, storageAnalyzer)
        {
        }

        protected override bool TryGetValue(IDataRecord row, out Guid value)
        {
            return GetNullableValue(row.GetTypedNullableGuid(0), out value);
        }
    }
}
