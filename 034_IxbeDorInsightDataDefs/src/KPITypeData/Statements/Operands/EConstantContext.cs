/*
 * Names the context a constant is read in: default, process step or time interval.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
	[Serializable]
	[DataContract]
	public enum EConstantContext
	{
		[EnumMember]
		Default,
		[EnumMember]
		ProcessStep,
		[EnumMember]
		TimeInterval
	}
}
