/*
 * Builds MDX filter text for a dimension. It is either a member set taken from the values or, when
 * a measure is given, a Filter() over the dimension's members that compares the measure. Instances
 * come only from CreateFilterOrNull or CreateFilter, which accept a fixed list of filter types.
 * GetMdx then picks the form by whether ByMeasure is set, and a filter type with no rendering for
 * that form throws at render time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
namespace IxbeDor.Insight.DBCore.SqlLayer
{
	public class OlapFilter : OlapExpression
	{
		private OlapFilter(OlapDimension dimension, EFilterType filterType, IEnumerable<object> values = null, OlapMeasure byMeasure = null)
		{
			if (dimension == null)
			{
				throw new ArgumentNullException("dimension");
			}
			Dimension = dimension;
			FilterType = filterType;
			Values = Sequence.ToReadOnlyList(values);
			ByMeasure = byMeasure;
		}

		public OlapDimension Dimension { get; }

		public EFilterType FilterType { get; }

		public System.Collections.ObjectModel.ReadOnlyCollection<object> Values { get; }

		public OlapMeasure ByMeasure { get; }

		protected override string GetMdx(SqlQueryEnvironment environment)
		{
			if (ByMeasure == null)
			{
				return GetAnalysisServicesFilterByDimension(environment);
			}
			return GetAnalysisServicesFilterByMeasure(environment);
		}

		private string GetAnalysisServicesFilterByMeasure(SqlQueryEnvironment environment)
		{
			// Every comparison case passes null, so the first of Values is used and any later
			// values are ignored. With Dimension.Name "[Product]", ByMeasure.Name "[Sales]",
			// Greater and Values [100], it gives "{ Filter([Product].Members, [Sales] > 100) }".
			// Names go in as stored, not through FormatName, and an empty Values makes First()
			// throw.
			string Filter(string filterSign, object value)
			{
				return $"{{ Filter({Dimension.Name}.Members, {ByMeasure.Name} {filterSign} {value ?? Values.First()}) }}";
			}
			if (environment == null)
			{
				throw new ArgumentNullException("environment");
			}
			switch (FilterType)
			{
			case EFilterType.Equal:
				return Filter("=", null);
			case EFilterType.NotEqual:
				return Filter("<>", null);
			case EFilterType.Greater:
				return Filter(">", null);
			case EFilterType.GreaterOrEqual:
				return Filter(">=", null);
			case EFilterType.Less:
				return Filter("<", null);
			case EFilterType.LessOrEqual:
				return Filter("<=", null);
			// Needs exactly two values, used as inclusive lower and upper bounds joined with AND.
			case EFilterType.Between:
			{
				if (Values.Count != 2)
				{
					throw new ArgumentException("Between filter requires 2 values.");
				}
				object lowerValue = Values.First();
				object upperValue = Values.Last();
				return $"{{ Filter({Dimension.Name}.Members, {ByMeasure.Name} >= {lowerValue} AND {ByMeasure.Name} <= {upperValue}) }}";
			}
			// Like and NotLike are accepted by the factory but end here when a measure is given.
			default:
				throw new ArgumentOutOfRangeException($"Filter type <{FilterType}> by measure is not supported for AnalysisServices");
			}
		}

		private string GetAnalysisServicesFilterByDimension(SqlQueryEnvironment environment)
		{
			void CheckArgumentsCount(ICollection<object> items, int expectedCount)
			{
				if (items.Count != expectedCount)
				{
					throw new ArgumentException($"Expected arguments count for filter {FilterType} is {expectedCount} but actual is {items.Count}");
				}
			}
			if (environment == null)
			{
				throw new ArgumentNullException("environment");
			}
			switch (FilterType)
			{
			// Values are joined with ", " in their default string form, with no bracketing or
			// quoting added: values "[A]" and "[B]" give "{[A], [B]}".
			case EFilterType.Equal:
			case EFilterType.Like:
				return $"{{{string.Join(", ", Values)}}}";
			case EFilterType.NotEqual:
			case EFilterType.NotLike:
				// Negated form: the same set with a leading minus sign, so values "[A]" give
				// "-{[A]}".
				return $"-{{{string.Join(", ", Values)}}}";
			case EFilterType.Between:
				CheckArgumentsCount(Values, 2);
				// Renders an MDX range between the two members, e.g. "{[A]:[C]}".
				return $"{{{Values[0]}:{Values[1]}}}";
			// Greater, GreaterOrEqual, Less and LessOrEqual end here when no measure is given.
			default:
				throw new ArgumentOutOfRangeException($"Filter type {FilterType} by dimension is not supported for AnalysisServices");
			}
		}

		/// <summary>
		/// Returns null instead of throwing for filter types outside the listed ones, but a null
		/// dimension still throws. An accepted type can still fail later in GetMdx if it has no
		/// rendering for the chosen form.
		/// </summary>
		public static OlapFilter CreateFilterOrNull(OlapDimension dimension, EFilterType filterType, IEnumerable<object> values, OlapMeasure byMeasure = null)
		{
			if (dimension == null)
			{
				throw new ArgumentNullException("dimension");
			}
			switch (filterType)
			{
			case EFilterType.Equal:
			case EFilterType.NotEqual:
			case EFilterType.Between:
			case EFilterType.Greater:
			case EFilterType.GreaterOrEqual:
			case EFilterType.Less:
			case EFilterType.LessOrEqual:
			case EFilterType.Like:
			case EFilterType.NotLike:
				return new OlapFilter(dimension, filterType, values, byMeasure);
			default:
				return null;
			}
		}

		/// <summary>
		/// Throwing counterpart of CreateFilterOrNull: an unlisted filter type raises
		/// ArgumentException.
		/// </summary>
		public static OlapFilter CreateFilter(OlapDimension dimension, EFilterType filterType, IEnumerable<object> values, OlapMeasure byMeasure = null)
		{
			OlapFilter olapFilter = CreateFilterOrNull(dimension, filterType, values, byMeasure);
			if (olapFilter == null)
			{
				throw new ArgumentException($"Filter {filterType} is not supported for MDX");
			}
			return olapFilter;
		}

		[System.Diagnostics.DebuggerNonUserCode]
		protected override void AcceptVisitor(SqlLayerVisitor visitor)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}
			visitor.VisitOlapFilterValue(this);
		}

		[System.Diagnostics.DebuggerNonUserCode]
		protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}
			return visitor.VisitOlapFilterValue(this, context);
		}
	}
}
