/*
 * Chooses how a key is obtained: not at all, from a query, or as a constant.
 */
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    [DataContract]
	[Translatable]
	public enum EKeyQueryType
	{
        [EnumMember]
		None,

        [EnumMember]
		Query,
        
        [EnumMember]
		Constant
    }
}
