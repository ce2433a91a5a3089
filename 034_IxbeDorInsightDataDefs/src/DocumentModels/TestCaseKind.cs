/*
 * Chooses which test case settings apply: the test case's defaults or the component's current
 * ones. Map and New carry no display text.
 */
using System.Runtime.Serialization;
using System.ComponentModel;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    [DataContract]
    [Translatable]
	public enum TestCaseKind
	{
		[EnumMember]
		[Description("Default, as specified in the Test Case")]
		Default,

		[EnumMember]
		[Description("Current, as specified in the component")]
		Current,

		// Names the service (012/035) reads
		[EnumMember]
		Map,
		[EnumMember]
		New
	}
}
