/*
 * An attribute holding a read-only name string, fixed when the attribute is constructed.
 */
using System;

namespace IxbeDor.Insight.Common.Attributes
{
	public class LocalGroupNameAttribute : Attribute
	{
		private string _name;

		public LocalGroupNameAttribute(string name)
		{
			_name = name;
		}

		public string Name
		{
			get { return _name; }
		}
	}
}
