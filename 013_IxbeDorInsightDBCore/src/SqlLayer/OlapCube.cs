/*
 * Names an OLAP cube: the constructor rejects a null or empty name, GetMdx emits the name through
 * FormatName ("Sales" gives "[Sales]"), and both visitor overloads throw on a null visitor before
 * calling the cube-specific visit method.
 */
using System;
using System.Diagnostics;
namespace IxbeDor.Insight.DBCore.SqlLayer
{
	[DebuggerDisplay("Name={FormatName(Name)}")]
	public sealed class OlapCube : OlapCode
	{
		public OlapCube(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException("name");
			}
			Name = name;
		}

		public string Name { get; }

		protected override string GetMdx(SqlQueryEnvironment environment)
		{
			return FormatName(Name);
		}

		[System.Diagnostics.DebuggerNonUserCode]
		protected override void AcceptVisitor(SqlLayerVisitor visitor)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}
			visitor.VisitOlapCubeValue(this);
		}

		[System.Diagnostics.DebuggerNonUserCode]
		protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}
			return visitor.VisitOlapCubeValue(this, context);
		}
	}
}
