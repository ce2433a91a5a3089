/*
 * Builds the per-level model behind record queries. A Level is a keyed set of Series made from
 * drill-down columns and non-fake aggregations, with a separate list of additional series taken
 * from extra drill-downs and from final filters on translated dimensions. SeriesKey gives series
 * value equality across its five parts. BaseQuery maps dimension ids and translation tables to SQL
 * expressions and resolves a series result as a coalesce of translation and dimension.
 * AggregateQuery pairs a select and level with one query column per series key, and its Wrap nests
 * that select in an outer one and re-projects every column.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing
{
	internal sealed partial class RecordQueryBuilder
	{
		internal sealed partial class Level : KeyedItemCollection<SeriesKey, Series>
		{
			/// <summary>
			/// Holds only aggregations whose Fake flag is false; Create filters the rest out before
			/// any series is built.
			/// </summary>
			public ReadOnlyCollection<ColumnAggregation> Aggregations
			{
				get;
				private set;
			}

			/// <summary>
			/// Additional series are not members of the keyed collection, so GetItemOrDefault and
			/// Contains never see them; they are reached through HasDimension and
			/// GetIncludeAdditional.
			/// </summary>
			public ReadOnlyCollection<Series> Additional
			{
				get;
				private set;
			}

			public bool ToRecords
			{
				get;
				private set;
			}

			public bool Pagging { get; private set; }

			private RecordDocument Record { get; set; }

			private Func<Guid, TranslationTable> GetTranslation { get; set; }

			/// <summary>
			/// Rebuilds the key from the same record, ToRecords flag and translation function used
			/// in Create, so a column maps to the key its series got there; searches only the main
			/// collection and returns null when no series matches.
			/// </summary>
			public Series GetSeriesOrNull(ReaderColumn column)
			{
				SeriesKey key = Series.CreateKey(Record, column, ToRecords, GetTranslation);
				return GetItemOrDefault(key);
			}

			/// <summary>
			/// Throws on a null record or parameters. Drill-down series are added before
			/// aggregation series, and a series whose key is already present is skipped, so the
			/// first one wins: two drill-downs on one dimension with equal key parts give a single
			/// series.
			/// </summary>
			public static Level Create(IEnumerable<ColumnDrillDown> drillDowns, IEnumerable<ColumnAggregation> aggregations, RecordDocument record, bool toRecords, bool pagging, ReaderParameters parameters, Func<Guid, TranslationTable> getTranslation = null, IList<ColumnDrillDown> additional = null)
			{
				if (record == null)
				{
					throw new ArgumentNullException("record");
				}
				if (parameters == null)
				{
					throw new ArgumentNullException("parameters");
				}
				// Materialized once so the DrillDowns property and the additional-series
				// computation work on the same list.
				ReadOnlyCollection<ColumnDrillDown> readOnlyCollection = drillDowns.ToReadOnlyList();
				Level level = new Level
				{
					DrillDowns = readOnlyCollection,
					Aggregations = aggregations.Where((ColumnAggregation item) => !item.Fake).ToReadOnlyList(),
					ToRecords = toRecords,
					Pagging = pagging,
					Additional = GetAdditional(parameters, readOnlyCollection, additional, record, getTranslation),
					Record = record,
					GetTranslation = getTranslation
				};
				// Drill-down series always pass false as the last Series argument; only
				// aggregation series receive the toRecords flag.
				IEnumerable<Series> first = from item in level.DrillDowns
				select new Series(item, record, getTranslation, false);
				IEnumerable<Series> second = from item in level.Aggregations
				select new Series(item, record, getTranslation, toRecords);
				(from item in first.Concat(second)
				where !level.Contains(item.Key)
				select item).ForEach(delegate(Series item)
				{
					level.Add(item);
				});
				return level;
			}

			/// <summary>
			/// Adds a drill-down for each final filter whose key is an item of the record with a
			/// translation table and whose name is not already a drill-down, additional or result
			/// column; every additional series is built with true as its last argument.
			/// </summary>
			private static ReadOnlyCollection<Series> GetAdditional(ReaderParameters parameters, IList<ColumnDrillDown> levelDrillDowns, IList<ColumnDrillDown> additional, RecordDocument record, Func<Guid, TranslationTable> getTranslation = null)
			{
				if (parameters == null)
				{
					throw new ArgumentNullException("parameters");
				}
				if (levelDrillDowns == null)
				{
					throw new ArgumentNullException("levelDrillDowns");
				}
				// A null list of extra drill-downs is treated as empty.
				additional = (additional ?? new List<ColumnDrillDown>());
				HashSet<string> names = (from item in levelDrillDowns.Cast<ReaderColumn>().Concat(additional).Concat(parameters.Results)
				select item.Name).Distinct().ToHashSet();
				// Filters on dimensions without a translation table, or not found among the record
				// items, produce no additional series.
				IEnumerable<ColumnScopeDrillDown> filterDrillDowns = from item in parameters.FinalFilters
				where ((LightRecordDocument)record).Items.Contains(item.Key) && !names.Contains(item.Key)
				let dimension = ((LightRecordDocument)record).Items[item.Key]
				where dimension.TranslationTable != (DocumentReference<TranslationTable>)null
				let objectId = ObjectId.Record(record.Id, record.Name)
				select new ColumnScopeDrillDown(item.Key, objectId)
				{
					// The scope drill-down is bound to the dimension's translation table so its
					// series carries a translation.
					Translation = TranslationOptions.TranslationTable(dimension.TranslationTable.ObjectId(), null)
				};
				return (from item in additional.Concat(filterDrillDowns)
				select new Series(item, record, getTranslation, true)).ToReadOnlyList();
			}

			/// <summary>
			/// Keys items by their own SeriesKey, so lookups and duplicate checks in Create use
			/// SeriesKey equality.
			/// </summary>
			protected override SeriesKey GetKeyForItem(Series item)
			{
				return item.Key;
			}

			/// <summary>
			/// Checks the main series first and then, when includeAdditional is true, the
			/// additional ones; a null dimensionId never matches a main series.
			/// </summary>
			public bool HasDimension(string dimensionId, bool includeAdditional = true)
			{
				return (dimensionId != null && this.Any((Series item) => item.DimensionId == dimensionId)) || (includeAdditional && Additional.Any((Series item) => item.DimensionId == dimensionId));
			}

			/// <summary>
			/// Main series come first, then additional ones in their stored order.
			/// </summary>
			public IEnumerable<Series> GetIncludeAdditional()
			{
				return this.Concat(Additional);
			}
		}

		/// <summary>
		/// Two keys are equal only when dimension, aggregation, text, weight and translation field
		/// all match; strings compare by ordinal ==.
		/// </summary>
		internal sealed class SeriesKey : IEquatable<SeriesKey>
		{
			public string DimensionId
			{
				get;
			}

			public string Text
			{
				get;
			}

			private EStatementType Aggregation { get; }

			private string WeightId { get; }

			private string TranslationField { get; }

			/// <summary>
			/// When no aggregation is given, SUMFunctionForEvent is used, so keys built with and
			/// without that explicit value are equal.
			/// </summary>
			public SeriesKey(string dimensionId, string translationField = null, EStatementType aggregation = EStatementType.SUMFunctionForEvent, string text = null, string weightId = null)
			{
				DimensionId = dimensionId;
				Aggregation = aggregation;
				Text = text;
				WeightId = weightId;
				TranslationField = translationField;
			}

			public bool Equals(SeriesKey other)
			{
				return other != null && other.DimensionId == DimensionId && other.Aggregation == Aggregation && other.Text == Text && other.WeightId == WeightId && other.TranslationField == TranslationField;
			}

			public override bool Equals(object obj)
			{
				return Equals(obj as SeriesKey);
			}

			/// <summary>
			/// Combines the five part hashes with XOR, shifting them by 0 to 4 bits so equal values
			/// in different parts don't cancel; null strings hash like empty strings, and equal
			/// keys always give equal hashes.
			/// </summary>
			public override int GetHashCode()
			{
				return (DimensionId ?? string.Empty).GetHashCode() ^ (Aggregation.GetHashCode() << 1) ^ ((Text ?? string.Empty).GetHashCode() << 2) ^ ((WeightId ?? string.Empty).GetHashCode() << 3) ^ ((TranslationField ?? string.Empty).GetHashCode() << 4);
			}
		}

		[DebuggerDisplay("{Context.Type}")]
		internal sealed class AggregateQuery
		{
			public IBaseQuery InternalQuery
			{
				get;
			}

			public SqlSelect Select
			{
				get;
			}

			public Level Level { get; }

			/// <summary>
			/// Maps each series key of the level to the query column that holds its value,
			/// translation and result.
			/// </summary>
			public ReadOnlyDictionary<SeriesKey, QueryColumn> SeriesColumns { get; }

			public QueryContext Context { get; }

			/// <summary>
			/// Takes select, level and context from the base query itself.
			/// </summary>
			public AggregateQuery(IBaseQuery internalQuery, IDictionary<SeriesKey, QueryColumn> columns)
			{
				if (internalQuery == null)
				{
					throw new ArgumentNullException("internalQuery");
				}
				Select = internalQuery.Select;
				Level = internalQuery.Level;
				SeriesColumns = columns.ToReadOnlyDictionary();
				Context = internalQuery.Context;
				InternalQuery = internalQuery;
			}

			/// <summary>
			/// Uses an explicit select and level while keeping the base query's context; Wrap
			/// relies on this to point at its outer select.
			/// </summary>
			public AggregateQuery(IBaseQuery internalQuery, SqlSelect select, Level level, IDictionary<SeriesKey, QueryColumn> columns)
			{
				if (internalQuery == null)
				{
					throw new ArgumentNullException("internalQuery");
				}
				if (select == null)
				{
					throw new ArgumentNullException("select");
				}
				if (level == null)
				{
					throw new ArgumentNullException("level");
				}
				Select = select;
				Level = level;
				SeriesColumns = columns.ToReadOnlyDictionary();
				Context = internalQuery.Context;
				InternalQuery = internalQuery;
			}

			public bool IsOnDemandPagging()
			{
				return Context.Type == EQueryType.OnDemandPagging;
			}

			/// <summary>
			/// Returns null when the level has no series for the column; when a series exists but
			/// its key is missing from SeriesColumns, the dictionary indexer throws.
			/// </summary>
			public QueryColumn GetColumn(ReaderColumn column)
			{
				Series seriesOrNull = Level.GetSeriesOrNull(column);
				if (seriesOrNull == null)
				{
					return null;
				}
				return SeriesColumns[seriesOrNull.Key];
			}

			/// <summary>
			/// Creates an outer select over Select and re-projects each column into it, keeping the
			/// keys, level and internal query unchanged.
			/// </summary>
			public AggregateQuery Wrap()
			{
				SqlSelect wrapSelect = new SqlSelect(Select);
				Dictionary<SeriesKey, QueryColumn> wrappedColumns = SeriesColumns.ToDictionary((KeyValuePair<SeriesKey, QueryColumn> item) => item.Key, delegate(KeyValuePair<SeriesKey, QueryColumn> item)
				{
					// Empty columns have nothing to project and are passed through as they are.
					if (item.Value.IsEmpty)
					{
						return item.Value;
					}
					// When the value (or the translation if the value is null) is the result
					// expression itself, one outer column is added and passed as the first
					// argument; otherwise value and result each get their own outer column.
					if ((item.Value.Value ?? item.Value.Translation) == item.Value.Result)
					{
						ITypedExpression<ISqlExpression> typedExpression = wrapSelect.CreateAndAddColumn(item.Value.Result, Select);
						return new QueryColumn(typedExpression, null, null);
					}
					ITypedExpression<ISqlExpression> valueColumn = wrapSelect.CreateAndAddColumn(item.Value.Value ?? item.Value.Translation, Select);
					ITypedExpression<ISqlExpression> resultColumn = wrapSelect.CreateAndAddColumn(item.Value.Result, Select);
					return new QueryColumn(valueColumn, null, resultColumn);
				});
				return new AggregateQuery(InternalQuery, wrapSelect, Level, wrappedColumns);
			}
		}

		private sealed partial class BaseQuery : IBaseQuery
		{
			private partial class WrapBaseQuery : IBaseQuery
			{
				/// <summary>
				/// The wrapped query; dimension and translation lookups below add columns to its
				/// select.
				/// </summary>
				private readonly IBaseQuery Source;

				private readonly Func<string, ITypedExpression<ISqlExpression>> getDimension;

				private readonly Func<string, Guid, string, ITypedExpression<ISqlExpression>> getTranslation;

				public WrapBaseQuery(IBaseQuery baseQuery)
				{
					if (baseQuery == null)
					{
						throw new ArgumentNullException("baseQuery");
					}
					Source = baseQuery;
					Select = new SqlSelect(baseQuery.Select);
					Level = baseQuery.Level;
					// For a dimension id, adds the source expression as a column of the source
					// select and returns a reference to that column typed like the dimension; null
					// when the source has no such dimension.
					getDimension = Lambda.Memoize<string, ITypedExpression<ISqlExpression>>(delegate(string dimensionId)
					{
						ITypedExpression<ISqlExpression> dimension = Source.Dimension(dimensionId);
						if (dimension == null)
						{
							return null;
						}
						return QueryExtensions.Reference(Source.Select.AddColumn(dimension.Expression), Source.Select).Typed(dimension.Type);
					});
					// Caches translation references under a key joining series name, translation
					// id and field, so a repeat request does not add a second column; null results
					// are cached too, so a missing translation is not looked up again.
					Dictionary<string, ITypedExpression<ISqlExpression>> translations = new Dictionary<string, ITypedExpression<ISqlExpression>>();
					getTranslation = delegate(string _seriesName, Guid _translationId, string field)
					{
						string key = $"{_seriesName}-{_translationId}-{field.Or(string.Empty)}";
						if (!translations.TryGetValue(key, out var value))
						{
							ITypedExpression<ISqlExpression> typedExpression = baseQuery.Translation(_seriesName, _translationId, field);
							if (typedExpression != null)
							{
								typedExpression = QueryExtensions.Reference(baseQuery.Select.AddColumn(typedExpression.Expression), baseQuery.Select).Typed(typedExpression.Type);
							}
							translations.Add(key, typedExpression);
							return typedExpression;
						}
						return value;
					};
				}
			}

			public SqlSelect Select { get; }

			public Level Level { get; }

			public QueryContext Context { get; }

			/// <summary>
			/// Dimension expressions keyed by dimension id.
			/// </summary>
			private ReadOnlyDictionary<string, ITypedExpression<ISqlExpression>> Dimensions { get; }

			/// <summary>
			/// Dimension id, then translation table id, then a table query whose Fields map a field
			/// id to its expression.
			/// </summary>
			private ReadOnlyDictionary<string, IDictionary<Guid, TranslationTableQuery>> Translations { get; }

			/// <summary>
			/// Takes the translation table id and field id from the series translation; without
			/// one, only the dimension expression can be returned.
			/// </summary>
			public ITypedExpression<ISqlExpression> Result(Series series)
			{
				if (series == null)
				{
					throw new ArgumentNullException("series");
				}
				return GetResult(this, series.DimensionId, series.Translation?.TranslationTable.Id, series.Translation?.Id);
			}

			/// <summary>
			/// Uses the DimensionName field of the dimension's translation table.
			/// </summary>
			public ITypedExpression<ISqlExpression> Result(DimensionItem dimension)
			{
				if (dimension == null)
				{
					throw new ArgumentNullException("dimension");
				}
				return GetResult(this, dimension.Id, dimension.TranslationTable?.Id, DimensionName);
			}

			/// <summary>
			/// When both expressions exist and the level, additional series included, has the
			/// dimension, returns COALESCE(translation, dimension) typed as the translation, so
			/// untranslated values fall back to the raw value; otherwise it returns the dimension,
			/// or the translation if there is no dimension.
			/// </summary>
			private static ITypedExpression<ISqlExpression> GetResult(IBaseQuery query, string dimensionId, Guid? translationId = null, string translationFieldId = null)
			{
				if (query == null)
				{
					throw new ArgumentNullException("query");
				}
				ITypedExpression<ISqlExpression> dimension = query.Dimension(dimensionId);
				ITypedExpression<ISqlExpression> translation = translationId.HasValue ? query.Translation(dimensionId, translationId.Value, translationFieldId) : null;
				if (dimension != null && translation != null && query.Level.HasDimension(dimensionId))
				{
					return SqlExtensions.Coalesce(translation.Expression, dimension.Expression).Typed(translation.Type);
				}
				return dimension ?? translation;
			}

			public ITypedExpression<ISqlExpression> Translation(Series series)
			{
				if (series == null)
				{
					throw new ArgumentNullException("series");
				}
				if (!series.HasTranslation)
				{
					return null;
				}
				return Translation(series.DimensionId, series.Translation.TranslationTable.Id, series.Translation.Id);
			}

			/// <summary>
			/// Returns null for an empty id or when any of the three lookups misses; a null field
			/// id falls back to DimensionName.
			/// </summary>
			public ITypedExpression<ISqlExpression> Translation(string dimensionId, Guid translationId, string translationFieldId = null)
			{
				if (string.IsNullOrEmpty(dimensionId))
				{
					return null;
				}
				if (!Translations.TryGetValue(dimensionId, out IDictionary<Guid, TranslationTableQuery> translationTables) || !translationTables.TryGetValue(translationId, out TranslationTableQuery translationTable) || !translationTable.Fields.TryGetValue(translationFieldId ?? DimensionName, out ExpressionIndex field))
				{
					return null;
				}
				return field;
			}

			/// <summary>
			/// A null or empty id gives null instead of a dictionary lookup.
			/// </summary>
			public ITypedExpression<ISqlExpression> Dimension(string dimensionId)
			{
				if (string.IsNullOrEmpty(dimensionId))
				{
					return null;
				}
				return Dimensions.GetValueOrDefault(dimensionId);
			}

			public ITypedExpression<ISqlExpression> Dimension(DimensionItem item)
			{
				if (item != null)
				{
					return Dimensions.GetValueOrDefault(item.Id);
				}
				return null;
			}

			/// <summary>
			/// Each call returns a new wrapper.
			/// </summary>
			public IBaseQuery Wrap()
			{
				return new WrapBaseQuery(this);
			}

			/// <summary>
			/// Level, select and context are required; the dimension and translation maps are
			/// stored read-only through ToReadOnlyDictionary.
			/// </summary>
			public BaseQuery(Level level, SqlSelect select, IDictionary<string, ITypedExpression<ISqlExpression>> dimensions, IDictionary<string, IDictionary<Guid, TranslationTableQuery>> translations, QueryContext context)
			{
				if (level == null)
				{
					throw new ArgumentNullException("level");
				}
				if (select == null)
				{
					throw new ArgumentNullException("select");
				}
				if (context == null)
				{
					throw new ArgumentNullException("context");
				}
				Level = level;
				Context = context;
				Select = select;
				Dimensions = dimensions.ToReadOnlyDictionary();
				Translations = translations.ToReadOnlyDictionary();
			}
		}
	}
}
