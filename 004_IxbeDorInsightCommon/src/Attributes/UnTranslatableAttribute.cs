/*
 * A marker attribute without data, allowed on properties and fields.
 */
using System;

namespace IxbeDor.Insight.Common.Attributes
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class UnTranslatableAttribute : Attribute
	{
		public UnTranslatableAttribute() { }
	}
}
