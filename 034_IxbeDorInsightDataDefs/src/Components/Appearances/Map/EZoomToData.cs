/*
 * Chooses whether the map zooms to shapes or not; the values are fixed at 0 and 1.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Appearances.Map
{
	[DataContract]
    public enum EZoomToData
	{
		[EnumMember]
		[Description("None")]
		None = 0,

		[EnumMember]
		[Description("Shapes")]
		Shapes = 1
	}
}
