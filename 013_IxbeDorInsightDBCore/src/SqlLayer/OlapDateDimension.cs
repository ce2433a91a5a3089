/*
 * Marks a dimension as date-based: it adds no data and only redirects both visitor overloads to
 * the date-dimension visit methods, so visitors can tell it apart from other dimensions. GetMdx is
 * still left to concrete subclasses.
 */
using System;
namespace IxbeDor.Insight.DBCore.SqlLayer
{
	public abstract class OlapDateDimension : OlapDimension
	{
		protected OlapDateDimension(string name, string hierarchy, int serialNumber)
			: base(name, hierarchy, serialNumber)
		{
		}

		[System.Diagnostics.DebuggerNonUserCode]
		protected override void AcceptVisitor(SqlLayerVisitor visitor)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}
			visitor.VisitOlapDateDimensionValue(this);
		}

		[System.Diagnostics.DebuggerNonUserCode]
		protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}
			return visitor.VisitOlapDateDimensionValue(this, context);
		}
	}
}
