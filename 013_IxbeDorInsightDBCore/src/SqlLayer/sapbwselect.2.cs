namespace IxbeDor.Insight.DBCore.SQLLayer
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text;
    using IxbeDor.Insight.Common;

    /// <summary>
    /// Performs an SAP BW OLAP query on specific cube and measure containing time dimension.
    /// </summary>
    public sealed class SapBwSelect : OlapQuery
    {
        /// <summary>
        /// The indent text.
        /// </summary>
        private const string Indent = "  ";

        /// <summary>
        /// Initializes a new instance of the <see cref="SapBwSelect"/> class.     
        /// </summary>
        /// <param name="from">
        /// The from query.
        /// </param>
        /// <param name="measure">
        /// The selected measure.
        /// </param>
        /// <param name="drilldowns">
        /// The drill downs. This defines the granularities of the result rows.
        /// </param>
        /// <param name="filters">
        /// The filters. Defines the selected data.
        /// </param>
        /// <param name="count">
        /// The maximum row count.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="from"/> is <c>null</c>.
        /// <para>
        /// -or-
        /// </para>
        /// <paramref name="measure"/> is <c>null</c>.
        /// </exception>
        public SapBwSelect(
            ISQLCodeContainer from, ISQLExpression measure, IEnumerable<OlapDimension> drilldowns = null, IEnumerable<OlapDimension> filters = null, int? count = null)
        {
            if (from == null)
            {
                throw new ArgumentNullException("from");
            }

            if (measure == null)
            {
                throw new ArgumentNullException("measure");
            }

            this.From = from;
            this.Measure = measure;
            // Unlike OlapSelect, null handling is left to ToReadOnlyList, and the result must not
            // be null for the Any calls in GetMdx to work.
            this.DrillDowns = drilldowns.ToReadOnlyList();
            this.Filters = filters.ToReadOnlyList();
            this.MaxCount = count;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SapBwSelect"/> class.
        /// </summary>
        /// <param name="cube">
        /// The cube identifier.
        /// </param>
        /// <param name="measure">
        /// The measure identifier.
        /// </param>
        /// <param name="drilldowns">
        /// The drill downs.
        /// </param>
        /// <param name="filters">
        /// The filters.
        /// </param>
        /// <param name="count">
        /// The count.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="cube"/> is <c>null</c>.
        /// <para>
        /// -or-
        /// </para>
        /// <paramref name="measure"/> is <c>null</c>.
        /// </exception>
        public SapBwSelect(string cube, string measure, IEnumerable<OlapDimension> drilldowns = null, IEnumerable<OlapDimension> filters = null, int? count = null)
            : this(new OlapCube(cube), new OlapMeasure(measure), drilldowns, filters, count)
        {
        }

        /// <summary>
        /// Gets the from query.
        /// </summary>
        public ISQLCodeContainer From { get; private set; }

        /// <summary>
        /// Gets the drill downs.
        /// </summary>
        /// <remarks>
        /// The drill downs define the requested data granularity.
        /// </remarks>
        public ReadOnlyCollection<OlapDimension> DrillDowns { get; private set; }

        /// <summary>
        /// Gets the filters.
        /// </summary>
        /// <remarks>
        /// The filters define which data the result should contain.
        /// </remarks>
        public ReadOnlyCollection<OlapDimension> Filters { get; private set; }

        /// <summary>
        /// Gets the measure.
        /// </summary>
        public ISQLExpression Measure { get; private set; }

        /// <summary>
        /// Gets the maximum row count. <c>null</c> means unlimited.
        /// </summary>
        /// <value>
        /// The maximum number of result rows.
        /// </value>
        public int? MaxCount { get; private set; }

        /// <summary>
        /// Gets the MDX code.
        /// </summary>
        /// <param name="environment">
        /// The query environment.
        /// </param>
        /// <returns>
        /// The MDX code.
        /// </returns>
        protected override string GetMdx(QueryEnvironment environment)
        {
            Func<string, string> indent = item => item.Replace(Environment.NewLine, Environment.NewLine + Indent);
            Func<ISQLCodeContainer, string> format = code => code.GetSQL(environment);
            var sb = new StringBuilder();
            sb.AppendLine("WITH");
            var measureCode = format(this.Measure);
            sb.Append(Indent).AppendFormat("SET [Metric] AS {0}", measureCode).AppendLine();
            if (this.DrillDowns.Any())
            {
                var drillDowns = this.FormatDrillDowns(environment);
                drillDowns = indent(drillDowns);
                if (this.MaxCount != null)
                {
                    var type = this.MaxCount > 0 ? "TopCount" : "BottomCount";
                    drillDowns = string.Format("{0}({1}, {2}, {3})", type, drillDowns, Math.Abs(this.MaxCount.Value), measureCode);
                }

                sb.Append(Indent).Append("SET [DrillDowns] AS ");
                sb.AppendLine(drillDowns);
            }

            sb.AppendLine("SELECT");
            sb.Append(Indent).Append("NON EMPTY [Metric] ON COLUMNS");
            if (this.DrillDowns.Any())
            {
                sb.AppendLine(",");
                // Here empty rows are removed with NON EMPTY on the drill-down axis, not with
                // NonEmpty against [Metric] as OlapSelect does.
                sb.Append(Indent).Append("NON EMPTY([DrillDowns]) DIMENSION PROPERTIES MEMBER_CAPTION ON ROWS");
            }

            // The cube code is used directly. Filters are not nested as subselects here; they go
            // into a WHERE slicer below.
            sb.AppendLine().AppendFormat("FROM {0}", this.From.GetSQL(environment));
            if (this.Filters.Any())
            {
                sb.AppendLine();
                sb.AppendLine("WHERE");
                // Each filter is wrapped in braces as a one-member set and the sets are
                // crossjoined, for example {a}*{b}; filters in the same hierarchy are not grouped
                // by GetSets here.
                var filters = this.Filters.Select(item => string.Format("{{{0}}}", format(item)));
                var filter = string.Join("*", filters);
                sb.AppendLine(filter);
            }
            else
            {
                sb.AppendLine();
            }

            // The cell data is limited to the VALUE property, and the statement has no terminating
            // semicolon, unlike OlapSelect.
            sb.AppendLine("CELL PROPERTIES VALUE");
            return sb.ToString();
        }

        /// <summary>
        /// Formats the drilldowns.
        /// </summary>
        /// <param name="environment">
        /// The query environment.
        /// </param>
        /// <returns>
        /// The drilldown code.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="environment"/> is <c>null</c>.
        /// </exception>
        private string FormatDrillDowns(QueryEnvironment environment)
        {
            if (environment == null)
            {
                throw new ArgumentNullException("environment");
            }

            if (!this.DrillDowns.Any())
            {
                // Unreachable from GetMdx, which calls this only when drill-downs exist.
                return "({})";
            }

            // Drill-downs are grouped by hierarchy and crossjoined, exactly as in OlapSelect.
            return OlapCode.FormatTuple(this.GetSets(this.DrillDowns).Select(item => FormatSet(item, environment)), "*");
        }

        /// <summary>
        /// Gets the OLAP attribute sets to query.
        /// </summary>
        /// <param name="attributes">
        /// The attributes.
        /// </param>
        /// <returns>
        /// The attribute sets.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="attributes"/> is <c>null</c>.
        /// </exception>
        private IReadOnlyList<IReadOnlyList<OlapDimension>> GetSets(ICollection<OlapDimension> attributes)
        {
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            // Each group holds attributes of one hierarchy and is reduced separately by GetSet.
            return (from item in attributes
                    group item by item.Hierarchy
                        into @group
                        select GetSet(@group.ToList())).ToList();
        }

        /// <summary>
        /// Gets the result set.
        /// </summary>
        /// <param name="attributes">
        /// The attributes.
        /// </param>
        /// <returns>
        /// The formatted attribute subset.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="attributes"/> is <c>null</c>.
        /// </exception>
        private IReadOnlyList<OlapDimension> GetSet(IReadOnlyList<OlapDimension> attributes)
        {
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            if (attributes.Count == 1)
            {
                return attributes;
            }

            var sorted = attributes.OrderBy(item => item.SerialNumber).ToList();
            // A date dimension in the group reduces it to the attribute with the highest serial
            // number.
            if (sorted.OfType<OlapDateDimension>().Any())
            {
                return new List<OlapDimension> { sorted[sorted.Count - 1] };
            }
            
            var scopeDimensions = sorted.OfType<OlapScopeDimension>().Where(item => item.Values.Any()).ToList();
            if (!scopeDimensions.Any())
            {
                return new List<OlapDimension> { sorted[sorted.Count - 1] };
            }

            var calculator = CombinationsCalculator.Create(scopeDimensions, item => item.Values);
            var scope = scopeDimensions.First();
            // Scope value combinations are joined with "&" into single-value dimensions carrying
            // the first scope's name and hierarchy.
            return calculator.GetCombinations(scopeDimensions, item => item.Values)
                .Select(item => new { value = item, name = string.Join("&", item) })
                .Select(a => new { a, dimension = new OlapScopeDimension(scope.Name, scope.Hierarchy, scope.SerialNumber, scope.SortByName, new[] { a.name }) })
                .Select(a => a.dimension)
                .ToList<OlapDimension>();
        }

        /// <summary>
        /// Formats the attribute set as a clause.
        /// </summary>
        /// <param name="attributes">
        /// The attributes.
        /// </param>
        /// <param name="environment">
        /// The query environment.
        /// </param>
        /// <returns>
        /// The MDX clause.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="attributes"/> is <c>null</c>.
        /// <para>
        /// -or-
        /// </para>
        /// <paramref name="environment"/> is <c>null</c>.
        /// </exception>
        private static string FormatSet(IEnumerable<OlapDimension> attributes, QueryEnvironment environment)
        {
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            if (environment == null)
            {
                throw new ArgumentNullException("environment");
            }

            Func<ISQLCodeContainer, string> format = code => code.GetSQL(environment);
            return OlapCode.FormatSet(attributes.Select(dimension => format(dimension)));
        }
    }
}
