/*
 * Translatable data-contract value kinds String, DateTime, Number and Boolean, numbered 0 to 3 by
 * position, each with a matching Description.
 */
using IxbeDor.Insight.Common.Attributes;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common
{
	/// <summary>
	/// DataContract
	/// </summary>
	[DataContract]
	[Translatable]
	public enum EJSONType
	{
		[Description("String")]
		[EnumMember]
		String,

		[Description("DateTime")]
		[EnumMember]
		DateTime,

		[Description("Number")]
		[EnumMember]
		Number,

		[Description("Boolean")]
		[EnumMember]
		Boolean
	}
}
