/*
 * Turns the rows of an IDataReader produced for a ProcessQuery into process items built by a
 * factory the caller supplies. ReadRows walks the reader lazily, and ReadRow copies each record
 * into a ProcessQueryRow: its instance id, typed property and attribute values, translation
 * strings and optional total count, using column indexes held by the query. When the query has no
 * TotalCount column, Read maps these rows lazily. Otherwise it wraps them in PagedEnumerable,
 * which drains the reader once on first use and caches both the items and the total count.
 * ReadInstances and ReadSteps are shorthands for Read with the instance and step factories.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Data;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    /// <summary>
    /// Contains extension methods related to <see cref="ProcessQuery">process queries</see>.
    /// </summary>
    public static class ProcessQueryExtensions
    {
        /// <summary>
        /// Reads the specified <paramref name="reader">data reader</paramref> to retrieve instances and sets the <see cref="ProcessQuery.TotalCount"/> property
        /// if a corresponding expression was successfully parsed.
        /// </summary>
        /// <param name="query">The process query.</param>
        /// <param name="reader">The reader.</param>
        /// <returns>An enumerable containing retrieved data.</returns>
        [SuppressMessage("IxbeDor", "AS0406:LeftContinuousPattern", Justification = "The method was incorrectly formatted and will be formatted later.")]
        [SuppressMessage("IxbeDor", "AS0408:InvalidBraceStyle", Justification = "The method was incorrectly formatted and will be formatted later.")]
        [SuppressMessage("IxbeDor", "AS0409:TruePatternMatching", Justification = "The method was incorrectly formatted and will be formatted later.")]
        [DebuggerStepThrough()]
        public static IPagedEnumerable<ProcessInstanceItem> ReadInstances(this ProcessQuery query, IDataReader reader) {
            // Delegates to Read with the instance factory, so the same argument checks and
            // pagination rules apply.
            return query.Read(reader, ProcessInstanceItem.Factory);
        }
        /// <summary>
        /// Reads the specified <paramref name="reader">data reader</paramref> to retrieve steps and sets the <see cref="ProcessQuery.TotalCount"/> property
        /// if a corresponding expression was successfully parsed.
        /// </summary>
        /// <param name="query">The process query.</param>
        /// <param name="reader">The reader.</param>
        /// <returns>An enumerable containing retrieved data.</returns>
        [SuppressMessage("IxbeDor", "AS0406:LeftContinuousPattern", Justification = "The method was incorrectly formatted and will be formatted later.")]
        [SuppressMessage("IxbeDor", "AS0408:InvalidBraceStyle", Justification = "The method was incorrectly formatted and will be formatted later.")]
        [SuppressMessage("IxbeDor", "AS0409:TruePatternMatching", Justification = "The method was incorrectly formatted and will be formatted later.")]
        [DebuggerStepThrough()]
        public static IPagedEnumerable<ProcessStepItem> ReadSteps(this ProcessQuery query, IDataReader reader) {
            // Same as ReadInstances but with the step factory, so only the item type differs.
            return query.Read(reader, ProcessStepItem.Factory);
        }
        /// <summary>
        /// Reads the specified <paramref name="reader">data reader</paramref> to retrieve items and sets the <see cref="ProcessQuery.TotalCount"/> property
        /// if a corresponding expression was successfully parsed.
        /// </summary>
        /// <typeparam name="T">The process item type.</typeparam>
        /// <param name="query">The process query.</param>
        /// <param name="reader">The reader.</param>
        /// <param name="factory">The delegate that returns process item of the specified type.</param>
        /// <returns>
        /// An enumerable containing retrieved data.
        /// <para>
        /// The enumerable is paginated if the TotalCount property of the process query is not <see langword="null"/>.  In this case, data is retrieved 
        /// only when the <see cref="IPagedEnumerable{T}.TotalCount"/> or the enumerable is iterated over.  If the TotalCount expression was not 
        /// parsed successfully, the enumerable will not be paginated.
        /// </para>
        /// </returns>
        public static IPagedEnumerable<T> Read<T>(this ProcessQuery query, IDataReader reader, ProcessItem.Factory<T> factory) {
            if (query == null) { throw new ArgumentNullException(nameof(query)); }
            if (reader == null) { throw new ArgumentNullException(nameof(reader)); }
            if (factory == null) { throw new ArgumentNullException(nameof(factory)); }

            // ReadRows is an iterator, so nothing is read here. The reader is only advanced when
            // the result is enumerated or, in the paged case, when TotalCount is first read, so it
            // must still be open at that point.
            var rows = reader.ReadRows(query);

            if (query.TotalCount == null) {
                // Without a TotalCount column, items are built one at a time as the caller
                // iterates, and nothing is cached.
                return rows.Select(item => item.ToProcessItem(factory)).AsPaged();
            }
            else {
                // With a TotalCount column, the rows go to PagedEnumerable, which reads them all
                // at once and keeps them, so TotalCount and iteration can be used in either order
                // and repeatedly.
                return new PagedEnumerable<T>(rows, factory);
            }
        }

        /// <summary>
        /// Builds one row from the reader's current record. Every column position comes from the
        /// query or from the metadata maps of (column index, metadata type), so the record must
        /// match the column layout the query describes.
        /// </summary>
        [SuppressMessage("IxbeDor", "AS0105:ReturnStatementNearbyCode", Justification = "The method was incorrectly formatted and will be formatted later.")]
        [SuppressMessage("IxbeDor", "AS0130:HiddenNegation", Justification = "The method was incorrectly formatted and will be formatted later.")]
        [SuppressMessage("IxbeDor", "AS0211:ElseStatementBraces", Justification = "The method was incorrectly formatted and will be formatted later.")]
        [SuppressMessage("IxbeDor", "AS0406:LeftContinuousPattern", Justification = "The method was incorrectly formatted and will be formatted later.")]
        [SuppressMessage("IxbeDor", "AS0408:InvalidBraceStyle", Justification = "The method was incorrectly formatted and will be formatted later.")]
        private static ProcessQueryRow ReadRow(this IDataRecord record, ProcessQuery query, IDictionary<string, Tuple<int, MetadataType>> propertiesMetadata, IDictionary<string, Tuple<int, MetadataType>> attributesMetadata) {
            if (record == null) { throw new ArgumentNullException(nameof(record)); }
            if (query == null) { throw new ArgumentNullException(nameof(query)); }
            if (propertiesMetadata == null) { throw new ArgumentNullException(nameof(propertiesMetadata)); }
            if (attributesMetadata == null) { throw new ArgumentNullException(nameof(attributesMetadata)); }

            // The instance id is read for every row as a Guid at the column index the query holds
            // for it.
            var instanceId = record.GetTypedGuid(query.InstanceId.Index);

            var properties = new Dictionary<string, object>(propertiesMetadata.Count);

            // Each property value is read at its column index and converted according to the Kind
            // of its metadata type; attributes below follow the same pattern.
            foreach (var item in propertiesMetadata) {
                var value = record.GetTypedNullableValue(item.Value.Item1, item.Value.Item2.Kind);

                properties.Add(item.Key, value);
            }
            var attributes = new Dictionary<string, object>(attributesMetadata.Count);

            foreach (var item in attributesMetadata) {
                var value = record.GetTypedNullableValue(item.Value.Item1, item.Value.Item2.Kind);

                attributes.Add(item.Key, value);
            }
            // Translations carry no metadata type and are always read as nullable strings at their
            // column index.
            var translations = new Dictionary<string, object>(query.Translations.Count);

            foreach (var item in query.Translations) {
                var value = record.GetTypedNullableString(item.Value.Index);

                translations.Add(item.Key, value);
            }
            // The total count column is read only when the query defines one; otherwise the row
            // carries null.
            var totalCount = (query.TotalCount == null) ? default(int?) : record.GetTypedInt(query.TotalCount.Index);

            return new ProcessQueryRow(instanceId, properties, attributes, translations, totalCount);
        }
        /// <summary>
        /// Resolves the metadata type of each property and attribute once, then yields one
        /// ProcessQueryRow per successful reader.Read(). Because this is an iterator, the reader
        /// check and these lookups run only when enumeration begins.
        /// </summary>
        private static IEnumerable<ProcessQueryRow> ReadRows(this IDataReader reader, ProcessQuery query) {
            if (reader == null) {
                throw new ArgumentNullException(nameof(reader));
            }
            // Property types come from the query's own dimension metadata, so every selected
            // property key must exist there.
            var propertieswithMetadata = query.Properties.Select(item => Pair.Create(item.Key, Tuple.Create(item.Value.Index, query.Metadata.Dimensions[item.Key].Type)));
            var properties = propertieswithMetadata.ToDictionary();
            // Attribute types come from the static known-attribute table rather than the query, so
            // every selected attribute key must be one of those known attributes.
            var attributesWithMetadata = query.Attributes.Select(item => Pair.Create(item.Key, Tuple.Create(item.Value.Index, ProcessMetadata.KnownAttributes[item.Key].Type)));
            var attributes = attributesWithMetadata.ToDictionary();

            // Rows are yielded as they are read, so a caller that stops early leaves the rest of
            // the reader unread.
            while (reader.Read()) {
                var row = reader.ReadRow(query, properties, attributes);

                yield return row;
            }
        }

        /// <summary>
        /// Used only for queries with a TotalCount column. The rows are drained on the first access
        /// to TotalCount or GetEnumerator, and they are not read again once IsPaginated is set.
        /// </summary>
        private sealed class PagedEnumerable<T> : IPagedEnumerable<T>
        {
            public PagedEnumerable(IEnumerable<ProcessQueryRow> rows, ProcessItem.Factory<T> factory) {
                if (rows == null) { throw new ArgumentNullException(nameof(rows)); }
                if (factory == null) { throw new ArgumentNullException(nameof(factory)); }

                Rows = rows;
                Factory = factory;
                IsPaginated = false;
            }

            private IEnumerable<ProcessQueryRow> Rows { get; set; }
            private ProcessItem.Factory<T> Factory { get; set; }
            /// <summary>
            /// Set to true only by Paginate; from then on, TotalCountCore and Items hold the cached
            /// results.
            /// </summary>
            private bool IsPaginated { get; set; }
            private int? TotalCountCore { get; set; }
            private ReadOnlyCollection<T> Items { get; set; }

            [SuppressMessage("IxbeDor", "AS0105:ReturnStatementNearbyCode", Justification = "The method was incorrectly formatted and will be formatted later.")]
            [SuppressMessage("IxbeDor", "AS0130:HiddenNegation", Justification = "The method was incorrectly formatted and will be formatted later.")]
            [SuppressMessage("IxbeDor", "AS0211:ElseStatementBraces", Justification = "The method was incorrectly formatted and will be formatted later.")]
            [SuppressMessage("IxbeDor", "AS0406:LeftContinuousPattern", Justification = "The method was incorrectly formatted and will be formatted later.")]
            [SuppressMessage("IxbeDor", "AS0408:InvalidBraceStyle", Justification = "The method was incorrectly formatted and will be formatted later.")]
            private void Paginate() {
                var items = new List<T>();
                // The count starts at 0, so an empty result gives TotalCount 0 rather than null.
                int? totalCount = 0;

                try {
                    foreach (var row in Rows) {
                        // Each row overwrites the count, so the last row's value wins. For three
                        // rows each carrying 42, TotalCount is 42 while Items holds three entries.
                        totalCount = row.TotalCount;

                        var item = row.ToProcessItem(Factory);

                        items.Add(item);
                    }
                }
                finally {
                    // These assignments sit in finally, so an exception while reading or building
                    // an item still caches the items read so far and marks the sequence as
                    // paginated. The exception still reaches the caller, and later calls return
                    // that partial result without reading again.
                    TotalCountCore = totalCount;
                    Items = items.AsReadOnly();
                    IsPaginated = true;
                }
            }

            public int? TotalCount {
                get {
                    // Either entry point triggers the one-time read, so calling TotalCount and
                    // then iterating, or the reverse, reads the reader only once.
                    if (!IsPaginated) { Paginate(); }

                    return TotalCountCore;
                }
            }

            ///<inheritdoc/>
            [SuppressMessage("IxbeDor", "AS0130:HiddenNegation", Justification = "The method was incorrectly formatted and will be formatted later.")]
            [SuppressMessage("IxbeDor", "AS0406:LeftContinuousPattern", Justification = "The method was incorrectly formatted and will be formatted later.")]
            [SuppressMessage("IxbeDor", "AS0408:InvalidBraceStyle", Justification = "The method was incorrectly formatted and will be formatted later.")]
            [SuppressMessage("IxbeDor", "AS0421:InnerMemberAccess", Justification = "The method was incorrectly formatted and will be formatted later.")]
            public IEnumerator<T> GetEnumerator() {
                if (!IsPaginated) { Paginate(); }

                return Items.GetEnumerator();
            }
            [SuppressMessage("IxbeDor", "AS0105:ReturnStatementNearbyCode", Justification = "The method was incorrectly formatted and will be formatted later.")]
            IEnumerator IEnumerable.GetEnumerator() {
                // The non-generic enumerator defers to the generic one, so it shares the same
                // one-time read and cached items.
                return this.GetEnumerator();
            }
        }
        /// <summary>
        /// Holds one record's values independently of the reader, so they remain valid after
        /// reader.Read() moves on to the next record.
        /// </summary>
        private sealed class ProcessQueryRow
        {
            public ProcessQueryRow(Guid instanceId, IDictionary<string, object> properties = null, IDictionary<string, object> attributes = null, IDictionary<string, object> translations = null, int? totalCount = null) {
                InstanceId = instanceId;
                // ReadOnlyDictionary wraps the given dictionary without copying it and requires it
                // to be non-null; ReadRow always passes freshly built dictionaries.
                Properties = new ReadOnlyDictionary<string, object>(properties);
                Attributes = new ReadOnlyDictionary<string, object>(attributes);
                Translations = new ReadOnlyDictionary<string, object>(translations);
                TotalCount = totalCount;
            }

            public Guid InstanceId { get; private set; }
            public ReadOnlyDictionary<string, object> Properties { get; private set; }
            public ReadOnlyDictionary<string, object> Attributes { get; private set; }
            public ReadOnlyDictionary<string, object> Translations { get; private set; }
            public int? TotalCount { get; private set; }

            [SuppressMessage("IxbeDor", "AS0105:ReturnStatementNearbyCode", Justification = "The method was incorrectly formatted and will be formatted later.")]
            public T ToProcessItem<T>(ProcessItem.Factory<T> factory) {
                if (factory == null) { throw new ArgumentNullException(nameof(factory)); }

                // The factory receives the read-only views and the instance id, so it alone
                // decides how the raw column values become a typed item.
                return factory(InstanceId, Properties, Attributes, Translations);
            }
        }
    }
}
