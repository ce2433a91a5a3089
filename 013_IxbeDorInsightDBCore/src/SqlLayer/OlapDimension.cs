/*
 * Holds the identity shared by OLAP dimensions: name and hierarchy must be non-empty, while
 * SerialNumber is stored unchecked. GetMdx and visitor dispatch stay abstract for subclasses.
 */
using System;
using System.Diagnostics;
namespace IxbeDor.Insight.DBCore.SqlLayer
{
	[DebuggerDisplay("Name={FormatName(Name)}")]
	public abstract class OlapDimension : OlapExpression
	{
		protected OlapDimension(string name, string hierarchy, int serialNumber)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException("name");
			}
			if (string.IsNullOrEmpty(hierarchy))
			{
				throw new ArgumentNullException("hierarchy");
			}
			Name = name;
			Hierarchy = hierarchy;
			SerialNumber = serialNumber;
		}

		public string Name { get; }

		public string Hierarchy { get; }

		public int SerialNumber { get; }
	}
}
