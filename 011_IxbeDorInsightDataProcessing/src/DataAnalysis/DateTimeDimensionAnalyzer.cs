/*
 * Analyzes date and time dimensions by reading column 0 as a nullable DateTime. A null read yields
 * default(DateTime) and makes TryGetValue return false.
 */
namespace IxbeDor.Insight.DataProcessing.DataAnalysis
{
	using System;
	using System.Data;
	using IxbeDor.Insight.Common.TypeUtils;
	using IxbeDor.Insight.DataDefs.DocumentModels;

	internal sealed class DateTimeDimensionAnalyzer : DimensionAnalyzer<DateTime>
	{
		public DateTimeDimensionAnalyzer(DimensionMetadata dimention, StorageOptimizationAnalyzer storageAnalyzer)
			: base(dimention, storageAnalyzer)
		{
		}

		protected override bool TryGetValue(IDataRecord row, out DateTime value)
		{
			return GetNullableValue(TypedReader.GetTypedNullableDateTime(row, ValueColumnIndex), out value);
		}
	}
}
