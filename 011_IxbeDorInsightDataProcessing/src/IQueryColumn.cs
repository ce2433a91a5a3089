/*
 * Per-column query settings, including an optional translation reference and how absent values are
 * filled, with a fixed value for that fill.
 */
using IxbeDor.Insight.DataDefs.Components;

namespace IxbeDor.Insight.DataProcessing
{
	public interface IQueryColumn
	{
		ObjectReference? Translation { get; }
		bool IsMandatory { get; }
		int Index { get; }
		int Level { get; }
		EAbsentValuesFillType AbsentValuesFillType { get; }
		object AbsentValuesFixedValue { get; }
	}
}
