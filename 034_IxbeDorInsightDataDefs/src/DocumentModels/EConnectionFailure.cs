/*
 * Chooses between Any and All for connection failure; the type is marked for translation.
 */
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
	[DataContract]
	[Translatable]
	public enum EConnectionFailure
	{
		[EnumMember]
		Any,

		[EnumMember]
		All
	}
}
