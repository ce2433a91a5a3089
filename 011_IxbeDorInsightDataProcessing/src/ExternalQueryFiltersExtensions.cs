/*
 * Decides whether drill-down and process filters from outside a metric query have to be applied as
 * a separate external step, and turns drill-down values into filter values. The checks on
 * ExternalQueryFilters look for any process filter property among the process properties of the
 * given dimensions. The MetricQueries checks combine a test on each individual result with a test
 * on the combined single query. Each per-result test goes through ShouldApplyExternalFilterCommon,
 * and CanApplyJoinFilter decides by metric kind whether a key can take a join filter instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.DBCore;

using JetBrains.Annotations;

namespace IxbeDor.Insight.DataProcessing
{
    [PublicAPI]
    public static class ExternalQueryFiltersExtensions
    {
        [NotNull]
        [PublicAPI]
        internal static bool ShouldApplyDrillDownFilter([CanBeNull]this ExternalQueryFilters filters,
            DrillDownFilterUsage? usage)
        {
            // True only when drill-down values exist and usage is not None; a null usage is not
            // equal to None, so it also gives true.
            return filters?.DrillDownFilterValues != null && usage != DrillDownFilterUsage.None;
        }

        [NotNull]
        [PublicAPI]
        public static bool ShouldApplyProcessFilters([CanBeNull]this ExternalQueryFilters filters,
            [NotNull]DimensionMetadataCollection dimensions, [NotNull]IEnumerable<string> dimensionKeys)
        {
            if (dimensions == null)
            {
                throw new ArgumentNullException(nameof(dimensions));
            }
            if (dimensionKeys == null)
            {
                throw new ArgumentNullException(nameof(dimensionKeys));
            }

            // Keys that have no dimension in the collection are dropped, so an unknown key can
            // never make the result true.
            IEnumerable<DimensionMetadata> metadata = dimensionKeys
                .Select(item => new { key = item, dimension = dimensions.GetItemOrDefault(item) })
                .Where(a => a.dimension != null).Select(a => a.dimension);
            return filters.ShouldApplyProcessFilters(metadata);
        }

        [NotNull]
        [PublicAPI]
        public static bool ShouldApplyProcessFilters([CanBeNull]this ExternalQueryFilters filters,
            [NotNull]IEnumerable<DimensionMetadata> dimensions)
        {
            if (dimensions == null)
            {
                throw new ArgumentNullException(nameof(dimensions));
            }

            // The dimensions are enumerated once here because the inner Any below walks them again
            // for every process filter entry.
            IReadOnlyCollection<DimensionMetadata> dimensionsList = dimensions as IReadOnlyCollection<DimensionMetadata> ?? dimensions.ToList();

            // This null check comes after the argument check, so a null dimensions argument still
            // throws even when filters is null.
            if (filters == null)
            {
                return false;
            }

#pragma warning disable CC0002, CC0004 // Inefficient 'List.Contains()'
            // True when some filter entry's process id equals the ObjectId of a process property
            // on some dimension, and that entry's property list contains the property's name; for
            // example, a filter for process P listing Owner matches a dimension that carries P's
            // Owner property.
            return
                filters.ProcessFilterValues.Any(item => dimensionsList.Any(d => d.ProcessProperties.Any(p => p.ObjectId == item.Key.ProcessId && item.Value.Properties.Contains(p.Name))));
#pragma warning restore CC0002, CC0004
        }

        [NotNull]
        [PublicAPI]
        public static bool IsNullOrEmpty([CanBeNull]this ExternalQueryFilters filters)
        {
            // Since && binds before ||, the filters count as empty when they are null, or when
            // they have neither drill-down values nor any process filter entry.
            return filters == null || filters.DrillDownFilterValues == null && !filters.ProcessFilterValues.Any();
        }

        [NotNull]
        [PublicAPI]
        public static DrillDownFilterValues WithMaxValuesCount([CanBeNull]this DrillDownFilterValues filter, int maxValuesCount)
        {
            // Keeps the first maxValuesCount values in their order; a null filter gives null
            // instead of throwing.
            return filter?.WithValues(filter.Values.Take(maxValuesCount));
        }

        [NotNull]
        [PublicAPI]
        public static FilterValue ToFilterValue([NotNull]this DrillDownFilterValues values)
        {
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            // Include chooses the kind of membership: false gives an exclusion filter over the
            // same values.
            if (!values.Include)
            {
                return FilterValue.NotIn(values.Values);
            }

            return FilterValue.In(values.Values);
        }

        [NotNull]
        [PublicAPI]
        internal static bool CanApplyJoinFilter([NotNull]this MetricResultKey key, [NotNull]ConnectionInformation deploy)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            if (deploy == null)
            {
                throw new ArgumentNullException(nameof(deploy));
            }

            // Saved standard metrics and on-demand process metrics always accept a join filter.
            // Standard on-demand and auto metrics ask the query builder, with the metric cast to a
            // mapping document. Any other kind returns false.
            switch (key.Kind)
            {
                case MetricKind.StandardSaved:
                case MetricKind.ProcessOnDemand:
                    return true;
                case MetricKind.StandardOnDemand:
                case MetricKind.AutoMetric:
                    return OnDemandMetricQueryBuilder.CanApplyJoinFilter((IDBMappingDocument)(object)key.Metric, deploy);
                default:
                    return false;
            }
        }

        [NotNull]
        [PublicAPI]
        internal static bool ShouldApplyExternalDrillDownFilter([NotNull]this MetricQueries queries, [NotNull]string dimension, [NotNull]
            ConnectionInformation deploy)
        {
            if (queries == null)
            {
                throw new ArgumentNullException(nameof(queries));
            }
            // A null or empty dimension name never needs the external drill-down filter.
            if (string.IsNullOrEmpty(dimension))
            {
                return false;
            }

            // True if any single result needs the filter, or if the combined query has external
            // parts, includes the dimension, and its connection cannot be run as one single query
            // against the deploy connection.
            return queries.Results.Any(item => ShouldApplyExternalDrillDownFilter(item.Key, item.Query, deploy, dimension)) ||
                !queries.Query.External.IsEmpty && queries.Query.SingleQueryDimensions.Contains(dimension) &&
                !queries.ConnectionInformation.CanMakeSingleQuery(deploy);
        }

        [NotNull]
        [PublicAPI]
        private static bool ShouldApplyExternalDrillDownFilter([NotNull]MetricResultKey key, [NotNull]MetricQuery query,
            [NotNull]ConnectionInformation deploy, [NotNull]string dimension)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            // The dimension has to be both in the key and in the query's dimension map before the
            // internal and join checks are considered.
            return key.Dimensions.Contains(dimension) && query.Dimensions.ContainsKey(dimension) &&
                ShouldApplyExternalFilterCommon(key, deploy);
        }

        [NotNull]
        [PublicAPI]
        internal static bool ShouldApplyExternalProcessFilter([NotNull]this MetricQueries queries, ObjectId processId,
            [NotNull]IReadOnlyCollection<string> properties, [NotNull]Project project)
        {
            if (queries == null)
            {
                throw new ArgumentNullException(nameof(queries));
            }
            // With no properties there is nothing to match, so this returns false before the
            // project's deploy connection is read.
            if (!properties.Any())
            {
                return false;
            }
            ConnectionInformation deploy = project.DeployConnection.ConnectionInfo;

            // Turned into a set so that the per-result checks can use Overlaps.
            var propertiesSet = properties.ToHashSet();

            // The per-result check comes first. Otherwise the combined query needs external parts
            // and a dimension that carries one of the process's properties. It also needs either
            // the SQL Server case or a connection that cannot make a single query.
            return queries.Results.Any(item => ShouldApplyExternalProcessFilter(item.Key, processId, propertiesSet, item.Query, deploy)) ||
                !queries.Query.External.IsEmpty && ShouldApplyExternalProcessFilter(queries.Query.SingleQueryMetadata,
                    queries.Query.SingleQueryDimensions, processId, propertiesSet) &&
                (ShouldApplyExternalProcessFilter(queries.Query, queries.ConnectionInformation, project) ||
                    !queries.ConnectionInformation.CanMakeSingleQuery(deploy));
        }

        [NotNull]
        [PublicAPI]
        private static bool ShouldApplyExternalProcessFilter([NotNull]MetricMultiQuery query, [NotNull]ConnectionInformation connection,
            [NotNull]Project project)
        {
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            ConnectionInformation deploy = project.DeployConnection.ConnectionInfo;

            // Only MS SQL Server connections qualify, and only when some result's metric, looked
            // up in the project by ObjectId, is a mapping document that cannot take a join filter;
            // metrics of other types are skipped by OfType.
            return connection.DatabaseType == EDatabaseType.MS_SQL_Server &&
                query.Results.Select(item => project.Metrics[item.Key.ObjectId]).OfType<IDBMappingDocument>()
                    .Any(item => !OnDemandMetricQueryBuilder.CanApplyJoinFilter(item, deploy));
        }

        [NotNull]
        [PublicAPI]
        private static bool ShouldApplyExternalProcessFilter([NotNull]MetricResultKey key, ObjectId processId,
            [NotNull]ISet<string> properties, [NotNull]MetricQuery query, [NotNull]ConnectionInformation deploy)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            // Both conditions must hold: the metric needs external filtering, and one of its
            // dimensions carries a matching property of the process.
            return ShouldApplyExternalFilterCommon(key, deploy) &&
                ShouldApplyExternalProcessFilter(key.ObjectMetadata, key.Dimensions, processId, properties, query);
        }

        [NotNull]
        [PublicAPI]
        private static bool ShouldApplyExternalProcessFilter([NotNull]ObjectMetadata metadata, [NotNull]IEnumerable<string> dimensions,
            ObjectId processId, [NotNull]ISet<string> properties, [CanBeNull]MetricQuery query = null)
        {
            if (metadata == null)
            {
                throw new ArgumentNullException(nameof(metadata));
            }
            if (dimensions == null)
            {
                throw new ArgumentNullException(nameof(dimensions));
            }
            if (properties == null)
            {
                throw new ArgumentNullException(nameof(properties));
            }

            // When a query is given, only dimensions present in that query count; with no query,
            // every given dimension is searched. Each dimension adds the names of its process
            // properties that belong to processId.
            IEnumerable<string> queryProperties = dimensions.Where(item => query == null || query.Dimensions.ContainsKey(item))
                .SelectMany(item => metadata.Dimensions[item].ProcessProperties, (item, processProperty) => new { item, processProperty })
                .Where(a => a.processProperty.ObjectId == processId).Select(a => a.processProperty.Name);

            // One shared name is enough for Overlaps to return true.
            return properties.Overlaps(queryProperties);
        }

        [NotNull]
        [PublicAPI]
        private static bool ShouldApplyExternalFilterCommon([NotNull]MetricResultKey key, [NotNull]ConnectionInformation deploy)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            // Needed when the metric is not internal to the deploy connection, or when it is
            // internal but cannot take a join filter.
            return !key.Metric.IsInternal(deploy) || !key.CanApplyJoinFilter(deploy);
        }
    }
}
