/*
 * Keeps rows of TModel in indexed storage, changes them, and answers selections filtered by time
 * and by dimension. The constructor checks the plans, treats the first plan as the default, and
 * builds model metadata, an accessor, one compiled finder per dimension and the static group
 * delegates. It then creates the index manager and registers a time index for each plan's time
 * fields, and tries to create an editor. Load, Update, Delete and EditRows change the default
 * index and then rebuild the derived indexes. Select builds a calculation context, finds row
 * ranges by time or takes all rows, applies dimension filters, and copies the matching rows into a
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using Ixbedor.Insight.Node.Services.Optimizations;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;


namespace Ixbedor.Insight.Node.Services
{
    internal sealed partial class RowContainer<TModel>
    {
        public RowContainer(IReadOnlyList<ObjectPlan> plans, LogWriter log = null)
        {
            // A null or empty plan list is rejected before anything reads Plans[0] through
            // DefaultPlan.
            if (plans == null)
            {
                throw new ArgumentNullException(nameof(plans));
            }

            if (!plans.Any())
            {
                throw new ArgumentException("Plans should not be an empty collection", nameof(plans));
            }

            Log = log;

            // Plans must be set before DefaultPlan is read on the next line. A capacity of 0 or
            // less in the default plan falls back to 1,000,000. For example, 0 gives 1000000 and
            // 5000 gives 5000.
            Plans = plans;
            DataCollectionCapacity = DefaultPlan.DataCollectionCapacity > 0
                ? (int)DefaultPlan.DataCollectionCapacity
                : DefaultDataCollectionCapacity;

            Metadata = ModelMetadata.Instance(typeof(TModel));
            Optimizations = OptimizationContext.Create(Metadata);
            ObjectAccessor = ObjectAccessor<TModel>.Create(Metadata, Optimizations);

            // This runs after Metadata and Optimizations are assigned because GetDimensionFinder
            // reads both from the container. Each dimension key gets one compiled finder.
            DimensionFinders = Metadata.Dimensions.ToDictionary(item => item.Metadata.Key, item => GetDimensionFinder(this, item));
            // GroupDelegates is static, so one dictionary is shared by every container with the
            // same TModel. Each construction replaces it with delegates built from this
            // container's default plan.
            GroupDelegates = GenerateGroupDelegates();
            IndManager = IndexManager.Create(this);

            foreach (var plan in Plans)
            {
                // The index levels are the first IndexingDepth dimensions of the plan. With
                // dimensions [Region, Product, Store] and depth 2, the levels are [Region,
                // Product].
                var levelNames = plan.Dimensions.Take(plan.IndexingDepth).Select(item => item.Key).ToList();

                foreach (var timeFieldName in plan.TimeFields)
                {
                    // Only the default plan skips its row-time field. Any other plan still gets an
                    // index for that field.
                    if (plan == DefaultPlan && timeFieldName == Metadata.RowTime?.Metadata.Key)
                    {
                        continue;
                    }

                    IndManager.AddIndex(plan.Key, timeFieldName, plan.Frequency, levelNames);
                }
            }

            // The reason is an empty string on success, and the editor is null on failure.
            // EditRows reports this reason when it refuses to edit.
            DisableEditReason = TryCreateEditor(IndManager.DefaultIndex, Metadata, out var editor);
            ContainerEditor = editor;
        }

        /// <summary>
        /// Информация о таблицах и доступных представлениях
        /// </summary>
        public IReadOnlyList<ObjectPlan> Plans { get; private set; }

        public ModelMetadata Metadata { get; private set; }

        public OptimizationContext Optimizations { get; private set; }

        public IObjectAccessor<TModel> ObjectAccessor { get; private set; }

        private int DataCollectionCapacity { get; set; }

        /// <summary>
        /// The first plan is the default one. Load, logging, group delegates and editing all work
        /// from it.
        /// </summary>
        public ObjectPlan DefaultPlan => Plans[0];

        #region Implementation

        private LogWriter Log { get; set; }

        private bool HasRowTime => ObjectAccessor.HasRowTime;

        private IndexManager IndManager { get; set; }

        private string DisableEditReason { get; set; }

        private IndexedContainerEditor ContainerEditor { get; set; }

        /// <summary>
        /// This maps a dimension key to a compiled call of FindRowsMethod. The container,
        /// selectors, comparer and field type are fixed inside it, and callers pass the indexed
        /// container, the current ranges, the filter values and a log.
        /// </summary>
        private IDictionary<string, Func<IndexedContainer, IEnumerable<IndexInfo<int>>, ICollection<FilterValue>, LogWriter, IEnumerable<IndexInfo<int>>>> DimensionFinders { get; set; }
        /// <summary>
        /// The delegates are keyed by the default plan's dimension keys. Each one calls
        /// GroupedResult's generic group method, closed over the dimension's property type.
        /// </summary>
        internal static IDictionary<string, Action<GroupedResult, string, object, IndexInfo<int>[]>> GroupDelegates { get; set; }

        /// <summary>
        /// A string or text dimension asks ValueComparers for a comparer. If that returns null,
        /// Comparer&lt;T&gt;.Default is used.
        /// </summary>
        private static IComparer<T> GetComparer<T>(ModelMetadata metadata, string dimensionId)
        {
            if (metadata == null)
            {
                throw new ArgumentNullException(nameof(metadata));
            }
            return ValueComparers.GetComparer<T>(
                    metadata.Dimensions[dimensionId].Metadata.Type.IsStringOrText())
                ?? Comparer<T>.Default;
        }

        /// <summary>
        /// Each dimension gets a delegate compiled once that calls GroupMethodInfo closed over the
        /// property type. Callers can then group through an object-typed mapping without generic
        /// reflection on every call. A duplicate dimension key in the default plan would make
        /// Dictionary.Add throw.
        /// </summary>
        private IDictionary<string, Action<GroupedResult, string, object, IndexInfo<int>[]>> GenerateGroupDelegates()
        {
            var result = new Dictionary<string, Action<GroupedResult, string, object, IndexInfo<int>[]>>();
            var keyTypeParameter = Expression.Parameter(typeof(string), "dimensionId");
            var objectRedefine = Expression.Parameter(typeof(object), "dimensionIndexSetMapping");
            var indexInfoRedefine = Expression.Parameter(typeof(IndexInfo<int>[]), "rangeMappings");
            var instanceRedefine = Expression.Parameter(typeof(GroupedResult), "instance");
            for (var counter = 0; counter < DefaultPlan.Dimensions.Count; counter++)
            {
                // The generic argument is the CLR property type of the model, not the metadata
                // field type.
                var type = Metadata.Dimensions[DefaultPlan.Dimensions[counter].Key].PropertyInfo.PropertyType;
                var lambda = Expression
                    .Lambda<Action<GroupedResult, string, object, IndexInfo<int>[]>>(
                        Expression.Call(
                            instanceRedefine,
                            GroupedResult.GroupMethodInfo.MakeGenericMethod(type),
                            keyTypeParameter,
                            objectRedefine,
                            indexInfoRedefine),
                        instanceRedefine,
                        keyTypeParameter,
                        objectRedefine,
                        indexInfoRedefine);
                result.Add(DefaultPlan.Dimensions[counter].Key, lambda.Compile());
            }
            return result;
        }

        /// <summary>
        /// Two selectors are built by invoking the static GetSelectorMethod through reflection. The
        /// key selector receives the container's Optimizations, and the value selector receives
        /// null in that slot. FindRowsMethod is closed over the property type and the runtime type
        /// of the field's metadata type. The containing RowContainer is embedded as a constant
        /// target.
        /// </summary>
        private static Func<IndexedContainer, IEnumerable<IndexInfo<int>>, ICollection<FilterValue>, LogWriter, IEnumerable<IndexInfo<int>>> GetDimensionFinder(RowContainer<TModel> container, FieldModelMetadata field)
        {
            if (field == null)
            {
                throw new ArgumentNullException(nameof(field));
            }

            var typeofOriginal = field.Metadata.Type.GetRuntimeType();
            var typeofDimensionKey = field.PropertyInfo.PropertyType;

            var getSelectorMethod = GetSelectorMethod.MakeGenericMethod(typeofDimensionKey);
            var keySelector = getSelectorMethod.Invoke(null, new object[] { container.Metadata, field.Metadata.Key, container.Optimizations });
            var valueSelector = getSelectorMethod.Invoke(null, new object[] { container.Metadata, field.Metadata.Key, null });

            var keySelectorExpr = Expression.Constant(keySelector);
            var valueSelectorExpr = Expression.Constant(valueSelector);
            var logConstantExpr = Expression.Parameter(typeof(LogWriter));
            var dimensionIdExpr = Expression.Constant(field.Metadata.Key);
            var containerParameter = Expression.Parameter(typeof(IndexedContainer));
            var rangesParameter = Expression.Parameter(typeof(IEnumerable<IndexInfo<int>>));
            var fieldTypeExpr = Expression.Constant(field.Metadata.Type);
            var filterParamExpr = Expression.Parameter(typeof(ICollection<FilterValue>));
            // The constant is typed as IEqualityComparer<TKey> so that Expression.Call matches the
            // comparer parameter of the closed FindRowsMethod.
            var comparerExpr = Expression.Constant(
                ValueComparers.GetEqualityComparer(field.PropertyInfo.PropertyType, field.Metadata.Type.IsStringOrText()),
                typeof(IEqualityComparer<>).MakeGenericType(typeofDimensionKey));

            var findRowsMethod = FindRowsMethod.MakeGenericMethod(typeofDimensionKey, typeofOriginal);
            // Only the indexed container, the ranges, the filter collection and the log stay as
            // lambda parameters. Everything else is fixed when the delegate is compiled.
            return Expression.Lambda<Func<IndexedContainer, IEnumerable<IndexInfo<int>>, ICollection<FilterValue>, LogWriter, IEnumerable<IndexInfo<int>>>>(
                Expression.Call(
                    Expression.Constant(container),
                    findRowsMethod,
                    containerParameter,
                    keySelectorExpr,
                    valueSelectorExpr,
                    dimensionIdExpr,
                    rangesParameter,
                    fieldTypeExpr,
                    filterParamExpr,
                    comparerExpr,
                    logConstantExpr),
                containerParameter, rangesParameter, filterParamExpr, logConstantExpr).Compile();
        }

        /// <summary>
        /// The checks run in order and stop at the first failure. The object must be a
        /// DataSourceTable, the model must hold at least one key field, and every key field of the
        /// source metadata must be in the model. For example, source keys A and B with only A in
        /// the model give "Not all keys are in the model".
        /// </summary>
        private static string TryCreateEditor(RowContainerIndex index, ModelMetadata metadata, out IndexedContainerEditor editor)
        {
            var modelKeySet = metadata.Fields
                .Where(item => item.Metadata.IsKey).Select(item => item.Metadata).ToHashSet();

            editor = null;

            if (metadata.ObjectId.ObjectType != ObjectType.DataSourceTable)
            {
                return $"Container contains [{metadata.ObjectId.ObjectType}], but only {ObjectType.DataSourceTable} is possible to edit";
            }

            if (!modelKeySet.Any())
            {
                return "There is no keys in the model";
            }

            if (metadata.Metadata.Fields.Any(item => item.IsKey && !modelKeySet.Contains(item)))
            {
                return "Not all keys are in the model";
            }

            editor = IndexedContainerEditor.Create(index, modelKeySet);
            // An empty string means the editor was created.
            return String.Empty;
        }
        #endregion

        /// <summary>
        /// Задать содержимое контейнера, очищает предыдущее
        /// </summary>
        /// <param name="rows">Новое содержимое</param>
        public void Load(IEnumerable<TModel> rows, CancellationToken cancellationToken = default)
        {
            // The stopwatch is started only when verbose logging is enabled.
            var sw = Log.IsVerboseEnabled()
                ? Log.StartStopwatch("UpdateIndexesData for {0}", (object)DefaultPlan.Key)
                :  StopwatchLogger.Empty;
            using (sw)
            {
                // LoadRows receives the new rows, and then every derived index is rebuilt from the
                // default index.
                IndManager.DefaultIndex.LoadRows(rows, cancellationToken);
                RebuildIndexes(cancellationToken);
            }
        }

        /// <summary>
        /// Обновить часть контейнера, если в старом диапазон находились записи с теми же ключами в loadRange, то удалить их
        /// </summary>
        /// <param name="loadRange">Диапазон данных, который необходимо очистить перед обновлением</param>
        /// <param name="rows">Новые записи</param>
        /// <exception cref="ArgumentNullException">rows</exception>
        public void Update(DateTimeRange loadRange, IEnumerable<TModel> rows, CancellationToken cancellationToken = default)
        {
            if (rows == null)
            {
                throw new ArgumentNullException(nameof(rows));
            }

            using (Log.StartStopwatch("UpdateValues for {0}", (object)DefaultPlan.Key))
            {
                // UpdateRows returns whether anything changed. When it returns false, the rebuild
                // is skipped.
                var isTimeModify = IndManager.DefaultIndex.UpdateRows(loadRange, rows, cancellationToken);
                if (isTimeModify)
                {
                    RebuildIndexes(cancellationToken);
                }
            }
        }

        /// <summary>
        /// Удалить строки в заданном диапазоне, если диапазон значений содержит бесконечность, то удаление идет по значению.
        /// </summary>
        /// <param name="deleteRange">Диапазон данных, который необходимо очистить</param>
        public void Delete(DateTimeRange deleteRange, CancellationToken cancellationToken = default)
        {
            // Indexes are rebuilt only when DeleteRows returns true.
            if (IndManager.DefaultIndex.DeleteRows(deleteRange, cancellationToken))
            {
                RebuildIndexes(cancellationToken);
            }
        }

        public void EditRows(IEnumerable<EditRow> rows, CancellationToken cancellationToken = default)
        {
            if (rows == null)
            {
                throw new ArgumentNullException(nameof(rows));
            }

            using (Log.StartStopwatch("EditRows for {0}", (object)DefaultPlan.Key))
            {
                // The editable check runs inside the timed block. A container without an editor
                // throws and includes the reason that TryCreateEditor recorded.
                if (ContainerEditor == null)
                {
                    throw new InvalidOperationException($"Container is not editable. {DisableEditReason}");
                }
                var isEdited = ContainerEditor.EditRows(rows);
                if (isEdited)
                {
                    RebuildIndexes(cancellationToken);
                }
            }
        }

        /// <summary>
        /// The rebuild runs in three steps: the editor's model-key index (skipped when there is no
        /// editor), then the index data, then the dimension indexes for the default plan's indexing
        /// depth. The last step is always timed in the log, whatever the verbose level.
        /// </summary>
        private void RebuildIndexes(CancellationToken cancellationToken = default)
        {
            using (ContainerEditor != null && Log.IsVerboseEnabled()
                ? Log.StartStopwatch("Update editor index for {0}", (object)DefaultPlan.Key)
                : StopwatchLogger.Empty)
            {
                ContainerEditor?.RebuildModelKeyIndex(Log);
            }

            using (Log.IsVerboseEnabled()
                ? Log.StartStopwatch("UpdateIndexesData for {0}", (object)DefaultPlan.Key)
                : StopwatchLogger.Empty)
            {
                IndManager.UpdateIndexesData(cancellationToken);
            }

            using (Log.StartStopwatch("DimensionIndex build for {0}, indexingDepth {1}", DefaultPlan.Key, DefaultPlan.IndexingDepth))
            {
                IndManager.RebuildDimensionIndexes(cancellationToken);
            }
        }

        /// <summary>
        /// Установить интервал, в котором находятся данные
        /// </summary>
        /// <param name="interval">Интервал</param>
        public DateTimeRange PinInterval(DateTimeRange interval)
        {
            // The call passes straight to the default index and returns the range that index
            // reports.
            return IndManager.DefaultIndex.PinInterval(interval);
        }

        /// <summary>
        /// Выборка данных
        /// </summary>
        /// <param name="interval">Фильтр даты и времени</param>
        /// <param name="filters">Фильтры dimensions</param>
        public IEnumerable<TModel> Select(DateTimeRange interval, RowContainerFilters<TModel> filters, string planKey = null, string rowTimeDimensionId = null, LogWriter log = null, CancellationToken cancellationToken = default)
        {
            // A single interval is wrapped in a one-element array so that both overloads share the
            // same path.
            return Select(new[] { interval }, filters, planKey, rowTimeDimensionId, log, cancellationToken);
        }

        /// <summary>
        /// Выборка данных
        /// </summary>
        /// <param name="intervals">Фильтр даты и времени</param>
        /// <param name="filters">Фильтры dimensions</param>
        public IEnumerable<TModel> Select(
            IEnumerable<DateTimeRange> intervals,
            RowContainerFilters<TModel> filters,
            string planKey = null,
            string rowTimeDimensionId = null,
            LogWriter log = null,
            CancellationToken cancellationToken = default)
        {
            var context = GetCalculationContext(intervals, filters, planKey, rowTimeDimensionId);
            var (container, ranges) = SelectRanges(context, log, cancellationToken);

            // Process filters from the context are applied row by row while copying, after the
            // range-level dimension filtering.
            return RangesToChunked(container.RowSets, ranges, context.Filters.ProcessFilters, cancellationToken);
        }

        private Tuple<IndexedContainer, IEnumerable<IndexInfo<int>>> SelectRanges(CalculationContext context, LogWriter log = null, CancellationToken cancellationToken = default)
        {
            // When the context asks for a time search, only the rows in the intervals are
            // searched. Otherwise every row set is taken, and the result is then narrowed by the
            // dimension filters.
            var foundRanges = context.IsFindRowsByTime
                ? FindRowsByTime(context.IndexedContainer, context.Intervals, log)
                : GetAllRows(context.IndexedContainer.RowSets);
            var ranges = ProcessFiltration(context.IndexedContainer, foundRanges, context.Filters, log, cancellationToken);

            return Tuple.Create(context.IndexedContainer, ranges);
        }

        /// <summary>
        /// Выбор последней записи
        /// </summary>
        public DateTime? GetLastDate(RowContainerFilters<TModel> filters, string planKey = null, string rowTimeDimensionId = null, LogWriter log = null, CancellationToken cancellationToken = default)
        {
            // The infinite range lets every row pass the time condition, so only the filters limit
            // the search.
            var context = GetCalculationContext(RowContainer.InfinityRange, filters, planKey, rowTimeDimensionId);

            using (log.IsVerboseEnabled()
                ? log.StartStopwatch("GetLastDate calculation for {0}, {1}", context.PlanKey, context.RowTimeDimensionId)
                : StopwatchLogger.Empty)
            {
                var (container, indexRanges) = SelectRanges(context, log, cancellationToken);

                var result = indexRanges.ToList();
                if (result.Count == 0)
                {
                    return null;
                }

                DateTime? maxRowTime = null;
                // Будем искать последний только в последнем контейнере
                var lastContainerIndex = result.Max(indexInfo => indexInfo.Value);
                foreach (var range in result.Where(item => item.Value == lastContainerIndex))
                {
                    // Range bounds are inclusive, so the loop runs up to and including End.
                    for (var index = range.Range.Start; index <= range.Range.End; index++)
                    {
                        // Можно брать все строки, т.к. после select строки уже отфильтрованные 
                        var newRowTime = container.GetRowTime(lastContainerIndex, index);
                        if (!maxRowTime.HasValue || maxRowTime < newRowTime)
                        {
                            maxRowTime = newRowTime;
                        }
                    }
                }
                return maxRowTime;
            }
        }

        /// <summary>
        /// Each range names a row set by its Value and an inclusive span of rows in it. The rows
        /// are copied in range order.
        /// </summary>
        internal static IList<TModel> RangesToChunked(
            IList<RowSet> rowSets,
            IEnumerable<IndexInfo<int>> ranges,
            RowContainerProcessFilterCollection<TModel> processFilters,
            CancellationToken cancellationToken = default)
        {
            if (rowSets == null)
            {
                throw new ArgumentNullException(nameof(rowSets));
            }

            if (ranges == null)
            {
                throw new ArgumentNullException(nameof(ranges));
            }

            if (processFilters == null)
            {
                throw new ArgumentNullException(nameof(processFilters));
            }

            var listOfRanges = ranges.ToList();
            // The count comes from the range sizes before process filtering, so it is an upper
            // bound used as the initial capacity.
            var totalElements = GetTotalElementsCount(listOfRanges);
            // Under 10,000 rows a plain List is used, and from 10,000 rows a ChunkedList is used.
            // For example, 9,999 rows give a List and 10,000 give a ChunkedList.
            var result = totalElements < ReaderCollectionConstMaxSize
                ? new List<TModel>(totalElements) as IList<TModel>
                : new ChunkedList<TModel>(totalElements);
            var overallCounter = 0;
            for (var rowSetIndex = 0; rowSetIndex < listOfRanges.Count; rowSetIndex++)
            {
                var continuousRows = listOfRanges[rowSetIndex];
                var models = rowSets[continuousRows.Value].Rows;
                var indInRowSet = continuousRows.Range.Start;
                while (indInRowSet <= continuousRows.Range.End)
                {
                    // Cancellation is checked on the first row and then every 1,000,000 rows
                    // across all ranges. When it is cancelled, EmptyModels is returned and the
                    // partial result is dropped.
                    if (overallCounter % SelectCancellationCheckFrequency == 0 && cancellationToken.IsCancellationRequested)
                    {
                        return EmptyModels;
                    }

                    // With no process filters, each row in the ranges is added without being
                    // checked.
                    if (processFilters.IsEmpty || processFilters.SatisfyAll(models[indInRowSet]))
                    {
                        result.Add(models[indInRowSet]);
                    }

                    indInRowSet++;
                    overallCounter++;
                }
            }
            return result;
        }

        #region Static

        private const int LoadCancellationPeriod = 10;
        /// <summary>
        /// This is how many rows RangesToChunked copies between cancellation checks.
        /// </summary>
        private const int SelectCancellationCheckFrequency = 1000000;
        /// <summary>
        /// This capacity is used when the default plan gives no positive DataCollectionCapacity.
        /// </summary>
        private const int DefaultDataCollectionCapacity = 1000000;
        private const int DefaultIndexDictionaryCapacity = 1000;
        private const int DefaultDimensionIndexDictionaryCapacity = 1000;
        private const int DataCollectionOverheadThreshold = 10;
        /// <summary>
        /// This is the row count at which RangesToChunked switches from List to ChunkedList.
        /// </summary>
        private const int ReaderCollectionConstMaxSize = 10000;
        private const int MinRowsPerDimensionValueForEfficientGrouping = 100;

        #endregion
    }
}
