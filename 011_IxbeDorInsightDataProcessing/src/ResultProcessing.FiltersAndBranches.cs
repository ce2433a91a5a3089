/*
 * Post-processes ObjectQuery result rows: it merges sub-aggregations into rows, decides which rows
 * to drop, and reorders rows into a sorted hierarchy. RowFilter drops rows whose series values or
 * top-level drill-down values fail the query's filters. MandatoryFilter drops rows whose mandatory
 * series are empty. It also records the drill-downs of dropped value rows, so that a later
 * drill-down check can drop their descendant rows. BranchRowManager builds a tree of rows keyed by
 * drill-down depth, then flattens it back with each level sorted by its own comparer.
 * FieldMetadataAccessor resolves metadata types for series, drill-downs and translation tables
 * from the project.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DBCore;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;




namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Contains most used extension managed for ObjectQuery result.
    /// </summary>
    public static partial class ResultProcessing
    {                                                                                      
        /// <summary>
        /// Copies sub-aggregations onto matching rows in place. Rows are matched by drill-down
        /// identity through DrillDownCollectionComparerById, and rows with no match are left
        /// untouched.
        /// </summary>
        private static void JoinSubAggregations(IList<ResultRow> subAggregations, IList<ResultRow> rows)
        {
            if (subAggregations == null)
            {
                throw new ArgumentNullException(nameof(subAggregations));
            }

            if (rows == null)
            {
                throw new ArgumentNullException(nameof(rows));
            }

            // ToDictionary throws if two sub-aggregation rows have the same drill-downs under this
            // comparer.
            var subAgges = subAggregations.ToDictionary(item => item.DrillDowns, DrillDownCollectionComparerById);

            foreach (var row in rows)
            {
                if (subAgges.TryGetValue(row.DrillDowns, out var subRow))
                {
                    // Iterates by the sub-row's cell count, so each target row needs at least that
                    // many cells. Cell i is replaced by a copy carrying sub-row cell i's
                    // sub-aggregations.
                    for (int i = 0; i < subRow.Values.Count; i++)
                    {
                        var subAgg = subRow.Values[i];
                        var cell = row.Values[i];
                        row.Values[i] = cell.WithSubAggragations(subAgg.SubAggregations);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the start time of the drill-down at idx. A drill-down without a time maps to
        /// DateTimeInterval.InfinityFrom, so it behaves as an unbounded start.
        /// </summary>
        internal static DateTime GetStartIntereval(IList<ResultDrillDown> row, int idx)
        {
            return row[idx].Time ?? Common.TypeUtils.DateTimeInterval.InfinityFrom;
        }
        
        /// <summary>
        /// Infers a metadata type from a fixed value. Strings are parsed first, so a string holding
        /// a parsable value is typed by the parsed value rather than as a string. Null, or a string
        /// that parses to null, yields NullableString.
        /// </summary>
        internal static MetadataType GetFixedValueType(object fixedValue)
        {
            if (fixedValue is string str)
            {
                var val = str.ParseFixedValue();
                return val == null ? MetadataType.NullableString : MetadataType.FromValue(val);
            }

            return fixedValue == null ? MetadataType.NullableString : MetadataType.FromValue(fixedValue);
        }

        /// <summary>
        /// Contains filter validation logic.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private sealed class RowFilter
        {
            /// <summary>
            /// Builds both filter maps once from the query parameters. HasFilters lets callers skip
            /// row checks when neither map has an entry.
            /// </summary>
            public RowFilter(ObjectQueryParameters parameters)
            {
                if (parameters == null)
                {
                    throw new ArgumentNullException(nameof(parameters));
                }

                SeriesesFilters = GetSeriesFilters(parameters);
                TopLevelDrilldownFilters = GetTopLevelDrilldownFilters(parameters);

                HasFilters = SeriesesFilters.Any() || TopLevelDrilldownFilters.Any();
            }

            /// <summary>
            /// Series index to the filters its cell value must satisfy; only series with at least
            /// one filter appear.
            /// </summary>
            private Dictionary<int, IList<FilterValue>> SeriesesFilters { get; set; }
            /// <summary>
            /// Drill-down position to the final filters of a drill-down at the shallowest level.
            /// </summary>
            private Dictionary<int, ItemCollection<FilterValue>> TopLevelDrilldownFilters { get; set; }

            public bool HasFilters { get; private set; }

            private Dictionary<int, IList<FilterValue>> GetSeriesFilters(ObjectQueryParameters parameters)
            {
                if (parameters == null)
                {
                    throw new ArgumentNullException(nameof(parameters));
                }

                var isRecordQuery = parameters.IsRecordQuery();
                var result = new Dictionary<int, IList<FilterValue>>();

                for (int i = 0; i < parameters.Serieses.Count; i++)
                {
                    var filters = new List<FilterValue>();
                    var series = parameters.Serieses[i];

                    if (series.ResultFilter != null)
                    {
                        filters.Add(series.ResultFilter);
                    }

                    // For record queries, every value of every series filter is also applied to
                    // the result, flattened into one list after the series' own ResultFilter.
                    if (isRecordQuery)
                    {
                        var filterValues = series
                            .Filters
                            .SelectMany(filter => filter.Value, (filter, value) => value);

                        filters.AddRange(filterValues);
                    }

                    if (filters.Any())
                    {
                        result.Add(i, filters);
                    }
                }
                
                return result;
            }

            /// <summary>
            /// An empty drill-down list yields an empty map without calling Min, which would throw
            /// on an empty sequence.
            /// </summary>
            private Dictionary<int, ItemCollection<FilterValue>> GetTopLevelDrilldownFilters(ObjectQueryParameters parameters)
            {
                if (!parameters.DrillDowns.Any())
                {
                    return new Dictionary<int, ItemCollection<FilterValue>>();
                }
                
                var topLevel = parameters.DrillDowns.Min(drillDown => drillDown.Level);

                // Keeps drill-downs whose Level equals the minimum and looks up their FinalFilters
                // by key. Drill-downs without filters are dropped, and the result is keyed by the
                // integer position that Indexed pairs with each drill-down.
                return
                    parameters.DrillDowns.Indexed()
                        .Where(drillDown => drillDown.Key.Level == topLevel)
                        .Select(drillDown => new {drillDown, filters = parameters.FinalFilters.GetValueOrDefault(drillDown.Key.Key)})
                        .Where(a => a.filters != null)
                        .Select(a => Pair.Create(a.drillDown.Value, a.filters))
                        .ToDictionary();
            }

            /// <summary>
            /// Filters row according to FilterValue.
            /// </summary>
            public bool IsFilteredRow(ResultRow row)
            {
                if (row == null)
                {
                    throw new ArgumentNullException(nameof(row));
                }
                
                // True means the row should be removed: it fails either a series filter or a
                // top-level drill-down filter.
                return IsFilteredByValues(row) || IsFilteredByDrillDowns(row);
            }

            private bool IsFilteredByValues(ResultRow row)
            {
                if (row == null)
                {
                    throw new ArgumentNullException(nameof(row));
                }
                
                // Series filters only apply to rows with zero or one drill-down, i.e. total or
                // top-level rows. Deeper rows pass regardless of their values. Comparison uses SQL
                // Server semantics.
                return row.DrillDowns.Count <= 1 && SeriesesFilters
                    .Any(series => series.Value
                        .Any(f => !f.IsSatisfy(row.Values[series.Key].Result(), EDatabaseType.MS_SQL_Server)));
            }

            private bool IsFilteredByDrillDowns(ResultRow row)
            {
                if (row == null)
                {
                    throw new ArgumentNullException(nameof(row));
                }

                // Rows without drill-downs pass. Otherwise the drill-down at each filtered
                // position must satisfy every filter in its collection.
                return row.DrillDowns.Any() && TopLevelDrilldownFilters
                           .Any(filters => filters.Value
                               .Any(filter => !filter.IsSatisfy(row.DrillDowns[filters.Key].Result(), EDatabaseType.MS_SQL_Server)));
            }
        }

        /// <summary>
        /// Contains filter validation logic.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private sealed class MandatoryFilter
        {
            /// <summary>
            /// Precomputes which series are mandatory and which removal mode applies. Project and
            /// Parameters are assigned before the show-all check below, because
            /// IsShowAllDimensionValues reads both.
            /// </summary>
            public MandatoryFilter(Project project, ObjectQueryParameters parameters, bool isOneLevelFilter)
            {
                if (parameters == null)
                {
                    throw new ArgumentNullException(nameof(parameters));
                }

                Project = project;
                Parameters = parameters;
                IsRecordQuery = parameters.IsRecordQuery();

                MandatorySeriesIndexes = new List<int>();
                FilteredDrillDowns = new List<ItemCollection<ResultDrillDown>>();
                IsOneLevelFilter = isOneLevelFilter;
                var showAllValues = false;
                // Record queries take the per-series IsMandatory flag as is and never enable
                // show-all-values.
                if (parameters.IsRecordQuery())
                {
                    IsMandatory = series => series.IsMandatory;
                }
                else
                {
                    // Show-all-values holds when the setting is not No and at least one
                    // drill-down's translation table shows all values. When it holds, no series is
                    // mandatory.
                    showAllValues = parameters.ShowAllDimensionValues != ShowAllDimensionValues.No
                                    && parameters.DrillDowns.Any(IsShowAllDimensionValues);
                    var translations = parameters.DrillDowns
                        .Where(item => item.Translation.HasValue)
                        .Select(item => item.Translation.Value.ObjectId.Id)
                        .ToHashSet();
                    // revert is true when no series without a translation, or with a translation
                    // used by a drill-down, is marked mandatory. All also returns true when there
                    // are no such series. With revert true, every series counts as mandatory.
                    var revert =
                        parameters.Serieses.Where(item =>
                                !item.Translation.HasValue || translations.Contains(item.Translation.Value.ObjectId.Id))
                            .All(item => !item.IsMandatory);
                    // Example: three unmarked series without translations give revert true, so all
                    // three indexes become mandatory.
                    IsMandatory = series => !showAllValues && (series.IsMandatory | revert);
                }

                for (int i = 0; i < parameters.Serieses.Count; i++)
                {
                    if (IsMandatory(parameters.Serieses[i]))
                    {
                        MandatorySeriesIndexes.Add(i);
                    }
                }

                // Empty-row removal applies when no series or every series is mandatory, provided
                // there is at least one series and show-all is off. In the example above, 3 of 3
                // mandatory enables it.
                IsRemoveEmptyRows = !showAllValues
                                    && (!MandatorySeriesIndexes.Any() || MandatorySeriesIndexes.Count == parameters.Serieses.Count)
                                    && parameters.Serieses.Any();

                // Per-cell checks matter only for a partial mandatory set, or for any mandatory
                // set in record queries. Otherwise the empty-row mode alone decides.
                HasFilters = 
                    MandatorySeriesIndexes.Count > 0 && MandatorySeriesIndexes.Count < parameters.Serieses.Count
                    || MandatorySeriesIndexes.Count > 0 && IsRecordQuery
                    || IsRemoveEmptyRows;
            }

            public Project Project { get; private set; }

            public ObjectQueryParameters Parameters { get; private set; }

            public bool HasFilters { get; private set; }

            /// <summary>
            /// When set, IsFilteredRow ignores isByValue and just drops rows in which every cell is
            /// empty.
            /// </summary>
            public bool IsRemoveEmptyRows { get; set; }

            private IList<int> MandatorySeriesIndexes { get; set; }

            /// <summary>
            /// Drill-down collections of rows dropped by value, used to drop their descendants when
            /// checking by drill-downs; nothing is recorded when IsOneLevelFilter is set.
            /// </summary>
            private IList<ItemCollection<ResultDrillDown>> FilteredDrillDowns { get; set; }

            private bool IsOneLevelFilter { get; set; }

            /// <summary>
            /// Index in FilteredDrillDowns of the last match; scanning resumes there, so entries
            /// before it are never rechecked.
            /// </summary>
            private int LastFilteredDrilldowns { get; set; }

            private bool IsRecordQuery { get; set; }

            private Func<QuerySeries, bool> IsMandatory { get; set; }

            /// <summary>
            /// Filters row if at least one cell in row is null.
            /// </summary>
            public bool IsFilteredRow(ResultRow row, bool isByValue)
            {
                if (row == null)
                {
                    throw new ArgumentNullException(nameof(row));
                }

                // The isByValue flag selects between value checks, which record dropped
                // drill-downs, and drill-down checks, which consume those records.
                if (IsRemoveEmptyRows)
                {
                    return !HasAnyValues(row);
                }
                
                if (isByValue)
                {
                    if (IsRecordQuery)
                    {
                        return IsFilteredByRecordValues(row);
                    }

                    return IsFilteredByValues(row);
                }

                return IsFilteredByDrillDowns(row);
            }

            /// <summary>
            /// Returns true at the first cell whose result is not nullable. A row with no such cell
            /// is recorded, unless one-level, and then dropped.
            /// </summary>
            private bool HasAnyValues(ResultRow row)
            {
                foreach (var cell in row.Values)
                {
                    if (!cell.Result().IsNullable())
                    {
                        return true;
                    }
                }

                if (!IsOneLevelFilter)
                {
                    FilteredDrillDowns.Add(row.DrillDowns);
                }

                return false;
            }

            /// <summary>
            /// Non-record rule: any empty mandatory cell drops the row, and its drill-downs are
            /// recorded for descendant removal.
            /// </summary>
            private bool IsFilteredByValues(ResultRow row)
            {
                foreach (var index in MandatorySeriesIndexes)
                {
                    if (row.Values[index].Result().IsNullable())
                    {
                        if (!IsOneLevelFilter)
                        {
                            FilteredDrillDowns.Add(row.DrillDowns);
                        }

                        return true;
                    }
                }

                return false;
            }
            
            /// <summary>
            /// Record rule: the row is kept if any mandatory cell has a value and is dropped only
            /// when all of them are empty. Nothing is recorded here.
            /// </summary>
            private bool IsFilteredByRecordValues(ResultRow row)
            {
                foreach (var index in MandatorySeriesIndexes)
                {
                    if (!row.Values[index].Result().IsNullable())
                    {
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// Drops a row whose drill-downs start with a recorded collection, so children of a
            /// dropped row are dropped as well. The row needs at least as many drill-downs as the
            /// recorded collection.
            /// </summary>
            private bool IsFilteredByDrillDowns(ResultRow row)
            {
                for (int i = LastFilteredDrilldowns; i < FilteredDrillDowns.Count; i++)
                {
                    var filter = FilteredDrillDowns[i];
                    var filtered = false;
                    // Element-wise prefix test: a recorded collection [a, b] matches a row with
                    // [a, b, c] but not [a, d, c]. An empty recorded collection never matches,
                    // because filtered stays false.
                    for (int j = 0; j < filter.Count; j++)
                    {
                        if (filter[j].Equals(row.DrillDowns[j]))
                        {
                            filtered = true;
                        }
                        else
                        {
                            filtered = false;
                            break;
                        }
                    }

                    if (filtered)
                    {
                        // Remembering the match position keeps later scans short when rows are
                        // checked in the same order their parents were recorded.
                        LastFilteredDrilldowns = i;
                        return true;
                    }
                }

                return false;
            }
            private bool IsShowAllDimensionValues(QueryDrillDown drillDown)
            {
                if (drillDown == null)
                {
                    throw new ArgumentNullException(nameof(drillDown));
                }

                return IsShowAllDimensionValues(drillDown.Translation);
            }

            /// <summary>
            /// A drill-down without a translation never shows all values.
            /// </summary>
            private bool IsShowAllDimensionValues(ObjectReference? reference)
            {
                if (reference == null)
                {
                    return false;
                }

                switch (Parameters.ShowAllDimensionValues)
                {
                    // Default defers to the referenced translation table's own ShowAllValues
                    // setting; Yes forces it and No or any other value disables it.
                    case ShowAllDimensionValues.Default:
                        var id = reference.Value.ObjectId;
                        return Project.TranslationTables[id].ShowAllValues;
                    case ShowAllDimensionValues.Yes:
                        return true;
                    case ShowAllDimensionValues.No:
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Holds query result row as tree BranchRow.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private sealed class BranchRow
        {                                
            /// <summary>
            /// A tree node. The root has a null Row and level 0. SubBranches hold deeper nodes,
            /// while SubRows hold rows beyond the deepest drill-down count, which IsLastLevel marks
            /// as this node's only children.
            /// </summary>
            public BranchRow(ResultRow row, int level = 0)
            {
                Row = row;
                Level = level;
                SubBranches = new List<BranchRow>();
                SubRows = new List<ResultRow>();
            }

            public ResultRow Row { get; private set; }

            public int Level { get; private set; }

            public IList<BranchRow> SubBranches { get; private set; }

            public IList<ResultRow> SubRows { get; private set; }

            public bool IsLastLevel { get; set; }
        }

        /// <summary>
        /// Contains logic of creation tree structure fromquery result.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private sealed class BranchRowManager
        {
            /// <summary>
            /// Slots are sized from the maximum drill-down count. Level 0 is reserved for the root
            /// and maps to zero drill-downs. Every drill-down count starts unassigned (-1),
            /// including zero.
            /// </summary>
            public BranchRowManager(int maxDrillDownCount, IList<FieldSorting> sortings)
            {
                MaxDrilldownCount = maxDrillDownCount;
                Sortings = sortings;

                LastInsertedBranches = new BranchRow[maxDrillDownCount + 1];
                LevelToDrilldowns = new List<int> { 0 };
                DrillDownsToLevel = Enumerable.Repeat(-1, maxDrillDownCount + 2).ToArray();
            }

            private int MaxDrilldownCount { get; set; }

            private IList<FieldSorting> Sortings { get; set; }

            private BranchRow[] LastInsertedBranches { get; set; }

            private IList<int> LevelToDrilldowns { get; set; }

            private int[] DrillDownsToLevel { get; set; }

            /// <summary>
            /// Parse query result to BranchRow tree.
            /// </summary>
            private BranchRow GetRowBranches(IEnumerable<ResultRow> rows)
            {
                if (rows == null)
                {
                    throw new ArgumentNullException(nameof(rows));
                }
                
                // Rows are expected in hierarchical order, parents before their children, since
                // each row attaches to the last node inserted one level above it. Level mappings
                // persist across calls on the same instance.
                LastInsertedBranches[0] = new BranchRow(null, 0);
                foreach (var row in rows)
                {
                    var drillDownCount = row.DrillDowns.Count;
                    // Levels follow the order in which drill-down counts first appear. Because
                    // count 0 is not pre-mapped, a zero-drill-down total row gets level 1 under
                    // the root, and its children go one level deeper.
                    var level = GetBranchLevel(drillDownCount);
                    var parentBranch = LastInsertedBranches[level - 1];
                    // Example with max 1: a row with 1 drill-down becomes a level-1 branch. A
                    // following row with 2 drill-downs gets level 2 and is added to that branch's
                    // SubRows instead of becoming a branch.
                    if (drillDownCount > MaxDrilldownCount)
                    {
                        parentBranch.SubRows.Add(row);
                        parentBranch.IsLastLevel = true;
                    }
                    else
                    {
                        LastInsertedBranches[level] = new BranchRow(row, level);
                        parentBranch.SubBranches.Add(LastInsertedBranches[level]);
                    }
                }
                
                return LastInsertedBranches[0];
            }

            /// <summary>
            /// Returns level of BranchRow.
            /// </summary>
            private int GetBranchLevel(int drillDownCount)
            {
                // Maps a drill-down count to a tree level, assigning the next free level on first
                // use and recording it in both lookup tables.
                var level = DrillDownsToLevel[drillDownCount];
                if (level < 0)
                {
                    level = LevelToDrilldowns.Count;
                    LevelToDrilldowns.Add(drillDownCount);
                    DrillDownsToLevel[drillDownCount] = level;
                }

                return level;
            }

            /// <summary>
            /// Returns list of comparers to sort query result rows. Count of comparers equals to levels minus one count.
            /// </summary>
            /// <returns>List of comparers.</returns>
            private IList<RowComparer> GetComparers()
            {
                var comparers = new List<RowComparer>();
                // Builds one comparer per parent level. The comparer for level i sorts children by
                // all non-drill-down sortings plus drill-down sortings with indexes from
                // LevelToDrilldowns[i] up to, but excluding, LevelToDrilldowns[i + 1].
                for (int i = 0; i < LevelToDrilldowns.Count - 1; i++)
                {
                    var min = LevelToDrilldowns[i];
                    var max = LevelToDrilldowns[i + 1];

                    // Example: LevelToDrilldowns [0, 1, 3] gives level 0 drill-down sort index 0
                    // and level 1 indexes 1 and 2.
                    var sortingList = Sortings
                        .Where(sort => !sort.IsDrillDown || (sort.Index >= min && sort.Index < max))
                        .ToList();

                    comparers.Add(new RowComparer(sortingList));
                }

                return comparers;
            }

            /// <summary>
            /// Returns query result soters by parameters.SortColumns.
            /// </summary>
            public IEnumerable<ResultRow> GetSortedRows(IEnumerable<ResultRow> rows)
            {
                var branches = GetRowBranches(rows);
                var comparers = GetComparers();

                // Builds the tree, then flattens it depth-first with per-level sorting,
                // materializing the result into a list.
                return GetSortedValues(branches, comparers).ToList();
            }

            /// <summary>
            /// Returns query result rows as list soted by comparers.
            /// </summary>
            /// <param name="branch">Parent branch.</param>
            /// <param name="comparers">Level comparer list.</param>
            /// <returns>List of values.</returns>
            private IEnumerable<ResultRow> GetSortedValues(BranchRow branch, IList<RowComparer> comparers)
            {
                if (comparers == null)
                {
                    throw new ArgumentNullException(nameof(comparers));
                }
                
                // Every visited branch needs a comparer at its own level, otherwise an
                // ArgumentException is thrown.
                if (comparers.Count <= branch.Level)
                {
                    throw new ArgumentException("not enough comparers");
                }

                var comparer = comparers[branch.Level];
                // Children at each level are ordered with the comparer for the parent's level.
                // Nested branches are expanded recursively after their own row.
                var result = branch.IsLastLevel
                    ? branch.SubRows.OrderBy(row => row, comparer)
                    : branch.SubBranches
                        .OrderBy(x => x.Row, comparer)
                        .SelectMany(subLevel => GetSortedValues(subLevel, comparers), (subLevel, row) => row);

                // Pre-order output: a branch's row precedes its sorted descendants, and the root
                // contributes only its descendants.
                return branch.Row == null ? result : Sequence.Single(branch.Row).Concat(result);
            }
        }

        /// <summary>
        /// Describes one sort key for RowComparer; value and translation accessors each have their
        /// own comparer.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private sealed class FieldSorting
        {
            public bool UseTranslation { get; set; }

            public Func<ResultRow, object> GetValue { get; set; }

            public Func<ResultRow, object> GetTranslation { get; set; }

            public System.Collections.IComparer ValueComparer { get; set; }

            public System.Collections.IComparer TranslationComparer { get; set; }

            /// <summary>
            /// For drill-down sortings, GetComparers compares this index against level drill-down
            /// ranges to decide which level it sorts.
            /// </summary>
            public int Index { get; set; }

            public bool IsDrillDown { get; set; }
        }

        /// <summary>
        /// Returns fields metadada from project and query parameters.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private sealed partial class FieldMetadataAccessor : IFieldMetadataAccessor
        {
            /// <summary>
            /// Fields is filled by GetFieldsMetadata before MetadataService is assigned, so during
            /// that call the service property is still null.
            /// </summary>
            public FieldMetadataAccessor(ObjectQueryParameters parameters, Project project)
            {
                if (parameters == null)
                {
                    throw new ArgumentNullException(nameof(parameters));
                }

                Parameters = parameters;
                Project = project;
                Fields = GetFieldsMetadata();
                MetadataService = MetadataService.Create(Project);
            }

            private ObjectQueryParameters Parameters { get; set; }

            private Project Project { get; set; }

            private Dictionary<string, MetadataType> Fields { get; set; }

            private MetadataService MetadataService { get; set; }

            /// <summary>
            /// A missing translation yields null. Otherwise the type of the translation object's
            /// Name field is returned.
            /// </summary>
            public MetadataType GetTranslationTableMetadataType(ObjectReference? translation)            
            {
                if (translation == null)
                {
                    return null;
                }

                return GetFieldMetadataType(translation.Value.ObjectId, "Name");
            }

            public MetadataType GetSeriesMetadataType(QuerySeries series, ICollection<QueryDrillDown> drillDowns)
            {
                if (series == null)
                {
                    throw new ArgumentNullException(nameof(series));
                }

                // Metadata is looked up by the project's source id and the series object. The
                // final type also depends on the query parameters and the supplied drill-downs.
                var objectMetadata = MetadataService[Project.SourceId, series.Source.ObjectId];
                return QuerySeriesTypeBuilder.GetFinalType(Parameters, drillDowns, series, objectMetadata);
            }

            private string GetSeriesName(QuerySeries series)
            {
                // Prefers the series source name and falls back to its object id's name when that
                // is null or empty.
                if (!string.IsNullOrEmpty(series.Source.Name))
                {
                    return series.Source.Name;
                }

                return series.Source.ObjectId.Name;
            }

            public MetadataType GetDrillDownMetadataType(QueryDrillDown drillDown)
            {
                if (drillDown == null)
                {
                    throw new ArgumentNullException(nameof(drillDown));
                }

                // Dimension types resolve through the Fields indexer, which throws
                // KeyNotFoundException for a dimension id absent from the precomputed map.
                return DrillDownTypes.GetMetadataType(drillDown.Key, dimensionId => Fields[dimensionId]);
            }

            public MetadataType GetFieldMetadataType(ObjectId objectId, string fieldId)
            {
                if (Project == null)
                {
                    return null;
                }

                // Rebuilds a key-to-type map on every call. Duplicate field keys make ToDictionary
                // throw, and an unknown field id returns the default, null.
                return GetFieldsByTypeAndId(objectId).ToDictionary(i => i.Key, i => i.Type).GetValueOrDefault(fieldId);
            }
        }
    }
}
