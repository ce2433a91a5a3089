/*
 * An attribute for fields only, holding one string id that is set once in the constructor.
 */
using System;

namespace IxbeDor.Insight.Common.Attributes
{
	[Serializable]
	[AttributeUsage(AttributeTargets.Field)]
	public class JSItemIdAttribute : Attribute
	{
		public JSItemIdAttribute(string id)
		{
			Id = id;
		}

		public string Id { get; private set; }
	}
}
