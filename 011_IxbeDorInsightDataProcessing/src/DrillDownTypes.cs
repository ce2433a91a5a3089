/*
 * Maps a drill-down key to the metadata type of its values. Dimension keys ask a caller-supplied
 * lookup, while each of the five fixed kinds returns a constant nullable type. The two overloads
 * that take a collection or a DimensionMetadata selector both hand a MetadataType lookup to the
 * third overload.
 */
using System;


namespace IxbeDor.Insight.DataProcessing
{
	public static class DrillDownTypes
	{
		public static MetadataType GetMetadataType(this DrillDownKey key, DimensionMetadataCollection dimensions) => key.GetMetadataType(dimensionId => dimensions?[dimensionId].Type);

		public static MetadataType GetMetadataType(this DrillDownKey key, Func<string, DimensionMetadata> selector) => key.GetMetadataType(dimensionId => selector?.Invoke(dimensionId)?.Type);

		public static MetadataType GetMetadataType(this DrillDownKey key, Func<string, MetadataType> selector = null)
		{
			switch (key.Kind)
			{
				// If there is no selector, or the lookup yields null, the type pattern fails and
				// control breaks out to the throw below instead of returning.
				case DrillDownKind.Dimension: if (selector != null && selector(key.DimensionId) is MetadataType type) { return type; } break;
				case DrillDownKind.DateTime: return DrillDownTypes.DateTime;
				case DrillDownKind.SwimlaneGroup: return DrillDownTypes.SwimlaneGroup;
				case DrillDownKind.ProcessFilterDefinition: return DrillDownTypes.ProcessFilterDefinition;
				case DrillDownKind.ProcessStep: return DrillDownTypes.ProcessStep;
				case DrillDownKind.ProcessTransition: return DrillDownTypes.ProcessTransition;
			}

			throw DrillDownKey.UnsupportedKind(key);
		}

		public static MetadataType DateTime
		{
			get;
		} = MetadataType.NullableDateTime;

		public static MetadataType SwimlaneGroup
		{
			get;
		} = MetadataType.NullableGuid;

		public static MetadataType ProcessFilterDefinition
		{
			get;
		} = MetadataType.NullableBool;

		public static MetadataType ProcessStep
		{
			get;
		} = MetadataType.NullableInt;

		public static MetadataType ProcessTransition
		{
			get;
		} = MetadataType.NullableString;
	}
}
