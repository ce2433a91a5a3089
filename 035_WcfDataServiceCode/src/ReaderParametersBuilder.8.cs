/*
 * Trims reader request parameters to match the documents they read. User filters are kept when the
 * filtering visitor returns their id and name for those documents. A requested locale is cleared
 * when no document has a localizable translation table. Both parameter types share the static
 * filter routine and get their documents from GetDocuments with the builder's Project.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.Common.Validation;
using IxbeDor.Insight.DataDefs.Attributes;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Filters;
using IxbeDor.Insight.DataDefs.Components.Map;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Filters;
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.StateEngine;

namespace WcfDataService.Code
{
    internal sealed partial class ReaderParametersBuilder
    {
        /// <summary>
        /// Maps each time interval's ToString text to the interval itself, so a drill-down key
        /// given as text can be resolved to its enum value.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, ETimeInterval> TimeDrillDowns = DictionaryExtensions.AsReadOnly((from item in DrillDownKey.TimeIntervals
            select item).ToDictionary(item => item.ToString()));

        public static
            ReadOnlyDictionary<Tuple<Guid, string>, HashSet<string>>
            FilterUserFilters(ReadOnlyDictionary<Tuple<Guid, string>, HashSet<string>> filters
                              , IEnumerable<IDimensionItemsHolder> documents
        )
        {
            if (filters == null)
                throw new ArgumentNullException("filters");
            // An empty dictionary is returned as the same instance, and the visitor is not run.
            if (!filters.Any())
                return filters;
            // Each (Guid, name) tuple is rewrapped as a UserFilterKey, which is what the filtering
            // visitor takes.
            var keys = from item in filters.Keys
                       select new UserFilterKey(item.Item1, item.Item2);
            // Surviving keys are turned back into tuples and used to look up their original value
            // sets. A key that was not in the input would make the indexer throw.
            var result = from key in FilterUserFiltersVisitor.Filter(documents, keys)
                         let tuple = Tuple.Create(key.Id, key.Name)
                         let values = filters[tuple]
                         select Pair.Create(tuple, values);

            return result.ToDictionary().AsReadOnly();
        }

        private void FilterUserFilters(ReaderParameters parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException("parameters");
            // Skips the document lookup entirely when no user filters were requested.
            if (!parameters.UserFilters.Any())
                return;

            var documents = GetDocuments(Project, parameters);
            // Replaces the filters with a new read-only dictionary; the original collection is not
            // changed.
            parameters.UserFilters = FilterUserFilters(parameters.UserFilters, documents);
        }

        private void FilterUserFilters(ProcessReaderParameters parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException("parameters");
            if (!parameters.UserFilters.Any())
                return;

            var documents = GetDocuments(Project, parameters);
            parameters.UserFilters = FilterUserFilters(parameters.UserFilters, documents);
        }

        private void UpdateLocale(ReaderParameters parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException("parameters");
            // Only a non-empty locale triggers the document check.
            if (!string.IsNullOrEmpty(parameters.Locale))
            {
                var documents = GetDocuments(Project, parameters);
                var hasLocalizedDocuments = LocalizableDocumentsFinder.HasLocalizedDocuments(documents);
                // With no localizable translation table in scope, the locale is cleared to an
                // empty string rather than null.
                if (!hasLocalizedDocuments)
                    parameters.Locale = string.Empty;
            }
        }

        private void UpdateLocale(ProcessReaderParameters parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException("parameters");
            if (!string.IsNullOrEmpty(parameters.Locale))
            {
                var documents = GetDocuments(Project, parameters);
                var hasLocalizedDocuments = LocalizableDocumentsFinder.HasLocalizedDocuments(documents);
                if (!hasLocalizedDocuments)
                    parameters.Locale = string.Empty;
            }
        }

        /// <summary>
        /// Treats two column aggregations as equal when their Title values match.
        /// </summary>
        private static readonly IEqualityComparer<ColumnAggregation> ColumnAggregationByTitleComparer = Comparers.Create((ReaderColumn item) => item.Title);
        /// <summary>
        /// Treats two sort parameters as equal when they share a SeriesId.
        /// </summary>
        private static readonly IEqualityComparer<SortParameter> SortParameterBySeriesIdComparer = Comparers.Create((SortParameter item) => item.SeriesId);

        #region Nested Types

        /// <summary>
        /// Yields every visited document as a one-element sequence, so the enumerable base visitor
        /// can concatenate them into a flat list.
        /// </summary>
        private sealed class DocumentsVisitor : EnumerableDocumentVisitor<IDimensionItemsHolder>
        {
            private DocumentsVisitor()
            {
            }

            /// <summary>
            /// Compares documents by Id alone, so two instances with the same Id count as
            /// duplicates.
            /// </summary>
            private static readonly IEqualityComparer<IDimensionItemsHolder> ByIdComparer = Comparers.Create((IDimensionItemsHolder item) => item.Id);

            protected override IEnumerable<IDimensionItemsHolder> VisitDocument(IDimensionItemsHolder document)
            {
                if (document == null)
                    throw new ArgumentNullException("document");

                return Enumerable.Repeat(document, 1);
            }
        }

        private sealed partial class LocalizableDocumentsFinder : OnDemandSourcesVisitor<bool>
        {
            /// <summary>
            /// Passes false to the base, the result used when nothing is visited.
            /// </summary>
            private LocalizableDocumentsFinder()
                : base(false)
            {
            }

            protected override bool VisitTranslationTableCore(TranslationTable value)
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                // A translation table counts as localizable when its IsLocalizable flag is set.
                return value.IsLocalizable;
            }

            protected override bool Aggregate(IEnumerable<bool> results)
            {
                if (results == null)
                    throw new ArgumentNullException("results");
                // Returns true as soon as any visited source returned true; an empty result set
                // gives false.
                return results.Any(item => item);
            }
        }

        #endregion Nested Types
    }
}
