/*
 * Declares two translatable data-contract enums that name the user fields and alert fields of a
 * web service. Each member's Description gives display text that can differ from the member name,
 * such as "User ID" for Id.
 */
using IxbeDor.Insight.Common.Attributes;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common
{
	[DataContract]
	[Translatable]
	public enum EWSUserFields
	{
		[EnumMember]
		[System.ComponentModel.Description("User ID")]
		Id,
		[EnumMember]
		[System.ComponentModel.Description("Pass")]
		Pass,
		[EnumMember]
		[System.ComponentModel.Description("Session ID")]
		SessionId
	}

	/// <summary>
	/// DataContractSerializer writes the member name, such as MessageUrl, and not the Description
	/// text "Message URL".
	/// </summary>
	[DataContract]
	[Translatable]
	public enum EWSAlertFields
	{
		[EnumMember]
		[System.ComponentModel.Description("Title")]
		Title,
		[EnumMember]
		[System.ComponentModel.Description("Severity")]
		Severity,
		[EnumMember]
		[System.ComponentModel.Description("Description")]
		Description,
		[EnumMember]
		[System.ComponentModel.Description("Status")]
		Status,
		[EnumMember]
		[System.ComponentModel.Description("Details")]
		Details,
		[EnumMember]
		[System.ComponentModel.Description("Message URL")]
		MessageUrl,
		[EnumMember]
		[System.ComponentModel.Description("Viewer URL")]
		ViewerUrl,
		[EnumMember]
		[System.ComponentModel.Description("Reason")]
		Reason,
	}
}
