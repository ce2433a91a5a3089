using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
	/// <summary>
	/// Represents an MDX-dimension that includes all members of a dimension. Scope dimension can be a hierarchsl level or a focusable hierarchies, but not members.
	/// </summary>
	public sealed class OlapScopeDimension : OlapDimension
	{
		private const string AllMembers = "ALLMEMBERS";

		/// <summary>
		/// Initializes new instance of <see cref="OlapScopeDimension" /> class.
		/// </summary>
		/// <param name="name">Dimension name.</param>
		/// <param name="hierarchy">Unique hierarchy name.</param>
		/// <param name="serialNumber">Engtrance number of the dimension to the database query.</param>
		/// <param name="textProperty">Property of MDX-dimension members (used to modify MDX-dimension members caption).</param>
		/// <param name="subset">Subset (used ro implement paging and ordering in MDX-selects).</param>
		public OlapScopeDimension(string name, string hierarchy, int serialNumber, string textProperty = null, OlapSubset subset = null)
			: base(name, hierarchy, serialNumber)
		{
			Subset = subset;
			TextProperty = textProperty;
		}

		/// <summary>
		/// Gets MDX-dimension property. Used to modify MDX-dimension members caption.
		/// </summary>
		public string TextProperty
		{
			get;
		}

		/// <summary>
		/// Gets optional <see cref="OlapSubset"/> to implement paging and ordering in MDX-selects.
		/// </summary>
		public OlapSubset Subset
		{
			get;
		}

		protected override string GetMdx(SqlQueryEnvironment environment)
		{
			if (environment == null)
			{
				throw new ArgumentNullException("environment");
			}

			if (Subset != null)
			{
				// The hierarchy is bracketed only when it is not already bracketed, so "Date"
				// becomes "[Date]" and "[Date]" stays as it is.
				var header = Hierarchy.StartsWith("[", StringComparison.Ordinal) ? Hierarchy : string.Format("[{0}]", Hierarchy);
				// SAP BW receives the members without NONEMPTY. Other databases filter out empty
				// members before ordering.
				var allMembers = environment.ConnectionInfo.DatabaseType == EDatabaseType.SapBW
					? string.Format("{0}.ALLMEMBERS", Name)
					: string.Format("NONEMPTY({0}.ALLMEMBERS)", Name);
				var order = Subset.OrderByMeasure != null
					? Subset.OrderByMeasure.Name
					: string.Format("{0}.CURRENTMEMBER.MEMBER_NAME", header);
				// BASC and BDESC sort without keeping the hierarchy, so members are ordered across
				// parents.
				var direction = Subset.Direction == SqlOrderByDirection.Ascending ? "BASC" : "BDESC";

				// From and Count are the zero-based start and the page size passed to SUBSET.
				return string.Format(@"SUBSET(
	                 ORDER(
		                {0},
		                {1},
		                {2}),
                {3},
                {4})", allMembers, order, direction, Subset.From, Subset.Count);
			}

			return string.Format("{0}.{1}", Name, AllMembers);
		}

		[DebuggerNonUserCode]
		protected override void AcceptVisitor(SqlLayerVisitor visitor)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}

			visitor.VisitOlapScopeDimensionValue(this);
		}

		[DebuggerNonUserCode]
		protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}

			return visitor.VisitOlapScopeDimensionValue(this, context);
		}
	}
}
