/*
 * A Translatable data-contract enum with two members: Simple (0, labelled "Simple or first") and
 * Array (1).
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
	public enum EJSONPassType
	{
		[Description("Simple or first")]
		[EnumMember]
		Simple,

		[Description("Array")]
		[EnumMember]
		Array
	}
}
