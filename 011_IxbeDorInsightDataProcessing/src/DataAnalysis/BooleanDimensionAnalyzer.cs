/*
 * Analyzes boolean dimensions by reading column 0 as a nullable bool. A null read gives false as
 * the value and makes TryGetValue return false.
 */
namespace IxbeDor.Insight.DataProcessing.DataAnalysis
{
	using System.Data;
	using IxbeDor.Insight.Common.TypeUtils;
	using IxbeDor.Insight.DataDefs.DocumentModels;

	internal sealed class BooleanDimensionAnalyzer : DimensionAnalyzer<bool>
	{
		public BooleanDimensionAnalyzer(DimensionMetadata dimention, StorageOptimizationAnalyzer storageAnalyzer)
			: base(dimention, storageAnalyzer)
		{
		}

		protected override bool TryGetValue(IDataRecord row, out bool value)
		{
			return GetNullableValue(TypedReader.GetTypedNullableBool(row, ValueColumnIndex), out value);
		}
	}
}
