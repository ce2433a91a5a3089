/*
 * Base for sources that build an external query for one metric result key and decide whether
 * outside filters have to be applied to it. ShouldApply and EffectiveFilters both drop the filters
 * when the key can take a join filter on the reader's connection. Otherwise EffectiveFilters keeps
 * only the drill-down or process part that matters to the key. The shared Empty instance never
 * applies and builds no query, and IsEmpty recognizes it by its type.
 */
using JetBrains.Annotations;

namespace IxbeDor.Insight.DataProcessing
{
    [PublicAPI]
    internal abstract class ExternalQuerySource
    {
        private sealed class EmptyExternalQuerySource : ExternalQuerySource
        {
            /// <summary>
            /// Passes a null key and null parameters, so the overrides below must not read Key or
            /// Parameters.
            /// </summary>
            public EmptyExternalQuerySource() : base(null, null)
            {
            }

            public override bool ShouldApply(ExternalQueryFilters filters = null)
            {
                return false;
            }

            public override ExternalQuery BuildQuery(ExternalQueryFilters filters = null)
            {
                return null;
            }
        }

        protected ExternalQuerySource(MetricResultKey key, ReaderParameters parameters)
        {
            Key = key;
            Parameters = parameters;
        }

        [NotNull]
        [PublicAPI]
        public static ExternalQuerySource Empty { get; } = new EmptyExternalQuerySource();

        [PublicAPI]
        public bool IsEmpty => this is EmptyExternalQuerySource;

        [NotNull]
        [PublicAPI]
        public MetricResultKey Key { get; }

        [NotNull]
        protected ReaderParameters Parameters { get; }

        [NotNull]
        [PublicAPI]
        public abstract ExternalQuery BuildQuery([CanBeNull] ExternalQueryFilters filters = null);

        [PublicAPI]
        public virtual bool IsDirectQuery([CanBeNull] ExternalQueryFilters filters = null)
        {
            return false;
        }

        [NotNull]
        [PublicAPI]
        public virtual bool ShouldApply([CanBeNull] ExternalQueryFilters filters = null)
        {
            // A direct query always applies. Otherwise a relevant process or drill-down filter
            // must exist, and the key must be unable to take a join filter on this connection.
            return IsDirectQuery(filters) || (filters.ShouldApplyProcessFilters(Key.ObjectMetadata.Dimensions, Key.Dimensions) ||
                    filters.ShouldApplyDrillDownFilter(Key.DrillDownFilterUsage)) &&
                !Key.CanApplyJoinFilter(Parameters.ConnectionInformation);
        }

        [NotNull]
        [PublicAPI]
        public ExternalQueryFilters EffectiveFilters([CanBeNull] ExternalQueryFilters filters)
        {
            // A key that can take a join filter handles the filters inside its own query, so
            // nothing external is returned; null or empty filters also give null.
            if (Key.CanApplyJoinFilter(Parameters.ConnectionInformation) || filters.IsNullOrEmpty())
            {
                return null;
            }

            bool shouldApplyDrillDownFilter = filters.ShouldApplyDrillDownFilter(Key.DrillDownFilterUsage);
            bool shouldApplyProcessFilters = filters.ShouldApplyProcessFilters(Key.ObjectMetadata.Dimensions, Key.Dimensions);

            if (!shouldApplyProcessFilters && !shouldApplyDrillDownFilter)
            {
                return null;
            }

            if (shouldApplyProcessFilters && shouldApplyDrillDownFilter)
            {
                // When both parts are relevant, the original filters object is returned unchanged.
                return filters;
            }

            if (shouldApplyProcessFilters)
            {
                // With only process filters relevant, the drill-down part is dropped.
                return new ExternalQueryFilters(null, filters.ProcessFilterValues);
            }

            // With only the drill-down relevant, the process part is dropped and the drill-down
            // values are re-tagged with the key's usage.
            return new ExternalQueryFilters(filters.DrillDownFilterValues.WithUsage(Key.DrillDownFilterUsage), null);
        }
    }
}
