using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Attributes;
using IxbeDor.Insight.Common.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
	/// <summary>
	/// Any is the default value 0.
	/// </summary>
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
