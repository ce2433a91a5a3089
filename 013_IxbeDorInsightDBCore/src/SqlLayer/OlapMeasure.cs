using System;
using System.Diagnostics;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
	/// <summary>
	/// Represents a resultant value of OLAP-query.
	/// </summary>
	public sealed class OlapMeasure : OlapDimension
	{
		/// <summary>
		/// Initializes new instance of <see cref="OlapMeasure" /> class.
		/// </summary>
		/// <param name="name">Dimension name.</param>
		public OlapMeasure(string name)
			: base(name, name, 1)
		{
		}

		/// <summary>
		/// The measure is emitted only by its formatted name, so the same name serves as both name
		/// and hierarchy and the serial number is fixed at 1.
		/// </summary>
		protected override string GetMdx(SqlQueryEnvironment environment)
		{
			return OlapCode.FormatName(Name);
		}

		[DebuggerNonUserCode]
		protected override void AcceptVisitor(SqlLayerVisitor visitor)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}

			// Measures dispatch to their own visitor method rather than the one for general
			// dimensions.
			visitor.VisitOlapMeasureValue(this);
		}

		[DebuggerNonUserCode]
		protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}

			return visitor.VisitOlapMeasureValue(this, context);
		}
	}
}
