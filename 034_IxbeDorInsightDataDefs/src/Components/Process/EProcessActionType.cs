/*
 * Lists what a process view action does: drill down, filter, or open a popup view or a popup
 * process grid. Empty comes last, so it has value 4, and DrillDown, not Empty, is the zero
 * default.
 */
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Attributes;
using System.ComponentModel;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
	[DataContract]
	[Translatable]
	public enum EProcessActionType
	{
		[EnumMember]
		[Description("Drill down")]
		DrillDown,

		[EnumMember]
		[Description("Filter")]
		Filter,

		[EnumMember]
		[Description("Popup view")]
		PopupView,

		[EnumMember]
		[Description("Popup process grid")]
		PopupProcessGrid,

		/// <summary>
		/// No action (EmptyActionSetting).
		/// </summary>
		[EnumMember]
		[Description("None")]
		Empty
	}
}
