/*
 * Translatable data-contract flags in which Personal, Roles and Public are the single bits 1, 2
 * and 4. The later members have no explicit values and count on from 4: Admins 5, CustomFilter 6,
 * Restricted 7 and Users 8. Admins therefore has the same bits as Personal | Public, and
 * Restricted has all three.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.Common
{
	/// <summary>
	/// DataContract
	/// </summary>
	[DataContract]
	[Flags]
	[Translatable]
	public enum EInsightObjectVisibility
	{
		[EnumMember]
		[Description("Personal")]
		Personal = 1,

		[EnumMember]
		[Description("My roles")]
		Roles = 2,

		[EnumMember]
		[Description("Public")]
		Public = 4,

		// Names the service (012/035) reads
		[EnumMember]
		Admins,
		[EnumMember]
		CustomFilter,
		[EnumMember]
		Restricted,
		[EnumMember]
		Users
	}
}
