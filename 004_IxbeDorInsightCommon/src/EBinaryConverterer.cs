/*
 * A Translatable data-contract choice of binary conversion: None, explicitly 0 and so the default
 * value, or ToPNG at 1.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.Common
{
	[DataContract]
	[Translatable]
	public enum EBinaryConverterer
	{
		[Description("None")]
		[EnumMember]
		None = 0,

		[Description("To .png")]
		[EnumMember]
		ToPNG
	}
}
