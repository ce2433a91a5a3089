/*
 * Marker attribute with no members; without AttributeUsage, the default targets apply.
 */
using System;

namespace IxbeDor.Insight.DataDefs
{
	public class SeriesAttribute : Attribute
	{
		public SeriesAttribute()
		{
		}
	}
}
