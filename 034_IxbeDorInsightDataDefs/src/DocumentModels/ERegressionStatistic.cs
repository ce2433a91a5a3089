/*
 * Lists regression statistics: R, R squared, adjusted R, F and its significance, the observation
 * count, and the free coefficient's p-value.
 */
using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
	[Serializable]
	[DataContract]
	public enum ERegressionStatistic
	{
		[EnumMember]
		R,

		[EnumMember]
		RSquared,

		[EnumMember]
		RAdjusted,

		[EnumMember]
		F,

		[EnumMember]
		FSignificance,

		[EnumMember]
		Observations,

		[EnumMember]
		FreeCoefficientPValue,
	}
}
