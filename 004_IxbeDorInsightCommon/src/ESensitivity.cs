/*
 * Seven sensitivity steps numbered 0 to 6. The number is the position, not the percentage in the
 * Description, e.g. _025 is 3 and shows 2.5 %.
 */
using System.Runtime.Serialization;
using System.ComponentModel;

namespace IxbeDor.Insight.Common
{
    [DataContract]
    public enum ESensitivity
	{
        [EnumMember]
		[Description("0.1 %")]
		_001 = 0,
		
		[EnumMember]
		[Description("0.5 %")]
		_005 = 1,
		
		[EnumMember]
		[Description("1 %")]
		_010 = 2,
		
		[EnumMember]
		[Description("2.5 %")]
		_025 = 3,
		
		[EnumMember]
		[Description("5 %")]
		_050 = 4,
		
		[EnumMember]
		[Description("10 %")]
		_100 = 5,
		
		[EnumMember]
		[Description("20 %")]
		_200 = 6
	}
}
