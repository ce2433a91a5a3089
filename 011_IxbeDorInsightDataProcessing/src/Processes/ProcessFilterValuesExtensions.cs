/*
 * Extension methods that turn a process's filter values into SQL restrictions on a select.
 * ApplyProcesses first turns the filter rows into a UNION ALL of constant selects and tries to
 * join it through ProcessValueOperations.ApplyJoin. If ApplyJoin returns false, it falls back to
 * ApplyFilter, which adds a predicate instead. That predicate is built per property set: a
 * one-property set becomes an IN list, and a larger set becomes an OR of per-row AND equalities.
 * WithMaxItemsCount truncates the rows, and both FindValue overloads look up a key and then retry
 * with the key stripped of its filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing.Processes
{
	public static class ProcessFilterValuesExtensions
	{
		public static IReadOnlyDictionary<DrillDownKey, ITypedExpression<ISqlExpression>> ApplyProcesses(this ProcessFilterValues filters, Process process, SqlSelect select, ReaderParameters parameters, IReadOnlyDictionary<string, ITypedExpression<ISqlExpression>> dimensions, DimensionMetadataCollection metadata, bool hasDrilldowns, EDatabaseType databaseType = EDatabaseType.MS_SQL_Server, IFormatProvider formatProvider = null)
		{
			if (filters == null)
				throw new ArgumentNullException(nameof(filters));
			
			// AsTable returns null when there are no rows, so the select is left untouched and an
			// empty dictionary comes back.
			var filtersValuesTable = AsTable(filters, metadata);
			if (filtersValuesTable is null)
				return Sequence.EmptyReadOnlyDictionary<DrillDownKey, ITypedExpression<ISqlExpression>>();

			var (source, drillDowns, properties) = filtersValuesTable;
			var processDimensionLinks = ProcessValueOperations.CreateProcessDimensionLinks(process, properties, dimensions, metadata);
			// The drilldowns counted as selected are the keys of the custom id filters, the custom
			// value filters and the filter key's own filters, merged without duplicates.
			var selectedDrilldowns = parameters.CustomIdFilters.Keys.Concat(parameters.CustomValueFilters.Keys).Concat(filters.Key.Filters.Keys).Distinct().ToList();
			var applyProcessDrilldownFiltersToDrilldownValues = parameters.IsApplyProcessDrilldownFiltersToDrilldownValues(filters.Key);
			
			// ApplyJoin receives null as its fourth argument; a false result sends the filtering
			// through ApplyFilter's predicate path instead.
			if (!ProcessValueOperations.ApplyJoin(select, source, null, drillDowns, processDimensionLinks, hasDrilldowns, selectedDrilldowns, applyProcessDrilldownFiltersToDrilldownValues))
			{
				filters.ApplyFilter(select, dimensions, databaseType, formatProvider);
			}
			
			// The drilldown expressions refer to columns of the union body and are returned
			// whether or not the join was applied.
			return drillDowns;
		}

        private static Tuple<SqlUnion, IReadOnlyDictionary<DrillDownKey, ITypedExpression<ISqlExpression>>, IReadOnlyDictionary<string, ITypedExpression<ISqlExpression>>> AsTable(ProcessFilterValues filters, DimensionMetadataCollection dimensions)
        {
            if (filters == null)
                throw new ArgumentNullException(nameof(filters));
            if (dimensions == null)
                throw new ArgumentNullException(nameof(dimensions));
	        
            // Each row becomes one SELECT of constants, with drilldown values first and property
            // values after; the positional zips below depend on this column order.
            var selects = filters.Rows
                                 .Select(row => new { row, drillDowns = row.DrillDowns.Select(item => new SqlConstant(item)) })
                                 .Select(a => new { first = a, properties = a.row.Properties.Select(item => new SqlConstant(item)) })
                                 .Select(a => new SqlSelect(columns: a.first.drillDowns.Concat(a.properties)))
                                 .ToList();
            if (!selects.Any())
                return null;
	        
            // ALL keeps duplicate rows instead of letting the union remove them.
            var body = new SqlUnion(selects){All = true};
		// Column references are taken from the first select only and mapped by position. With two
		// drilldowns and three properties, columns 0 and 1 go to drilldowns and columns 2 to 4 go
		// to properties through the Skip below.
		var columns = selects[0].Columns.Select(item => ((ISqlExpression)item.Reference(body)).AsSqlExpression()).ToList();
            var drillDowns = filters.DrillDowns.Zip(columns, (key, alias) => Pair.Create(key, alias.Typed(DrillDownTypes.GetMetadataType(key)))).ToDictionary().AsReadOnly().AsReadOnlyDictionary();
            var properties = filters.Properties.Zip(columns.Skip(filters.DrillDowns.Count), (property, alias) => Pair.Create(property, alias.Typed(dimensions[property].Type))).ToDictionary().AsReadOnly().AsReadOnlyDictionary();
            return Tuple.Create(body, drillDowns, properties);
        }

        public static void ApplyFilter(this ProcessFilterValues filters, SqlSelect select, IReadOnlyDictionary<string, ITypedExpression<ISqlExpression>> dimensions, EDatabaseType databaseType = EDatabaseType.MS_SQL_Server, IFormatProvider formatProvider = null, bool toHaving = false)
        {
            if (filters == null)
                throw new ArgumentNullException(nameof(filters));
            if (select == null)
                throw new ArgumentNullException(nameof(select));
            if (dimensions == null)
                throw new ArgumentNullException(nameof(dimensions));

            // Sets are computed before the view is created, so nothing is built when no filter
            // property matches a dimension.
            var sets = GetSets(filters, dimensions.Keys).ToList();
            if (!sets.Any())
                return;

            var view = filters.CreateView();
            // Predicates from separate sets are ORed. With more than one set the whole OR is
            // wrapped in braces, so it cannot mix with other conditions already on the select.
            var filter = sets.Select(set => BuildFilter(view, set, dimensions, databaseType, formatProvider)).JoinMany(SqlExtensions.OpOr);
            if (sets.Count > 1)
                filter = filter.WithBraces();
            
            select.AddFilter(filter.ToArray(), toHaving);
        }

        private static IEnumerable<ReadOnlyHashSet<string>> GetSets(ProcessFilterValues filters, IEnumerable<string> dimensions)
        {
            if (filters == null)
                throw new ArgumentNullException(nameof(filters));
            
            // Only filter properties that are also dimension keys can be expressed as SQL; if none
            // are, no sets are produced.
            var keys = filters.Properties.Intersect(dimensions).ToList();
            if (!keys.Any())
                return Array.Empty<ReadOnlyHashSet<string>>();

            // Each set is narrowed to the usable properties; sets left empty are dropped and equal
            // ones are merged by PropertiesSetComparer. For example, sets {a,b} and {b,c} with
            // only b usable both narrow to {b} and collapse into one.
            return filters.PropertiesSets.Select(set => new { set, intersect = set.Intersect(keys).ToHashSet().AsReadOnly() })
                          .Where(a => a.intersect.Any())
                          .Select(a => a.intersect)
                          .Distinct<ReadOnlyHashSet<string>>(ProcessFilterValues.PropertiesSetComparer);
        }

        private static IEnumerable<ISqlOperand> BuildFilter(ProcessFilterValues.View filters, ISet<string> set, IReadOnlyDictionary<string, ITypedExpression<ISqlExpression>> dimensions, EDatabaseType databaseType = EDatabaseType.MS_SQL_Server, IFormatProvider formatProvider = null)
        {
            if (filters == null)
                throw new ArgumentNullException(nameof(filters));
            if (set == null)
                throw new ArgumentNullException(nameof(set));
            if (dimensions == null)
                throw new ArgumentNullException(nameof(dimensions));
            // A set with one property becomes a single IN over that property's values, taken from
            // the view.
            if (set.Count == 1)
            {
                var properties = set.First();
                var dimension = dimensions[properties];
                return FilterValue.In(filters.GetProperties(properties))
                                  .ToSqlOperands(dimension.Expression, dimension.Type.Kind, databaseType, formatProvider);
            }
            
            var properties2 = set.ToReadOnlyList();
            var readerProperties = filters.GetProperties(properties2);
            var dimensions2 = properties2.Select(key => dimensions[key]).ToList();
            var orParts = new List<IEnumerable<ISqlOperand>>();
            // Each item holds one row's values, in the same order as properties2, so item[index]
            // pairs with dimensions2[index]. The equalities are ANDed within a row, and the rows
            // are ORed.
            foreach (var item in readerProperties)
            {
                var andParts = new List<ISqlOperand[]>(item.Count);
                for (var index = 0; index < item.Count; index++)
                {
                    var dimension = dimensions2[index];
                    var andPart = FilterValue.Equal(item[index]).ToSqlOperands(dimension, databaseType, formatProvider);
                    andParts.Add(andPart);
                }

                var andExpr = andParts.JoinMany(SqlExtensions.OpAnd);
                orParts.Add(andExpr);
            }

            var orExpr = orParts.JoinMany(SqlExtensions.OpOr);
            // Braces are added only when there are several rows, which keeps the OR grouped inside
            // the outer OR.
            if (orParts.Count > 1)
                orExpr = orExpr.WithBraces();
            return orExpr;
        }
        
        public static ProcessFilterValues WithMaxItemsCount(this ProcessFilterValues filterValues, int maxItemsCount)
        {
            // A null value, or one already within the limit, is returned as the same instance.
            // Otherwise a copy keeps only the first maxItemsCount rows and carries every other
            // field over.
            if (filterValues == null || filterValues.Rows.Count <= maxItemsCount)
                return filterValues;
	        
            return new ProcessFilterValues(filterValues.Key, filterValues.PropertiesSets, filterValues.Properties, filterValues.DrillDowns, filterValues.Rows.Take(maxItemsCount).ToItemCollection(), filterValues.IsSteps);
        }
        
        public static TValue FindValue<TValue>(this IReadOnlyDictionary<ProcessFilterKey, TValue> source, ProcessFilterKey key, TValue @default = default)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            // The exact key is tried first. Only a key that has filters gets a second lookup
            // without them; if both miss, @default is returned.
            if (!source.TryGetValue(key, out var value) && (!key.HasFilters || !source.TryGetValue(key.WithoutFilters(), out value)))
                return @default;
            return value;
        }

        public static TValue FindValue<TValue>(this KeyedItemCollection<ProcessFilterKey, TValue> source, ProcessFilterKey key, TValue @default = default)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            // Same two-step lookup as the dictionary overload, using TryGetItem on the keyed
            // collection.
            if (!source.TryGetItem(key, out var value) && (!key.HasFilters || !source.TryGetItem(key.WithoutFilters(), out value)))
                return @default;
            return value;
        }
	}
}
