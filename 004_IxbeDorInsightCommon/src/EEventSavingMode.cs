/*
 * Translatable event-saving modes with fixed values 0 to 3, not marked as a data contract. Save
 * and Overwrite carry the Descriptions "Precalculated append" and "Precalculated overwrite".
 */
using IxbeDor.Insight.Common.Attributes;
using System.ComponentModel;

namespace IxbeDor.Insight.Common
{
	[Translatable]
	public enum EEventSavingMode
	{
		[Description("Don't Save")]
		DontSave = 0,
		[Description("Precalculated append")]
		Save = 1,
		[Description("Precalculated overwrite")]
		Overwrite = 2,
		[Description("On-Demand")]
		OnDemand = 3
	}
}
