using System.Data;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node.Analyzer.Optimizations
{
	/// <summary>
	/// Does nothing.
	/// </summary>
	internal class FakeDimensionAnalyzer : IDimensionAnalyzer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FakeDimensionAnalyzer" /> class.
		/// </summary>
		/// <param name="dimension">Dimension to analyze.</param>
		public FakeDimensionAnalyzer(DimensionMetadata dimension)
		{
			Dimension = dimension;
		}

		public void AnalyzeRow(IDataRecord row)
		{
		}

		public SuggestedOptimization GetSuggestedOptimization()
		{
			// Null means no suggested optimization.
			return null;
		}

		public DimensionMetadata Dimension { get; set; }
	}
}
