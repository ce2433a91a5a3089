/*
 * A marker attribute without data that can be placed only on enum types.
 */
using System;

namespace IxbeDor.Insight.Common.Attributes
{
	[AttributeUsage(AttributeTargets.Enum)]
	public class TranslatableAttribute : Attribute
	{
		public TranslatableAttribute() { }
	}
}
