/*
 * Extension methods that turn a login's settings map into per-user filter values and apply them to
 * dimensions and records. GetUserFilters builds the value set from the map, with each key taken
 * from an entry's Id and Name. FindUserFilterKey and FindUserFilter look up an entry by id or
 * name, falling back when no exact match exists. GetFilterValues and GetSqlOperands turn the
 * matched entries into IN-style filter values and SQL operands joined with And.
 * NoRecordDataForUser works on the raw map through FindFilterId to decide whether a filter leaves
 * the user with no allowed values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using IxbeDor.Insight.Common;
using static IxbeDor.Insight.Common.Extensions;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using JetBrains.Annotations;

namespace IxbeDor.Insight.DataProcessing
{
    public static class UserFiltersExtensions
    {
        /// <summary>
        /// Shared projection behind the public GetUserFilters. Null selectors throw, while a null
        /// settings object or null Map returns defaultResult instead of calling resultSelector.
        /// </summary>
        private static TResult GetUserFilters<TKey, TValue, TResult>(this LoginDataMap settings, [NotNull] Func<InsightObject, TKey> keySelector,
            [NotNull] Func<IReadOnlyList<string>, TValue> valueSelector, [NotNull] Func<IEnumerable<KeyValuePair<TKey, TValue>>, TResult> resultSelector,
            TResult defaultResult = default)
        {
            if (keySelector == null)
            {
                throw new ArgumentNullException(nameof(keySelector));
            }

            if (valueSelector == null)
            {
                throw new ArgumentNullException(nameof(valueSelector));
            }

            if (settings == null || settings.Map == null)
            {
                return defaultResult;
            }

            // The two named entries are dropped, so they never become user filters. The query is
            // lazy, so keySelector and valueSelector run only when resultSelector enumerates it.
            var items = settings.Map.Where(item => item.Key.Name != "FinancialYearStart" && item.Key.Name != "ClientTimeShift")
                .Select(item => new { item, key = keySelector(item.Key) }).Select(a => new { a, value = valueSelector(a.item.Value) })
                .Select(a => Pair.Create(a.a.key, a.value));
            return resultSelector(items);
        }

        /// <summary>
        /// A null settings object or map yields a new empty UserFilterValues rather than null. Each
        /// value list becomes an item hash set, so duplicate strings in one filter collapse.
        /// </summary>
        public static UserFilterValues GetUserFilters(this LoginDataMap settings)
        {
            return settings.GetUserFilters(item => new UserFilterKey(item.Id, item.Name), items => items.ToItemHashSet(),
                items =>
                {
                    var result = new UserFilterValues();
                    result.Add(items);
                    return result;
                }, new UserFilterValues());
        }

        [CanBeNull]
        public static TValue FindUserFilter<TValue>(
            [NotNull] this IReadOnlyDictionary<UserFilterKey, TValue> filters,
            UserFilterKey key,
            TValue defaultValue = default)
        {
            if (filters == null)
            {
                throw new ArgumentNullException(nameof(filters));
            }

            var filterKey = FindUserFilterKey(filters, key);
            // A missing key and a key whose stored value is null both give defaultValue, so
            // callers cannot tell them apart.
            return filterKey != null && filters.TryGetValue(filterKey.Value, out var value) && value != null ? value : defaultValue;
        }

        [CanBeNull]
        public static UserFilterKey? FindUserFilterKey<TValue>([NotNull] this IReadOnlyDictionary<UserFilterKey, TValue> filters, Guid id,
            [CanBeNull] string name = null)
        {
            // Builds a key from the id and an optional name and then uses the shared fallback
            // lookup, so a null name still finds an entry with the same Id.
            var key = new UserFilterKey(id, name);
            return filters.FindUserFilterKey(key);
        }

        [CanBeNull]
        public static UserFilterKey? FindUserFilterKey<TValue>([NotNull] this IReadOnlyDictionary<UserFilterKey, TValue> filters,
            [NotNull] MetadataReference filter)
        {
            // Only the filter reference's Id and Name take part in the lookup.
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            var key = new UserFilterKey(filter.Id, filter.Name);
            return filters.FindUserFilterKey(key);
        }

        [CanBeNull]
        public static UserFilterKey? FindUserFilterKey<TValue>([NotNull] this IReadOnlyDictionary<UserFilterKey, TValue> filters, UserFilterKey key)
        {
            if (filters == null)
            {
                throw new ArgumentNullException(nameof(filters));
            }

            // An exact lookup is tried only when a name is given, because a key without a name
            // cannot equal a stored key that has one.
            if (!string.IsNullOrEmpty(key.Name) && filters.ContainsKey(key))
            {
                return key;
            }

            // The Id match wins over the Name match, and both take the first hit in dictionary
            // order. For example, a key (B, "Region") with no entry for B resolves to a stored (A,
            // "Region"), while a key (A, null) resolves to (A, "Region").
            var idMatch = filters.Where(item => item.Key.Id == key.Id).Select(item => (UserFilterKey?) item.Key);
            var nameMatch = !string.IsNullOrEmpty(key.Name) ? filters.Where(item => item.Key.Name == key.Name).Select(item => (UserFilterKey?) item.Key) : Enumerable.Empty<UserFilterKey?>();
            return idMatch.FirstOrDefault() ?? nameMatch.FirstOrDefault(); // "name" check is only needed for "old" reports that may contain the same Id for different Filters
        }

        public static bool HasEmptyUserFilters<TValue>(
            [NotNull] this IReadOnlyDictionary<UserFilterKey, TValue> filters,
            [NotNull] IEnumerable<DimensionMetadata> dimensions)
            where TValue : IReadOnlyCollection<string>
        {
            if (filters == null)
            {
                throw new ArgumentNullException(nameof(filters));
            }

            if (dimensions == null)
            {
                throw new ArgumentNullException(nameof(dimensions));
            }

            // True when any dimension with a Filter resolves to an entry whose collection is
            // non-null but empty. Dimensions without a filter, unresolved keys and null
            // collections are ignored, so an empty dictionary gives false.
            return dimensions
                .Where(item => item.Filter != null)
                .Select(item => new { item, key = filters.FindUserFilterKey(item.Filter) })
                .Where(a => a.key != null && filters.ContainsKey(a.key.Value))
                .Select(a => new { a, value = filters[a.key.Value] }).Where(a => a.value != null && a.value.Any() == false)
                .Select(a => 1).Any();
        }

        [ItemCanBeNull]
        public static IEnumerable<ISqlOperand> GetSqlOperands<TValue>(
            [NotNull] this IReadOnlyDictionary<UserFilterKey, TValue> filters,
            [NotNull] IEnumerable<DimensionMetadata> dimensions,
            [NotNull] Func<DimensionMetadata, ISqlExpression> operands,
            EDatabaseType databaseType = EDatabaseType.Unknown_Database,
            IFormatProvider format = null)
            where TValue : IEnumerable<string>
        {
            if (filters == null)
            {
                throw new ArgumentNullException(nameof(filters));
            }

            if (dimensions == null)
            {
                throw new ArgumentNullException(nameof(dimensions));
            }

            if (operands == null)
            {
                throw new ArgumentNullException(nameof(operands));
            }

            // Each dimension that has a user filter yields one operand built by the operands
            // callback, and the dimension's type kind guides how the values are rendered. The
            // result is lazy, so the callback runs only when the caller enumerates it.
            return filters.GetFilterValues(dimensions, databaseType, format)
                .Select(item => new { item, operand = operands(item.Key) })
                .Select(a => a.item.Value.ToSqlOperands(a.operand, a.item.Key.Type.Kind, databaseType, format))
                .JoinMany(SqlOperator.And);
        }

        [ItemCanBeNull]
        public static IEnumerable<KeyValuePair<DimensionMetadata, FilterValue>> GetFilterValues<TValue>
        (
            [NotNull] this IReadOnlyDictionary<UserFilterKey, TValue> filters,
            [NotNull] IEnumerable<DimensionMetadata> dimensions,
            EDatabaseType databaseType = EDatabaseType.Unknown_Database,
            IFormatProvider format = null
        )
            where TValue : IEnumerable<string>
        {
            if (filters == null)
            {
                throw new ArgumentNullException(nameof(filters));
            }

            if (dimensions == null)
            {
                throw new ArgumentNullException(nameof(dimensions));
            }

            // The key is resolved twice: once here to drop dimensions without a match, and again
            // inside FindUserFilter to fetch the value. Null values are skipped.
            return dimensions
                .Where(item => item.Filter != null)
                .Select(item => new { item, key = filters.FindUserFilterKey(item.Filter) })
                .Where(a => a.key != null)
                .Select(a => new { a, value = filters.FindUserFilter(a.key.Value) }).Where(a => a.value != null)
                .Select(a => new { a, values = a.value.Select(value => ValueConverter.ConvertValue(value, a.a.item.Type.Kind, format)) })
                .Select(a => Pair.Create(a.a.a.item, FilterValue.In(a.values)));
        }

        public static bool NoRecordDataForUser(this LoginDataMap settings, Project project, ReaderParameters parameters)
        {
            /*-------------------------------------------*\
              In absence of explicitly defined data filters 
              for a user we are:
                 - looking at the first filter in the query
                 - taking values from the data filter in
                   the project that first filter references
              If all the above conditions are met, we'll make 
              another checks to determine whether given 
              user has a right to see the results
            \*-------------------------------------------*/

            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // Series are preferred over drill-downs. When both are empty there is nothing to
            // check, and the user is treated as having data.
            var firstSeries = (ReaderColumn) parameters.Series.FirstOrDefault() ?? parameters.DrillDowns.FirstOrDefault();
            if (firstSeries == null)
            {
                return false;
            }

            // For every result column that has a translation table, each table item that carries a
            // Filter is matched against the user's map, and the values stored for it are
            // collected.
            var translationFilters = parameters.Results.Where(item => item.HasTranslationTable()).Select(item => new {item, tt = project.TranslationTables[item.Translation.ObjectId]})
                .SelectMany(a => a.tt.Items, (a, field) => new {a, field})
                .Where(a => a.field.Filter != null)
                .Select(a => new {a, filterId = settings.Map.FindFilterId(a.field.Filter.Id, a.field.Filter.Name)})
                .Where(a => a.filterId != null)
                .Select(a => new {a, values = settings.GetValues(a.filterId.Value)})
                .Select(a => Pair.Create(a.a.a.field.Filter.Id, a.values));

            // When the first series is an aggregation over a translation table, the record's own
            // fields are not checked. Otherwise the items of the record the first series points to
            // are matched in the same way as the translation items.
            var fieldFilters = firstSeries is ColumnAggregation aggregation && aggregation.IsTranslationTable() ? Enumerable.Empty<KeyValuePair<Guid, List<string>>>() : project.Records[firstSeries.ObjectId].Items
                .Where(item => item.Filter != null)
                .Select(item => new {item, filterId = settings.Map.FindFilterId(item.Filter.Id, item.Filter.Name)})
                .Where(a => a.filterId != null)
                .Select(a => new {a, values = settings.GetValues(a.filterId.Value)})
                .Select(a => Pair.Create(a.a.item.Filter.Id, a.values));

            // The list is built once so that Count and Any do not re-run the lookups.
            var filters = translationFilters.Concat(fieldFilters).ToList();
            if (filters.Count > 0)
            {
                // A matched filter with zero values means the user has a filter but no permitted
                // values, so no records can be shown. When nothing matched, the result is false.
                return filters.Any(r => r.Value.Count == 0);
            }

            return false;
        }

        [CanBeNull]
        private static Guid? FindFilterId([NotNull] this IDictionary<Filter, List<string>> source, Guid id, string name)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // The dictionary is probed with a Filter that carries only the id, and the
            // dictionary's comparer for Filter decides whether this is a hit.
            var key = new Filter {Id = id};
            if (source.ContainsKey(key))
            {
                return id;
            }

            // A null or empty name gives null. Otherwise the id of the first entry with the same
            // Name is returned, which can differ from the requested id.
            return string.IsNullOrEmpty(name) ? null : source.Where(item => item.Key.Name == name).Select(item => (Guid?) item.Key.Id).FirstOrDefault();
        }
    }
}
