/*
 * Chooses which click on a process view fires an action: none, a step, a lane, a transition or any
 * number, each with display text.
 */
using System.Runtime.Serialization;
using System.ComponentModel;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
	[DataContract]
	[Translatable]
	public enum EProcessActionTarget
	{
		[EnumMember]
		[Description("None")]
		None,

		[EnumMember]
		[Description("Click on step")]
		Step,

		[EnumMember]
		[Description("Click on lane")]
		Lane,

		[EnumMember]
		[Description("Click on transition")]
		Transition,

		[EnumMember]
		[Description("Click on any number")]
		Number
	}
}
