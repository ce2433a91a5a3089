/*
 * Lists treemap layout algorithms with display text; Classic comes first, so it has value 0 and is
 * an unset field's default.
 */
using System.Runtime.Serialization;
using System.ComponentModel;

namespace IxbeDor.Insight.DataDefs.Components
{
    [DataContract]
	public enum ETreemapAlgorithm 
	{
		[Description("Classic")]
		[EnumMember]
		Classic,

		[Description("Slice and dice")]
		[EnumMember]
		SliceAndDice,

		[Description("Stripes")]
		[EnumMember]
		Stripes,

		[Description("Squarified")]
		[EnumMember]
		Squarified,

		[Description("Strip")]
		[EnumMember]
		Strip
	}
}
