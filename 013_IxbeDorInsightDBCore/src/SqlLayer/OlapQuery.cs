/*
 * Holds the cube, measures, drill-downs, time filter and filters of an MDX query, and supplies the
 * static helpers that derived queries use to build its text. Derived GetMdx code declares the
 * [Metrics] and [DrillDowns] sets through AppendWithMeasures and AppendWithDrillDowns, then puts
 * [DrillDowns] on ROWS through AppendDrillDowns. GroupFilters can first merge filters per
 * hierarchy. Indent and IndentString keep nested text aligned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DBCore.Sap;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
	/// <summary>
	/// Represents SQL-query.
	/// </summary>
	public abstract class OlapQuery : OlapExpression, ISqlQuery
	{
		/// <summary>
		/// One nesting level of the generated MDX text.
		/// </summary>
		protected const string IndentString = "  ";

		/// <summary>
		/// Initializes new instance of <see cref="OlapQuery" /> class.
		/// </summary>
		/// <param name="cube"></param>
		/// <param name="measures">Measures.</param>
		/// <param name="drillDowns">Drilldown dimensions.</param>
		/// <param name="timeFilter">Time filter.</param>
		/// <param name="filters">Filters.</param>
		protected OlapQuery(ISqlCode cube, ICollection<OlapMeasure> measures, IEnumerable<OlapDimension> drillDowns, OlapDateDimension timeFilter, IEnumerable<OlapFilter> filters)
		{
			if (cube == null)
			{
				throw new ArgumentNullException("cube");
			}

			if (measures == null)
			{
				throw new ArgumentNullException("measures");
			}

			// Derived queries always declare [Metrics] from these measures and put it on COLUMNS,
			// so at least one measure is required.
			if (measures.Count == 0)
			{
				throw new ArgumentOutOfRangeException("measures", measures, "OlapQuery should contain at least one measure");
			}

			Cube = cube;
			Measures = measures.ToReadOnlyList();
			DrillDowns = drillDowns.ToReadOnlyList();
			TimeFilter = timeFilter;
			Filters = filters.ToReadOnlyList();
		}

		/// <summary>
		/// Gets drilldown dimensions.
		/// </summary>
		public ReadOnlyCollection<OlapDimension> DrillDowns
		{
			get;
		}

		/// <summary>
		/// Gets cube
		/// </summary>
		public ISqlCode Cube
		{
			get;
		}

		/// <summary>
		/// Gets query measures.
		/// </summary>
		public IReadOnlyList<OlapMeasure> Measures
		{
			get;
		}

		/// <summary>
		/// Gets time filter.
		/// </summary>
		public OlapDateDimension TimeFilter
		{
			get;
		}

		/// <summary>
		/// Gets filters.
		/// </summary>
		public ReadOnlyCollection<OlapFilter> Filters
		{
			get;
		}

		/// <summary>
		/// Gets whether the query has paging.
		/// </summary>
		public bool HasPaging => DrillDowns.OfType<OlapScopeDimension>().Any(item => item.Subset != null);


		/// <summary>
		/// Collapses the drill-downs to one level per hierarchy and joins the per-hierarchy sets
		/// with ' * ' into a cross-join tuple.
		/// </summary>
		private static string FormatDrillDowns(ICollection<OlapDimension> drillDowns, SqlQueryEnvironment environment)
		{
			if (environment == null)
			{
				throw new ArgumentNullException("environment");
			}

			if (!drillDowns.Any())
			{
				return "({})";
			}

			return OlapCode.FormatTuple(CollapseHierarchyLevels(drillDowns).Select(item => FormatSet(item, environment)), " * ");
		}

		/// <summary>
		/// The doubled braces produce literal braces, so measures A and B give '  SET [Metrics] AS
		/// {A, B}'.
		/// </summary>
		protected static void AppendWithMeasures(StringBuilder builder, SqlQueryEnvironment environment, IEnumerable<OlapMeasure> measures)
		{
			if (builder == null)
			{
				throw new ArgumentNullException("builder");
			}

			if (environment == null)
			{
				throw new ArgumentNullException("environment");
			}

			if (measures == null)
			{
				throw new ArgumentNullException("measures");
			}

			var formattedMeasures = string.Join(", ", measures.Select(item => item.GetSql(environment.ConnectionInfo)));
			builder
				.Append(IndentString)
				.AppendFormat("SET [Metrics] AS {{{0}}}", formattedMeasures).AppendLine();
		}

		protected static void AppendWithDrillDowns(StringBuilder builder, SqlQueryEnvironment environment, ICollection<OlapDimension> dimensions)
		{
			if (builder == null)
			{
				throw new ArgumentNullException("builder");
			}

			if (environment == null)
			{
				throw new ArgumentNullException("environment");
			}

			// The set is declared only when there are drill-downs, which is the same case in which
			// AppendDrillDowns references [DrillDowns].
			if (dimensions != null && dimensions.Any())
			{
				var set = FormatDrillDowns(dimensions, environment);
				// Shifts the set's later lines so they stay nested under the SET line.
				set = Indent(set);

				builder
					.Append(IndentString)
					.Append("SET [DrillDowns] AS ");
				builder.AppendLine(set);
			}
		}

		/// <summary>
		/// Adds the ROWS axis after the COLUMNS axis already written. Captions come from the
		/// TextProperty of scope drill-downs, or else MEMBER_CAPTION, and PARENT_UNIQUE_NAME is
		/// always added. TextProperty X on one dimension and none on another gives 'DIMENSION
		/// PROPERTIES X, PARENT_UNIQUE_NAME'.
		/// </summary>
		protected static void AppendDrillDowns(ICollection<OlapDimension> dimensions, StringBuilder builder)
		{
			if (dimensions.Any())
			{
				var temp = dimensions.OfType<OlapScopeDimension>().Where(item => !string.IsNullOrEmpty(item.TextProperty)).Select(item => item.TextProperty).ToList();
				var properties = (temp.Any() ? temp : Enumerable.Repeat("MEMBER_CAPTION", 1)).Append("PARENT_UNIQUE_NAME");
				var propertiesString = string.Join(", ", properties);

				builder.AppendLine(", ");
				builder.Append(IndentString).Append("NON EMPTY([DrillDowns])");
				if (!string.IsNullOrEmpty(propertiesString))
				{
					builder.Append(string.Format(" DIMENSION PROPERTIES {0}", propertiesString));
				}

				builder.Append(" ON ROWS");
			}
		}

		/// <summary>
		/// Keeps only the dimension with the largest SerialNumber in each hierarchy, taking the
		/// later one on ties because OrderBy is stable. Hierarchies keep the order of their first
		/// appearance. Country (1) and City (3) of one hierarchy plus Year (2) of another give
		/// [City] and [Year].
		/// </summary>
		private static IReadOnlyList<IReadOnlyList<OlapDimension>> CollapseHierarchyLevels(IEnumerable<OlapDimension> dimensions)
		{
			if (dimensions == null)
			{
				throw new ArgumentNullException("dimensions");
			}

			// Всё из одной иерархии объединить в одно измерение, дополнительно запомнив крайний слева уровень.
			return dimensions
				.GroupBy(item => item.Hierarchy)
				.Select(group => new { group, last = group.OrderBy(item => item.SerialNumber).Last() })
				.Select(a => Sequence.Single(a.last).AsReadOnlyList<OlapDimension>())
				.ToList();
		}

		/// <summary>
		/// Returns filters without a set-membership type unchanged, then the merged all-of/none-of
		/// filters, then the merged one-of filters, each merged per hierarchy by GroupWhereIn.
		/// </summary>
		protected static IReadOnlyList<OlapFilter> GroupFilters(ICollection<OlapFilter> filters)
		{
			if (filters == null)
			{
				throw new ArgumentNullException("filters");
			}

			// NotIncludedInAnyOf is grouped together with IsIncludedInAllOf, and GroupWhereIn
			// keeps the filter type of the lowest-numbered filter.
			var allOf = GroupFilters(item => item.FilterType == EFilterType.NotIncludedInAnyOf || item.FilterType == EFilterType.IsIncludedInAllOf);
			var oneOf = GroupFilters(item => item.FilterType == EFilterType.NotIncludedInOneOf || item.FilterType == EFilterType.IsIncludedInOneOf);

			var other = filters
				.Where(item => item.FilterType != EFilterType.IsIncludedInAllOf && item.FilterType != EFilterType.IsIncludedInOneOf)
				.Where(item => item.FilterType != EFilterType.NotIncludedInAnyOf && item.FilterType != EFilterType.NotIncludedInOneOf);

			return other
				.Concat(allOf)
				.Concat(oneOf)
				.ToList()
				.AsReadOnly();

			// Groups the matching filters by hierarchy and flattens the merged results of all
			// groups.
			IEnumerable<OlapFilter> GroupFilters(Func<OlapFilter, bool> predicate)
			{
				return filters
					.Where(item => predicate(item))
					.GroupBy(item => item.Dimension.Hierarchy)
					.SelectMany(group => GroupWhereIn(group.ToList()), (group, subfilter) => subfilter);
			}
		}

		/// <summary>
		/// Объединяет фильтры из OlapDatabaseSelect в MDX-WHERE-условия. Напр: MDX/T-SQL: WHERE City IN ('Alhambra','Brentwood') => MDX: City IN {[Geography].[City].[Alhambra], [Geography].[City].[Brentwood]}.
		/// </summary>
		/// <param name="filters"> Фильтры, относящиеся к одной иерархии и одному типу условия (EFilterType.IsIncludedInAllOf, EFilterType.NotIncludedInAnyOf и т.д.). </param>
		/// <returns> Фильтры по которым необходимо построить множество в WHERE-условии </returns>
		private static ICollection<OlapFilter> GroupWhereIn(ICollection<OlapFilter> filters)
		{
			if (filters == null)
			{
				throw new ArgumentNullException("filters");
			}

			// A lone filter in its hierarchy group is returned unchanged.
			if (filters.Count == 1)
			{
				return filters;
			}

			// The order by SerialNumber decides which filter supplies the dimension and type, and
			// the order of the value lists given to Combinations.
			var sortedFilters = filters.OrderBy(item => item.Dimension.SerialNumber).ToList();

			var hasDateDimensions = sortedFilters.Select(item => item.Dimension).OfType<OlapDateDimension>().Any();
			// When the group has any date dimension, no combinations are built and only the
			// highest-numbered filter is kept.
			if (hasDateDimensions)
			{
				return new List<OlapFilter> { sortedFilters[sortedFilters.Count - 1] };
			}

			// output:
			//   [1]:[1]:FR
			//   [2]:[1]:FR
			//   [1]:[1]:DE
			//   [2]:[1]:DE
			//   [1]:[2]:FR
			//   [2]:[2]:FR
			//   [1]:[2]:DE
			//   [2]:[2]:DE
			var combinations = sortedFilters.Select(item => item.Values).ToList().Combinations();

			var scope = sortedFilters.First().Dimension;
			var type = sortedFilters.First().FilterType;

			// Each combination's values are joined with '&' into one value of a new filter on the
			// lowest-numbered filter's dimension and type. Value lists {A, B} and {X} give two
			// filters, one for A with X and one for B with X.
			var items = combinations
				.Select(item => new { item, value = string.Join("&", item) })
				.Select(a => OlapFilter.CreateFilter(scope, type, new[] { a.value }))
				.ToList();
			return items;
		}

		private static string FormatSet(IEnumerable<OlapDimension> drilldowns, SqlQueryEnvironment environment)
		{
			if (drilldowns == null)
			{
				throw new ArgumentNullException("drilldowns");
			}

			if (environment == null)
			{
				throw new ArgumentNullException("environment");
			}

			return OlapCode.FormatSet(drilldowns.Select((ISqlCode code) => code.GetSql(environment)));
		}

		/// <summary>
		/// Inserts IndentString after every Environment.NewLine, which moves all lines but the
		/// first one level right; callers indent the first line themselves.
		/// </summary>
		protected static string Indent(string text)
		{
			return text.Replace(Environment.NewLine, Environment.NewLine + IndentString);
		}
	}
}
