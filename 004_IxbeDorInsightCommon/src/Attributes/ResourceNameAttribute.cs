/*
 * An attribute with an optional resource name. The parameterless constructor leaves ResourceName
 * null; the other constructor sets it once.
 */
using System;

namespace IxbeDor.Insight.Common.Attributes
{
	public class ResourceNameAttribute : Attribute
	{
		public string ResourceName { get; private set; }

		public ResourceNameAttribute()
		{
		}

		public ResourceNameAttribute(string resourceName)
		{
			ResourceName = resourceName;
		}
	}
}
