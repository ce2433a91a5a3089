/*
 * Builds a complete MDX SELECT for a cube in which every filter, and last the time filter, narrows
 * the cube through nested subselects in the FROM clause rather than a WHERE clause. GetMdx writes
 * the WITH block and both axes through the OlapQuery helpers, then appends GetFrom's text and a
 * closing semicolon.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
	/// <summary>
	/// Represents an OLEDB OLAP query.
	/// </summary>
	public sealed class OlapSelect : OlapQuery
	{
		/// <summary>
		/// Initializes new instance of <see cref="OlapSelect" /> class.
		/// </summary>
		/// <param name="cube">Cube.</param>
		/// <param name="measures">MDX-measures.</param>
		/// <param name="drilldowns">MDX-drillown dimensions.</param>
		/// <param name="timeFilter">Time filter.</param>
		/// <param name="filters">MDX-filters.</param>
		public OlapSelect(OlapCube cube, ICollection<OlapMeasure> measures, IEnumerable<OlapDimension> drilldowns = null, OlapDateDimension timeFilter = null, IEnumerable<OlapFilter> filters = null)
			: base(cube, measures, drilldowns, timeFilter, filters)
		{
		}

		/// <summary>
		/// Wraps the cube once per filter, so the first grouped filter is innermost and the time
		/// filter outermost: filters f1 and f2 give roughly (SELECT f2 ON COLUMNS FROM (SELECT f1
		/// ON COLUMNS FROM cube)).
		/// </summary>
		private string GetFrom(SqlQueryEnvironment environment)
		{
			if (environment == null)
			{
				throw new ArgumentNullException("environment");
			}

			// No filters.
			if (Filters.Count == 0 && TimeFilter == null)
			{
				return Cube.GetSql(environment);
			}

			// All filters are WHERE-filters.
			var result = Cube.GetSql(environment);
			// GroupFilters merges the filters per hierarchy before they are nested.
			var filters = GroupFilters(Filters).Cast<ISqlCode>();

			if (TimeFilter != null)
			{
				filters = filters.Append(TimeFilter);
			}

			foreach (var filter in filters)
			{
				var subselect = filter.GetSql(environment);
				var selectText = string.Format("SELECT {0}{1}{2} ON COLUMNS{3}FROM {4}", Environment.NewLine, IndentString, subselect, Environment.NewLine, result);
				// Each step indents the previous query one level and wraps it in parentheses on a
				// new line, and the result becomes the FROM of the next filter.
				result = string.Format("\n({0})", IndentString + Indent(selectText));
			}

			return result;
		}

		protected override string GetMdx(SqlQueryEnvironment environment)
		{
			if (environment == null)
			{
				throw new ArgumentNullException("environment");
			}

			var builder = new StringBuilder();
			builder.AppendLine("WITH");

			AppendWithMeasures(builder, environment, Measures);
			// The WITH block is never empty, because the constructor requires a measure for
			// [Metrics]. [DrillDowns] must be declared here before AppendDrillDowns refers to it.
			AppendWithDrillDowns(builder, environment, DrillDowns);

			builder
				.AppendLine("SELECT");
			builder
				.Append(IndentString).Append("NON EMPTY [Metrics] ON COLUMNS");
			AppendDrillDowns(DrillDowns, builder);
			builder
				.AppendLine()
				.Append("FROM ");

			// Предоставить время Cube, чтобы учесть фильтр по времени.
			var subselect = GetFrom(environment);
			builder.Append(subselect);

			builder.Append(';');
			return builder.ToString();
		}

		[DebuggerNonUserCode]
		protected override void AcceptVisitor(SqlLayerVisitor visitor)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}

			visitor.VisitOlapSelectValue(this);
		}

		[DebuggerNonUserCode]
		protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}

			return visitor.VisitOlapSelectValue(this, context);
		}
	}
}
