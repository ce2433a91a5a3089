/*
 * An attribute for properties only. Its IsDeactivated flag starts true unless the attribute usage
 * sets it otherwise.
 */
using System;

namespace IxbeDor.Insight.Common.Attributes
{
	[AttributeUsage(AttributeTargets.Property)]
	public class SureXmlIgnoreAttribute : Attribute
	{
		public bool IsDeactivated { get; set; } = true;

		public SureXmlIgnoreAttribute()
		{
		}
	}
}
