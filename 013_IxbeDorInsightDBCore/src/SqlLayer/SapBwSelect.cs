/*
 * Builds an MDX SELECT for SAP BW with the same WITH block and axes as OlapSelect, via the
 * OlapQuery helpers. Filters, however, go ungrouped into a WHERE clause after a plain FROM cube,
 * followed by a SAP VARIABLES clause for mandatory variables that have a default value. No closing
 * semicolon is added.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.Sap;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
	/// <summary>
	/// Represents an OLEDB query for :SAP BW.
	/// </summary>
	public sealed class SapBwSelect : OlapQuery
	{
		/// <summary>
		/// Initializes new instance of <see cref="SapBwSelect" /> class.
		/// </summary>
		/// <param name="cube">Cube.</param>
		/// <param name="measures">MDX-measures.</param>
		/// <param name="drilldowns">MDX-drillds.</param>
		/// <param name="timeFilter">Time filter.</param>
		/// <param name="filters">MDX-filters.</param>
		/// <param name="variables">SAP-variables.</param>
		public SapBwSelect(OlapCube cube, ICollection<OlapMeasure> measures, IEnumerable<OlapDimension> drilldowns = null, OlapDateDimension timeFilter = null, IEnumerable<OlapFilter> filters = null, IEnumerable<SapVariable> variables = null)
			: base(cube, measures, drilldowns, timeFilter, filters)
		{
			Variables = variables.ToReadOnlyList();
		}

		/// <summary>
		/// Gets SAP-variables.
		/// </summary>
		public ReadOnlyCollection<SapVariable> Variables
		{
			get;
		}

		protected override string GetMdx(SqlQueryEnvironment environment)
		{
			if (environment == null)
			{
				throw new ArgumentNullException("environment");
			}

			var code = new StringBuilder();
			code.AppendLine("WITH");

			AppendWithMeasures(code, environment, Measures);
			AppendWithDrillDowns(code, environment, DrillDowns);

			code.AppendLine("SELECT");
			code.Append(IndentString).Append("NON EMPTY [Metrics] ON COLUMNS");
			AppendDrillDowns(DrillDowns, code);

			code.AppendLine().AppendFormat("FROM {0}", Cube.GetSql(environment));

			// A WHERE clause is written only when there is a filter or a time filter; the time
			// filter comes last.
			if (Filters.Any() || TimeFilter != null)
			{
				// Unlike OlapSelect, the filters are used as given, without GroupFilters.
				var filters = Filters.Cast<ISqlCode>();
				if (TimeFilter != null)
				{
					filters = filters.Append(TimeFilter);
				}

				code.AppendLine();
				code.Append("WHERE");
				var sbexps = filters.Select(filter => filter.GetSql(environment)).ToList();
				// The filter codes are joined by a line break and '* ', which cross-joins them.
				var joined = string.Join(string.Format("{0}* ", Environment.NewLine), sbexps);

				// One filter stays on the WHERE line. Several go on the following lines, indented
				// one level, so f1 and f2 give 'WHERE', '  f1', '  * f2'.
				if (sbexps.Count == 1)
				{
					code.Append(" ").AppendLine(joined);
				}
				else
				{
					code.AppendLine();
					code.Append(IndentString).AppendLine(Indent(joined));
				}
			}

			// Только обязательные переменный для заполнения.
			var sapvariables = Variables.Where(item => item.IsMandatory && item.DefaultValue != null).ToList();
			// Variables also need a default value to be listed. Each renders as ' name INCLUDING
			// id' with a leading space, the entries are comma-separated, and nothing is written
			// when none qualify.
			if (sapvariables.Any())
			{
				code.AppendLine();
				code.Append("SAP VARIABLES ");
				code.AppendLine(string.Join(", ", sapvariables.Select(item => string.Format(" {0} INCLUDING {1}", item.Name, item.DefaultValue.Id))));
			}

			return code.ToString();
		}

		[DebuggerNonUserCode]
		protected override void AcceptVisitor(SqlLayerVisitor visitor)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}

			visitor.VisitSapBwSelectValue(this);
		}

		[DebuggerNonUserCode]
		protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}

			return visitor.VisitSapBwSelectValue(this, context);
		}
	}
}
