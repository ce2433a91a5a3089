namespace IxbeDor.Insight.DBCore.SQLLayer
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using IxbeDor.Insight.Common;

    /// <summary>
    /// Performs an OLAP query on specific cube and measure.
    /// </summary>
    public sealed class OlapSelect : OlapQuery
    {
        /// <summary>
        /// The indent text.
        /// </summary>
        private const string Indent = "  ";

        /// <summary>
        /// The empty dimensions.
        /// </summary>
        private static readonly ReadOnlyCollection<OlapDimension> EmptyDimensions = Sequence.EmptyReadOnlyList<OlapDimension>();

        /// <summary>
        /// Initializes a new instance of the <see cref="OlapSelect"/> class.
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
        public OlapSelect(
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
            this.DrillDowns = GetList(drilldowns);
            this.Filters = GetList(filters);
            this.MaxCount = count;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OlapSelect"/> class.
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
        public OlapSelect(string cube, string measure, IEnumerable<OlapDimension> drilldowns = null, IEnumerable<OlapDimension> filters = null, int? count = null)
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
        /// Gets the read only list.
        /// </summary>
        /// <param name="source">
        /// The source sequence.
        /// </param>
        /// <returns>
        /// A read only collection containing the values of the source sequence.
        /// </returns>
        private static ReadOnlyCollection<OlapDimension> GetList(IEnumerable<OlapDimension> source)
        {
            if (source == null)
            {
                // A shared empty list stands in for a null argument, so DrillDowns and Filters are
                // never null and callers can test them with Any.
                return EmptyDimensions;
            }

            var readOnlyCollection = source as ReadOnlyCollection<OlapDimension>;
            // An incoming ReadOnlyCollection is reused as is, and any other IList is wrapped
            // rather than copied, so changes made to it later by the caller show through; only
            // other sequences are copied with ToList.
            return readOnlyCollection ?? new ReadOnlyCollection<OlapDimension>(source as IList<OlapDimension> ?? source.ToList());
        }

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
            // The filters are copied to a List because GetFrom takes an ICollection; they are not
            // applied in a WHERE clause but as nested subselects in the FROM part.
            var from = this.Filters.ToList();
            if (this.DrillDowns.Any())
            {
                var drillDowns = this.FormatDrillDowns(environment);
                // Each newline in the drill-down code gets extra indentation so that multi-line
                // sets line up under the SET line.
                drillDowns = indent(drillDowns);
                if (this.MaxCount != null)
                {
                    // The sign of MaxCount picks the direction and its magnitude the row count: 10
                    // gives TopCount(..., 10, metric) and -10 gives BottomCount(..., 10, metric).
                    // A value of zero falls to BottomCount with a count of 0.
                    var type = this.MaxCount > 0 ? "TopCount" : "BottomCount";
                    // The ranking is done by the measure code itself, so the same measure
                    // expression appears both in the Metric set and as the TopCount sort argument.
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
                // NonEmpty against [Metric] removes drill-down rows that have no value for the
                // measure, after any TopCount or BottomCount has already been applied.
                sb.Append(Indent).Append("NonEmpty([DrillDowns], [Metric]) DIMENSION PROPERTIES MEMBER_CAPTION ON ROWS");
            }

            // The FROM part is either the plain cube code or, when filters exist, the nested
            // subselect text built by GetFrom.
            sb.AppendLine().Append("FROM ");
            var subsetFrom = this.GetFrom(from, environment);
            sb.Append(subsetFrom);
            sb.Append(';');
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
                // Unreachable from GetMdx, which calls this only when drill-downs exist, but an
                // empty set keeps the result valid MDX.
                return "({})";
            }

            // Each hierarchy becomes one set and the sets are crossjoined with "*", so there is
            // one row for each combination of members across hierarchies.
            return OlapCode.FormatTuple(this.GetSets(this.DrillDowns).Select(item => FormatSet(item, environment)), "*");
        }

        /// <summary>
        /// Gets the filtered FROM query.
        /// </summary>
        /// <param name="filters">
        /// The attribute filters.
        /// </param>
        /// <param name="environment">
        /// The query environment.
        /// </param>
        /// <returns>
        /// The particular outermost from code.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="filters"/> is <c>null</c>.
        /// <para>
        /// -or-
        /// </para>
        /// <paramref name="environment"/> is <c>null</c>.
        /// </exception>
        private string GetFrom(
            ICollection<OlapDimension> filters, QueryEnvironment environment)
        {
            if (filters == null)
            {
                throw new ArgumentNullException("filters");
            }

            if (environment == null)
            {
                throw new ArgumentNullException("environment");
            }

            // With no filters the cube code is returned unwrapped, with no subselect added.
            if (filters.Count == 0)
            {
                return this.From.GetSQL(environment);
            }

            Func<ISQLCodeContainer, string> format = code => code.GetSQL(environment);
            Func<string, string> indent = item => item.Replace(Environment.NewLine, Environment.NewLine + Indent);
            var result = format(this.From);
            // One subselect level is added per hierarchy: filters in the same hierarchy share a
            // set, and different hierarchies are nested, which combines them as an intersection.
            var attributeGroups = this.GetSets(filters);
            foreach (var group in attributeGroups)
            {
                var set = FormatSet(group, environment);
                var subsetQuery = string.Format("SELECT {0}{1}{2} ON COLUMNS{0}FROM {3}", Environment.NewLine, Indent, set, result);
                // Each pass wraps the previous result, so the first group ends up innermost. For
                // two groups A and B the result is (SELECT B FROM (SELECT A FROM cube)).
                result = string.Format("\n({0})", Indent + indent(subsetQuery));
            }

            return result;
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

            // Grouping by Hierarchy makes every returned inner list refer to a single hierarchy,
            // and GetSet reduces each group separately.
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

            // A single attribute in a hierarchy needs no reduction and is returned as is.
            if (attributes.Count == 1)
            {
                return attributes;
            }

            // Attributes are ordered by SerialNumber so that "last" below means the one with the
            // highest serial number.
            var sorted = attributes.OrderBy(item => item.SerialNumber).ToList();
            if (sorted.OfType<OlapDateDimension>().Any())
            {
                // When any date dimension is in the group, only the attribute with the highest
                // serial number is kept and the others are dropped.
                return new List<OlapDimension> { sorted[sorted.Count - 1] };
            }
            
            var scopeDimensions = sorted.OfType<OlapScopeDimension>().Where(item => item.Values.Any()).ToList();
            if (!scopeDimensions.Any())
            {
                // When there is no scope dimension with values, only the attribute with the
                // highest serial number is kept.
                return new List<OlapDimension> { sorted[sorted.Count - 1] };
            }

            var calculator = CombinationsCalculator.Create(scopeDimensions, item => item.Values);
            var scope = scopeDimensions.First();
            // Every combination of scope values becomes one OlapScopeDimension named after the
            // first scope dimension, with the values joined by "&", for example ["A","X"] becomes
            // "A&X".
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

#pragma warning disable 1591
        /// <summary>
        /// Dispatches to the visitor method for this node type. The other AcceptVisitor overload
        /// does the same and passes a context along.
        /// </summary>
        [DebuggerNonUserCode]
        protected override void AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }

            visitor.VisitOlapSelectValue(this);
        }
#pragma warning restore 1591

#pragma warning disable 1591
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
#pragma warning restore 1591
}
