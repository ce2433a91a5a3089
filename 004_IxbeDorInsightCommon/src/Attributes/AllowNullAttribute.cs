/*
 * A marker attribute with no data, so only its presence on a member can matter.
 */
using System;

namespace IxbeDor.Insight.Common.Attributes
{
	public class AllowNullAttribute : Attribute
	{
		public AllowNullAttribute()
		{
		}
	}
}
