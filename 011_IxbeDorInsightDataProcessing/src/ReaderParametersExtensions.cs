/*
 * Works out which documents a set of reader parameters, or process reader parameters, reads, and
 * trims user filters down to those those documents refer to. The private GetDocuments overloads
 * collect ObjectIds into one set, which nested process filters share and fill recursively, and
 * they follow translation-table chains through GetTranslationTables. GetDimensionItemsHolders
 * resolves those ids through the project's accessors and keeps only documents that hold dimension
 * items. FilterUserFilters passes those holders to FilterUserFiltersVisitor, which gathers the
 * filter ids and names their items reference, and keeps a user filter whose id or name is among
 * them. Two predicates decide whether every column is non-mandatory and where a process chart is
 * calculated.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing.Processes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing
{
    public static partial class ReaderParametersExtensions
    {
        /// <summary>
        /// Ids from GetDocuments come first. The holders among them go through DocumentsVisitor,
        /// whose output is deduplicated by Id and turned back into ids. Union then drops ids found
        /// in both lists, so each document appears once. ToList makes GetDocuments run once rather
        /// than being re-enumerated by both uses.
        /// </summary>
        public static IEnumerable<ObjectId> GetAllDocuments(this ReaderParameters parameters, Project project)
        {
            var documents = GetDocuments(parameters, project, null).ToList();
            var transitiveDocuments = DocumentsVisitor.GetDocuments(GetDimensionItemsHolders(project, documents)).Select(item => ObjectId.Create(item));
            return Enumerable.Union(documents, transitiveDocuments);
        }
        /// <summary>
        /// Takes the same steps as the ReaderParameters overload, starting from the
        /// process-parameter document set.
        /// </summary>
        public static IEnumerable<ObjectId> GetAllDocuments(this ProcessReaderParameters parameters, Project project)
        {
            var documents = GetDocuments(parameters, project, null).ToList();
            var transitiveDocuments = DocumentsVisitor.GetDocuments(GetDimensionItemsHolders(project, documents)).Select(item => ObjectId.Create(item));
            return Enumerable.Union(documents, transitiveDocuments);
        }
        /// <summary>
        /// Items whose document is not an IDimensionItemsHolder are dropped. The null checks run at
        /// the call, but the query is lazy: accessors and documents are fetched only when the
        /// result is enumerated, and fetched again on every enumeration.
        /// </summary>
        private static IEnumerable<IDimensionItemsHolder> GetDimensionItemsHolders(Project project, IEnumerable<ObjectId> items)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }
            return
                from item in items
                let result = new { item, accessor = project.GetAccessor(item.ObjectType) }
                let result1 = new { result.item, result.accessor, document = DocumentAccessor.Get(result.accessor, result.item) }
                let result2 = new { result1.document, result1.accessor, holder = result1.document as IDimensionItemsHolder }
                where result2.holder != null
                select result2.holder;
        }
        #region Parameters Processing

        /// <summary>
        /// The tuple keys become UserFilterKey values for the visitor, then tuples again to look up
        /// each kept key's value set. The result is a new read-only dictionary. Example: keys
        /// (A,"Region") and (B,"Site"), with documents that reference only a filter named "Region",
        /// keep just the first entry.
        /// </summary>
        public static ReadOnlyDictionary<Tuple<Guid, string>, HashSet<string>> FilterUserFilters(this ReadOnlyDictionary<Tuple<Guid, string>, HashSet<string>> filters, IEnumerable<IDimensionItemsHolder> documents)
        {
            if (filters == null)
            {
                throw new ArgumentNullException(nameof(filters));
            }
            // An empty input comes back as the same instance. Returning here skips the visitor,
            // and with it the visitor's null check on documents, so null documents pass when there
            // are no filters.
            if (filters.Count() == 0)
            {
                return filters;
            }

            var keys = filters.Keys.Select(item => new UserFilterKey(item.Item1, item.Item2));
            return FilterUserFiltersVisitor.Filter(documents, keys)
                .Select(key => new { key, tuple = Tuple.Create(key.Id, key.Name) })
                .Select(a => new { a, value = filters[a.tuple] })
                .Select(a => Pair.Create(a.a.tuple, a.value))
                .ToDictionary()
                .AsReadOnly();
        }
        /// <summary>
        /// The documents are visited at the call. The kept pairs are produced only when the result
        /// is enumerated, and they read filters at that time, so the dictionary must not change in
        /// between. An empty input is returned as the dictionary itself, without visiting
        /// documents.
        /// </summary>
        public static IEnumerable<KeyValuePair<UserFilterKey, TValue>> FilterUserFilters<TValue>(this IReadOnlyDictionary<UserFilterKey, TValue> filters, IEnumerable<IDimensionItemsHolder> documents)
        {
            if (filters == null)
            {
                throw new ArgumentNullException(nameof(filters));
            }
            if (filters.Count == 0)
            {
                return filters;
            }

            var keys = filters.Keys;
            return FilterUserFiltersVisitor.Filter(documents, keys)
            .Select(key => new { key, value = filters[key] })
            .Select(a => Pair.Create(a.key, a.value));
        }
        /// <summary>
        /// Replaces UserFilters with only the filters that the parameters' own documents refer to,
        /// and leaves them untouched when none are set.
        /// </summary>
        public static void FilterUserFilters(this ReaderParameters parameters, Project project)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }
            if (parameters.UserFilters.Any())
            {
                var documents = GetDocuments(parameters, project, null);
                var documentItemsHolder = GetDimensionItemsHolders(project, documents);
                parameters.UserFilters = ReadOnlyUserFilterValues.Create(FilterUserFilters<IReadOnlyCollection<string>>(parameters.UserFilters, documentItemsHolder));

            }
        }
        public static void FilterUserFilters(this ProcessReaderParameters parameters, Project project)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }
            if (parameters.UserFilters.Any())
            {
                var documents = GetDocuments(parameters, project, null);
                var dimensionHolders = GetDimensionItemsHolders(project, documents);
                // ToList is needed before Clear, because the filtered sequence is lazy and reads
                // its values from parameters.UserFilters. Clearing first would leave nothing to
                // read.
                var result = FilterUserFilters<ItemHashSet<string>>(parameters.UserFilters, dimensionHolders).ToList();
                parameters.UserFilters.Clear();
                parameters.UserFilters.Add(result);
            }
        }

        private sealed class DocumentsVisitor : EnumerableDocumentVisitor<IDimensionItemsHolder>
        {
            /// <summary>
            /// Distinct with this comparer keeps the first holder seen for each Id, even when later
            /// holders with that Id are different objects.
            /// </summary>
            private static readonly IEqualityComparer<IDimensionItemsHolder> ByIdComparer = Comparers.Create(new Func<IDimensionItemsHolder, Guid>(item => item.Id));
            private DocumentsVisitor()
            {
            }

            /// <summary>
            /// The new modifier hides the base member of the same name. A fresh visitor is made for
            /// each call, so calls share no state.
            /// </summary>
            public new static IEnumerable<IDimensionItemsHolder> GetDocuments(IEnumerable<IDimensionItemsHolder> documents)
            {
                if (documents == null)
                {
                    throw new ArgumentNullException(nameof(documents));
                }

                var visitor = new DocumentsVisitor();
                return visitor.VisitAll(documents, visitor.Visit).Distinct(ByIdComparer);
            }

            /// <summary>
            /// Each visited holder contributes itself. Which holders are visited is decided by
            /// VisitAll and Visit in the base class.
            /// </summary>
            protected override IEnumerable<IDimensionItemsHolder> VisitDocument(IDimensionItemsHolder document)
            {
                return new[] { document };
            }
        }

        private sealed class FilterUserFiltersVisitor : EnumerableDocumentVisitor<UserFilterKey>
        {
            private FilterUserFiltersVisitor()
            {
            }

            /// <summary>
            /// Ids and names are gathered into separate sets. A key is therefore kept when its Id
            /// matches any referenced filter or its Name matches any, not necessarily the same
            /// filter. Example: key (A,"Region") survives a reference to (B,"Region"). Kept keys
            /// stay in input order, and keys is not null-checked.
            /// </summary>
            public new static IEnumerable<UserFilterKey> Filter(IEnumerable<IDimensionItemsHolder> documents, IEnumerable<UserFilterKey> keys)
            {
                if (documents == null)
                {
                    throw new ArgumentNullException(nameof(documents));
                }

                var visitor = new FilterUserFiltersVisitor();
                // Visiting happens here, eagerly. Only the final Where is deferred.
                var links = visitor.VisitAll(documents, item => visitor.Visit(item));

                ISet<Guid> ids = new HashSet<Guid>();
                ISet<string> names = new HashSet<string>();
                foreach (var link in links)
                {
                    ids.Add(link.Id);
                    names.Add(link.Name);
                }

                return keys.Where(item => ids.Contains(item.Id) || names.Contains(item.Name));
            }

            /// <summary>
            /// Items without a filter contribute nothing.
            /// </summary>
            protected override IEnumerable<UserFilterKey> VisitDocument(IDimensionItemsHolder document)
            {
                if (document == null)
                {
                    throw new ArgumentNullException(nameof(document));
                }

                return document.Items.Where(item => item.Filter != null).Select(item => new UserFilterKey(item.Filter.Id, item.Filter.Name));
            }
        }

        #region Visitors
        /// <summary>
        /// The documents the parameters read: series metrics (or the records of auto metrics),
        /// metric group members, translation tables, process documents and those of process
        /// filters. When addTo is supplied, it is filled in place and shared with the caller.
        /// </summary>
        private static IEnumerable<ObjectId> GetDocuments(ReaderParameters parameters, Project project, ISet<object> addTo)
        {
            // Using the caller's set lets the recursive calls for process filters add to it. A
            // document reached twice is then counted once, and the return values of those calls
            // can be ignored.
            var set = addTo ?? new HashSet<object>();
            void AddMany(IEnumerable<ObjectId> objects)
            {
                foreach(var item in objects)
                {
                    Add(item);
                }
            };
            bool Add(ObjectId objectId)
            {
                // A column with no document of its own (a translation-table column) has an empty
                // id, which names no document.
                return objectId != default(ObjectId) && set.Add(objectId);
            };
            // Adds every table in the translation chain that starts at the column's translation
            // reference.
            void Translation(ReaderColumn column)
            {
                if (column.HasTranslationTable())
                {
                    var items = GetTranslationTables(project, column.Translation.ObjectId, column.Translation.FieldName)
                        .Select(table => table.ObjectId());
                    AddMany(items);
                }
            }
            // A series reads its metric, or for an auto metric the record it rolls up; a metric
            // group adds its member metrics too.
            foreach (var column in parameters.Series)
            {
                Translation(column);
                Add(column.ObjectId);
                if (column is MetricGroupColumn group)
                {
                    foreach (var item in group.Metrics)
                    {
                        Translation(item);
                        Add(item.ObjectId);
                    }
                }
                foreach (var process in column.ProcessFilters)
                {
                    GetDocuments(process, project, set);
                }
            }
            // Each drill-down adds its own document, plus the process ids its key names. Kinds
            // outside the switch add only the column's document and its translation tables.
            foreach (var column in parameters.DrillDowns)
            {
                Translation(column);
                var key = column.Key;
                switch (key.Kind)
                {
                    case DrillDownKind.SwimlaneGroup:
                    case DrillDownKind.ProcessStep:
                    case DrillDownKind.ProcessTransition:
                        Add(key.ProcessId);
                        break;
                    case DrillDownKind.ProcessFilterDefinition:
                        Add(key.ProcessId);
                        Add(key.ProcessFilterDefinitionId);
                        break;
                }
                Add(column.ObjectId);
            }
            // Top-level process filters fill the same shared set as the per-series ones.
            foreach (var process in parameters.ProcessFilters)
            {
                GetDocuments(process, project, set);
            }

            // The set holds objects, so only ObjectIds are taken. ToList returns a snapshot that
            // later additions to a shared set do not change.
            return set.OfType<ObjectId>().ToList();
        }
        /// <summary>
        /// Follows a chain: the table item a reference names may point at another translation
        /// table, which is then processed in turn. The visited set holds references, so a chain
        /// that loops back to a reference already seen stops instead of recursing forever. The
        /// items dictionary keeps each table once, even when it is reached through several
        /// references. Example: T1's item points to T2 and T2's item points back to that same T1
        /// reference, which gives T1 and T2 and then stops.
        /// </summary>
        private static ICollection<TranslationTable> GetTranslationTables(Project project, ObjectId translationTable, string field = null)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            var items = new Dictionary<ObjectId, TranslationTable>();
            var visited = new HashSet<ObjectReference>();
            void Process(ObjectReference item)
            {
                if (visited.Add(item))
                {
                    var document = project.TranslationTables[item.ObjectId];
                    if (!items.ContainsKey(item.ObjectId))
                    {
                        items.Add(item.ObjectId, document);
                    }
                    var dimensionItem = document.Items[item.NameOrDefault("Name")];
                    if (dimensionItem.TranslationTable != null)
                    {
                        Process(dimensionItem.TranslationTable.ObjectRef());
                    }
                }
            }
            Process(new ObjectReference(translationTable, field));
            return items.Values;
        }
        #endregion Parameters Processing

        #endregion Parameters Processing

        #region Process Parameters Collection

        /// <summary>
        /// The process itself, the translation tables of its translated properties and
        /// drill-downs, the documents its series read, and those of nested process filters.
        /// </summary>
        private static IEnumerable<ObjectId> GetDocuments(ProcessReaderParameters parameters, Project project, ISet<object> addTo)
        {
            // Uses the same shared-set pattern as the ReaderParameters overload: nested filters
            // add to the caller's set, and default ids are never added.
            var set = addTo ?? new HashSet<object>();
            void AddMany(IEnumerable<ObjectId> objects)
            {
                foreach (var item in objects)
                {
                    Add(item);
                }
            };
            bool Add(ObjectId objectId)
            {
                return objectId != default(ObjectId) && set.Add(objectId);
            };
            // Only references whose object is a translation table start a chain. A null reference,
            // or one to any other object type, adds nothing.
            void Translation(ObjectReference? translation)
            {
                if (translation.HasValue && translation.Value.ObjectId.ObjectType == ObjectType.TranslationTable)
                {
                    var items = GetTranslationTables(project, translation.Value.ObjectId, translation.Value.Name)
                        .Select(table => table.ObjectId());
                    AddMany(items);
                }
            }
            Add(parameters.ObjectId);
            // The translation tables of the listed properties are collected only when translations
            // are applied. No field name is passed, so each chain starts from
            // GetTranslationTables' default item.
            if (parameters.ApplyTranslations)
            {
                var process = project.Processes[parameters.ObjectId];
                foreach (string property in parameters.Properties)
                {
                    var item = process.Items[property];
                    if (item.TranslationTable != null)
                    {
                        AddMany(GetTranslationTables(project, ObjectId.TranslationTable(item.TranslationTable.Id)).Select(table => table.ObjectId()));
                    }
                }
            }
            // Unlike the ReaderParameters overload, a drill-down here adds no document of its own,
            // only its translation tables and the process ids its key names.
            foreach (var drillDown in parameters.DrillDowns)
            {
                Translation(drillDown.Translation);
                var key = drillDown.Key;
                switch (key.Kind)
                {
                    case DrillDownKind.SwimlaneGroup:
                    case DrillDownKind.ProcessStep:
                    case DrillDownKind.ProcessTransition:
                        Add(key.ProcessId);
                        break;
                    case DrillDownKind.ProcessFilterDefinition:
                        Add(key.ProcessId);
                        Add(key.ProcessFilterDefinitionId);
                        break;
                }
            }
            // Each series contributes only its source document.
            foreach (var series in parameters.Serieses)
            {
                Add(series.Source.ObjectId);
            }
            foreach (var filter in parameters.ProcessFilters)
            {
                GetDocuments(filter, project, set);
            }
            return set.OfType<ObjectId>().ToList();
        }
        /// <summary>
        /// A null parameters reaches the next method as null columns and throws
        /// ArgumentNullException there.
        /// </summary>
        public static bool IsAllSeriesNotMandatory(this ReaderParameters parameters)
        {
            return IsAllColumnsNotMandatory(parameters?.Series, parameters?.DrillDowns);
        }
        /// <summary>
        /// Returns true when every column that counts is not mandatory, and also for an empty list.
        /// A ColumnAggregation tied to a translation table counts only if some drill-down uses that
        /// same table, while other columns always count. Example: a mandatory aggregation over
        /// table T with no drill-down on T is ignored, so the result can still be true.
        /// </summary>
        public static bool IsAllColumnsNotMandatory(this IEnumerable<ReaderColumn> columns, IEnumerable<ReaderColumn> drilldowns)
        {
            if (columns == null)
            {
                throw new ArgumentNullException(nameof(columns));
            }

            if (drilldowns == null)
            {
                throw new ArgumentNullException(nameof(drilldowns));
            }
            var translations = new HashSet<ObjectId>(drilldowns.Where(item => item.HasTranslationTable()).Select(item => item.Translation.ObjectId));
            return columns
                .Select(item => new { item, aggregation = item as ColumnAggregation })
                .Where(a => (a.aggregation == null) || (!a.aggregation.IsTranslationTable()) || translations.Contains(a.aggregation.Translation.ObjectId))
                .Select(a => a.item)
                .All(item => item.IsMandatory == false);
        }
        /// <summary>
        /// The &amp;&amp; binds before ||, so the result is false only when CollapsePaths is set,
        /// ExcludeStepsFilter has entries, and at least one of the two time-statistics lists has
        /// entries. Example: CollapsePaths true, one excluded step, no transition statistics and
        /// one swimlane statistic gives false.
        /// </summary>
        public static bool IsCalculateProcessChartInDatabase(this ProcessReaderParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }
            return !parameters.CollapsePaths || !parameters.ExcludeStepsFilter.Any() ||
                !parameters.TransitionTimeStatistics.Any() && !parameters.SwimlaneTimeStatistics.Any();
        }
        #endregion Process Parameters Collection

    }
}
