/*
 * A result value paired with its translation, both untyped objects.
 */
namespace IxbeDor.Insight.DataProcessing
{
	public interface IResultValue
	{
		object Value { get; }
		object Translation { get; }
	}
}
