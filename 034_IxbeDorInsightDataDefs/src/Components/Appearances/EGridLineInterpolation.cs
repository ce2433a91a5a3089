/*
 * Chooses between circle and polygon interpolation for grid lines.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
	[DataContract]
	public enum EGridLineInterpolation
	{
		[EnumMember]
		Circle,

        [EnumMember]
		Polygon,
	}
}
