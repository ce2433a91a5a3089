/*
 * Stages an R function can belong to: function, derived field or result dimension.
 */
namespace IxbeDor.Insight.DataProcessing.R
{
	internal enum RFunctionStage
	{
		RFunction,
		DerivedField,
		ResultDimension
	}
}
