/*
 * Nested helpers of RecordQueryBuilder that turn dimensions, series and filters into SQL
 * expressions on a select. WrapBaseQuery wraps another base query: it takes its context from
 * Source and resolves dimension, translation and result expressions through shared helpers.
 * QueryColumn pairs a raw value expression with an optional translation and derives the expression
 * that is displayed and sorted on. FilterValuesAggregator first collects filter values, grouped
 * per select and per filter key, and Apply then adds each group to its select as one filter, so
 * every Add call has to come before Apply.
 */
using System;
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
	// ReSharper disable UnusedType.Local
	
	internal sealed partial class RecordQueryBuilder
	{
		#region helper classes
		
		private sealed partial class BaseQuery: IBaseQuery
		{
			private partial class WrapBaseQuery : IBaseQuery
			{
				#region public methods, fields and properties

				public ITypedExpression<ISqlExpression> Result(DimensionItem dimension)
				{
					if (dimension == null) throw new ArgumentNullException(nameof(dimension));

					// A dimension item passes its own DimensionName as the translation field id; a
					// missing translation table gives a null table id.
					return GetResult(this, dimension.Id, dimension.TranslationTable?.Id, DimensionName);
				}

				public ITypedExpression<ISqlExpression> Result(Series series)
				{
					if (series == null) throw new ArgumentNullException(nameof(series));

					// A series without a translation passes null for both the table id and the
					// field id, because the null-conditional stops the whole chain.
					return GetResult(this, series.DimensionId, series.Translation?.TranslationTable.Id, series.Translation?.Id);
				}

				public QueryContext Context => Source.Context;
				
				public SqlSelect Select { get; }
				
				public Level Level { get; }

				/// <summary>
				/// A null or empty id returns null instead of throwing, unlike Result and
				/// Translation(Series), which reject null arguments.
				/// </summary>
				public ITypedExpression<ISqlExpression> Dimension(string dimensionId) => string.IsNullOrEmpty(dimensionId) ? null : getDimension(dimensionId);
				
				public ITypedExpression<ISqlExpression> Dimension(DimensionItem item) => item == null ? null : getDimension(item.Id);
				
				public ITypedExpression<ISqlExpression> Translation(Series series)
				{
					if (series == null) throw new ArgumentNullException(nameof(series));

					// A series without a translation yields null. The table reference is cast to
					// DocumentReferenceBase to read its Guid Id, which the overload below needs.
					return !series.HasTranslation ? null : Translation(series.DimensionId, ((DocumentReferenceBase)series.Translation.TranslationTable).Id, series.Translation.Id);
				}
				
				public ITypedExpression<ISqlExpression> Translation(string dimensionId, Guid translationId, string translationFieldId = null) => getTranslation(dimensionId, translationId, translationFieldId);

				/// <summary>
				/// The new wrapper wraps this wrapper, so wrappers can be stacked on one another.
				/// </summary>
				public IBaseQuery Wrap() => new WrapBaseQuery(this);
				
				#endregion
			}
		}
		
		internal sealed class QueryColumn
		{
			public QueryColumn(ITypedExpression<ISqlExpression> value, ITypedExpression<ISqlExpression> translation = null, ITypedExpression<ISqlExpression> result = null)
			{
				Value = value;
				Translation = translation;
				// GetResult reads the Value and Translation properties when one side is missing,
				// so the two assignments above must run first. Example: value v with translation t
				// gives COALESCE(t, v) typed as t; v alone gives v; t alone gives t.
				Result = result ?? GetResult(value, translation);
			}
			
			#region public methods, fields and properties

			[NotNull] public ITypedExpression<ISqlExpression> Value { get; }
			
			[CanBeNull] public ITypedExpression<ISqlExpression> Translation { get; }
			
			[NotNull] public ITypedExpression<ISqlExpression> Result { get; }

			public bool IsEmpty => (Value ?? Translation) == null;
			
			public void AddToSelect(SqlSelect select, HashSet<ISqlExpression> added = null)
			{
				// A column with neither a value nor a translation adds nothing to the select.
				if (IsEmpty) return;

				var column = Value ?? Translation;
				
				// When an added set is passed, it removes duplicate expressions across several
				// columns; with null, every expression is added.
				if (added == null || added.Add(column.Expression))
					select.AddColumn(column.Expression);
				
				// The result is added as a second column only when both parts exist. Otherwise
				// Result is the same expression that was just added.
				if (Value != null && Translation != null)
				{
					if (added == null || added.Add(Result.Expression))
						select.AddColumn(Result.Expression);
				}
			}
			
			/// <summary>
			/// Series-id and dimension-id sorting use the raw column, falling back to the translation; every
			/// other sort type uses the displayed result.
			/// </summary>
			public ITypedExpression<ISqlExpression> SortColumn(ESortType type)
			{
				switch(type)
				{
					case ESortType.BySeriesId:
					case ESortType.ByDimensionId:
						return Value ?? Translation;
					
					default:
						return Result;
				}
			}
			
			#endregion

			/// <summary>
			/// The fallback uses the properties rather than the parameters; in the constructor both
			/// hold the same values.
			/// </summary>
			private ITypedExpression<ISqlExpression> GetResult(ITypedExpression<ISqlExpression> value, ITypedExpression<ISqlExpression> translation) => value == null || translation == null ?
			                                                                                                                                            Translation ?? Value
			                                                                                                                                            : TypedExpression.Typed(SqlExtensions.Coalesce(translation.Expression, value.Expression), translation.Type);
		}

		/// <summary>
		/// Filters that share a select, key, column, database type and clause flag are merged into
		/// one list, so Apply builds one filter per group instead of one per value.
		/// </summary>
		private sealed class FilterValuesAggregator
		{
			public void Add(SqlSelect query, string key, FilterValue filter, ITypedExpression<ISqlExpression> column, EDatabaseType databaseType, bool isWhere) => GetFiltersList(query, key, column, databaseType, isWhere).Add(filter);
			public void Add(SqlSelect query, string key, IEnumerable<FilterValue> filters, ITypedExpression<ISqlExpression> column, EDatabaseType databaseType, bool isWhere) => GetFiltersList(query, key, column, databaseType, isWhere).AddRange(filters);
			
			/// <summary>
			/// The column is resolved separately for each key. A null column makes GetFiltersList
			/// throw.
			/// </summary>
			public void Add<TCollection>(SqlSelect query, IEnumerable<KeyValuePair<string, TCollection>> filters, Func<string, ITypedExpression<ISqlExpression>> getColumn, EDatabaseType databaseType, bool isWhere)
				where TCollection : IEnumerable<FilterValue>
			{
				foreach (var filter in filters)
				{
					var column = getColumn(filter.Key);
					
					Add(query, filter.Key, filter.Value, column, databaseType, isWhere);
				}
			}
			
			/// <summary>
			/// Two levels: select, then filter key, then the accumulated filter values.
			/// </summary>
			private IDictionary<SqlSelect, IDictionary<FilterKey, IList<FilterValue>>> FilterGroups { get; } = new Dictionary<SqlSelect, IDictionary<FilterKey, IList<FilterValue>>>();

			private IList<FilterValue> GetFiltersList(SqlSelect query, string key, ITypedExpression<ISqlExpression> column, EDatabaseType databaseType, bool isWhere)
			{
				if (query == null) throw new ArgumentNullException(nameof(query));
				if (key == null) throw new ArgumentNullException(nameof(key));
				if (column == null) throw new ArgumentNullException(nameof(column));
				
				if (!FilterGroups.TryGetValue(query, out var group))
				{
					group = new Dictionary<FilterKey, IList<FilterValue>>();
					
					FilterGroups[query] = group;
				}

				// The same key string with a different column, database type or clause flag forms
				// a separate group.
				var filterKey = new FilterKey(key, column, databaseType, isWhere);

				if(!group.TryGetValue(filterKey, out var filters))
				{
					filters = new List<FilterValue>();

					group[filterKey] = filters;
				}

				return filters;
			}

			public void Apply()
			{
				foreach(var queryPair in FilterGroups)
				{
					var query = queryPair.Key;
					
					foreach(var filterPair in queryPair.Value)
					{
						var key = filterPair.Key;
						var kv = Pair.Create(key.ColumnKey, filterPair.Value);
						// The group's values go in as a single key/value pair. The column selector
						// ignores its argument and returns the column stored in the key.
						var operands = FilterValueExtensions.BuildOperands(_ => key.Column, key.DatabaseType, new[] { kv }).ToArray();

						// The second argument is the negated IsWhere flag, so filters added with
						// isWhere false go to the select through the other branch of AddFilter.
						query.AddFilter(operands, !key.IsWhere);
					}
				}
			}

			private sealed class FilterKey: IEquatable<FilterKey>
			{
				public string ColumnKey { get; }
				
				public ITypedExpression<ISqlExpression> Column { get; }
				
				public EDatabaseType DatabaseType { get; }

				public bool IsWhere { get; }

				public FilterKey(string columnKey, ITypedExpression<ISqlExpression> column, EDatabaseType databaseType, bool isWhere)
				{
					ColumnKey = columnKey;
					Column = column;
					DatabaseType = databaseType;
					IsWhere = isWhere;
				}
				
				public bool Equals(FilterKey other)
				{
					if (other == null) return false;
					if (ReferenceEquals(this, other)) return true;
					// The expressions are compared with their own Equals, so whether two columns
					// share a group depends on how the expression type defines equality.
					return string.Equals(ColumnKey, other.ColumnKey) && Equals(Column, other.Column) && Equals(DatabaseType, other.DatabaseType) && Equals(IsWhere, other.IsWhere);
				}
				
				public override bool Equals(object obj)
				{
					if (ReferenceEquals(this, obj)) return true;
					return Equals(obj as FilterKey);
				}

				/// <summary>
				/// The fields are combined with XOR, and a null key or column contributes 0, which
				/// keeps the hash consistent with Equals.
				/// </summary>
				public override int GetHashCode() => (ColumnKey != null ? ColumnKey.GetHashCode() : 0) ^
				                                     (Column != null ? Column.GetHashCode() : 0) ^
				                                     DatabaseType.GetHashCode() ^
				                                     IsWhere.GetHashCode();
			}
		}
		
		#endregion
	}
	
	// ReSharper restore UnusedType.Local
}
