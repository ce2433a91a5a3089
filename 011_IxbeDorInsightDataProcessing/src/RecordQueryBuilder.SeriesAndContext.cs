/*
 * Models the columns of a record query and the settings it runs under. A Series is built from a
 * drill-down or an aggregation column against a RecordDocument: it resolves the column's dimension
 * item, an optional translation-table item, the aggregation type and any weight field, and exposes
 * a SeriesKey and a CanSort check. QueryContext chooses which connection serves the on-demand base
 * query and which serves results, and whether row counts are computed in the same query. The
 * builder methods decide whether paging can be pushed into an on-demand query and check records
 * that use R functions. A comparer for sort expressions is also defined here.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DataProcessing.R;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using Microsoft.VisualBasic;

namespace IxbeDor.Insight.DataProcessing
{
    internal sealed partial class RecordQueryBuilder
    {
        /// <summary>
        /// One output column of a query level, keyed by SeriesKey. Both public constructors run the
        /// private one first, so Title, Value, Translation, IsMandatory and a default
        /// MathExpression aggregation are set before the drill-down or aggregation specifics are
        /// applied.
        /// </summary>
        [DebuggerDisplay("{Title}({DimensionId})")]
        internal sealed class Series
        {
            private Series(
                RecordDocument record,
                ReaderColumn column,
                Func<Guid, TranslationTable> getTranslation = null)
            {
                if (column == null) throw new ArgumentNullException("column");
                if (record == null) throw new ArgumentNullException("record");

                Title = column.Title;
                // This default is what drill-downs keep; the aggregation constructor replaces it
                // only when the column has a roll-up.
                Aggregation = EStatementType.MathExpression;
                IsMandatory = column.IsMandatory;
                // Null when the record has no item with the column's name, which makes
                // HasDimension false and affects CanSort.
                Value = record.Items.GetItemOrDefault(column.Name);
                Translation = GetTranslationField(column, getTranslation);
            }

            public Series(
                ColumnDrillDown drillDown,
                RecordDocument record,
                Func<Guid, TranslationTable> getTranslation,
                bool isAdditional = false)
                : this(record, drillDown, getTranslation)
            {
                if (drillDown == null) { throw new ArgumentNullException("drillDown"); }

                // A drill-down key carries only the name, with no translation field, display text
                // or referenced field, and is always MathExpression, the same key CreateKey builds
                // for a drill-down.
                Key = new SeriesKey(drillDown.Name, null, EStatementType.MathExpression, null, null);
                IsAdditional = isAdditional;

                var (hasField, hasDirect) = CheckFieldAndDirect(record, drillDown.Name);
                // A drill-down with no field behind it is constant, which CanSort treats as
                // unsortable unless the derivation has a direct expression.
                IsConstant = !hasField;
                HasDirect = hasDirect;
                Weight = null;
            }

            public Series(ColumnAggregation aggregation,
                RecordDocument record,
                Func<Guid, TranslationTable> getTranslation,
                bool toRecord = false)
                : this(record, aggregation, getTranslation)
            {
                // The key can disagree with Aggregation: with toRecord the key stays
                // MathExpression, while Aggregation below still takes the roll-up type.
                Key = CreateAggregationKey(record, aggregation, toRecord, getTranslation);
                IsTranslationSeries = aggregation.IsTranslationTable();

                if (aggregation.HasAggregation())
                {
                    var rollUp = aggregation.RollUpMethod;
                    var dimensionItem = record.Items.GetItemOrDefault(aggregation.Name);
                    var translation = GetTranslationField(aggregation, getTranslation) ?? dimensionItem;
                    // With neither a translation item nor a dimension item there is no type to
                    // check, so the roll-up type is used as is; otherwise RecordRollUpHelper
                    // adapts it to the item's type.
                    Aggregation = translation == null ? rollUp.RollUpType : RecordRollUpHelper.GetSuitableAggregation(translation.Type, rollUp.RollUpType);
                    if (!string.IsNullOrEmpty(rollUp.ReferencedField))
                    {
                        // Weight stays null unless the roll-up names a referenced field, and is
                        // also null if the record has no item with that name.
                        Weight = record.Items.GetItemOrDefault(rollUp.ReferencedField);
                    }
                }

                var (hasField, hasDirect) = CheckFieldAndDirect(record, aggregation.Name);
                // Aggregations count as constant only in record mode; for grouped results they are
                // never constant, whatever CheckFieldAndDirect reports.
                IsConstant = !hasField && toRecord;
                HasDirect = hasDirect;

                ResultFilter = aggregation.ResultFilter;
            }

            public SeriesKey Key { get; }

            public string Title { get; }

            public bool IsTranslationSeries { get; }

            public string DimensionId => Key.DimensionId;

            public string ColumnName => this.DimensionId.Or(Title);

            public bool IsAdditional { get; }

            public bool IsMandatory { get; }

            public DimensionItem Weight { get; }

            public DimensionItem Value { get; }

            public DimensionItem Translation { get; }

            public EStatementType Aggregation { get; }

            public FilterValue ResultFilter { get; }

            public string DisplayText => Key.Text;

            private bool IsConstant { get; }

            private bool HasDirect { get; }

            /// <summary>
            /// Gives callers the key a column would get without building a Series. Any column that
            /// is not a ColumnDrillDown must be a ColumnAggregation, or the cast throws
            /// InvalidCastException.
            /// </summary>
            internal static SeriesKey CreateKey(RecordDocument record, ReaderColumn column, bool toRecord, Func<Guid, TranslationTable> getTranslation = null)
            {
                if (column is ColumnDrillDown drilldown)
                {
                    return new SeriesKey(drilldown.Name, null, EStatementType.MathExpression, null, null);
                }

                return CreateAggregationKey(record, (ColumnAggregation)column, toRecord, getTranslation);
            }

            private static SeriesKey CreateAggregationKey(RecordDocument record, ColumnAggregation column, bool toRecord, Func<Guid, TranslationTable> getTranslation = null)
            {
                if (record == null) { throw new ArgumentNullException("record"); }
                if (column == null) { throw new ArgumentNullException("column"); }

                var dimensionId = column.Name;
                // A translation-table column with an empty name is bound to the record item whose
                // translation table has the same Id, and that item's Id becomes the key's
                // dimension; with no such item an ArgumentException is thrown.
                if (column.IsTranslationTable() && string.IsNullOrEmpty(dimensionId))
                {
                    var sourceDimension = record.Items.FirstOrDefault(item => item.TranslationTable?.Id == column.Translation.ObjectId.Id);
                    if (sourceDimension == null)
                        throw new ArgumentException(string.Format("Can not find source dimension for {0} {1}.", "TranslationTable", column.Translation.ObjectId));

                    dimensionId = sourceDimension.Id;
                }

                // Only grouped (not toRecord) aggregations put a roll-up type, display text and
                // referenced field into the key. For example, SUM and AVG over one dimension get
                // different types in their keys here, while in record mode both get
                // MathExpression.
                if (column.HasAggregation() && !toRecord)
                {
                    var rollUp = column.RollUpMethod;
                    var dimensionItem = record.Items.GetItemOrDefault(dimensionId);
                    var translation = GetTranslationField(column, getTranslation) ?? dimensionItem;
                    var type = translation == null ? rollUp.RollUpType : RecordRollUpHelper.GetSuitableAggregation(translation.Type, column.RollUpMethod.RollUpType);
                    var displayText = column.RollUpMethod.DisplayText;
                    return new SeriesKey(dimensionId, column.Translation?.FieldName, type, displayText, rollUp.ReferencedField);
                }

                return new SeriesKey(dimensionId, column.Translation?.FieldName, EStatementType.MathExpression, null, null);
            }

            /// <summary>
            /// Reports whether the dimension is backed by a field of the record and whether its
            /// on-demand derivation contains a direct expression.
            /// </summary>
            private static (bool hasField, bool hasDirect) CheckFieldAndDirect(RecordDocument record, string dimensionId)
            {
                if (record == null) { throw new ArgumentNullException("record"); }
                if (dimensionId == null) { throw new ArgumentNullException("dimensionId"); }

                // On a record that is not on-demand, either an item or a link is enough. On an
                // on-demand record an item alone does not count, and the check goes on to the
                // link.
                if (record.Items.Contains(dimensionId) && !record.IsOnDemand())
                {
                    return (true, false);
                }

                var link = record.FindLink(dimensionId);
                if (link != null)
                {
                    if (!record.IsOnDemand())
                    {
                        return (true, false);
                    }

                    // A link without a derived field still counts as a field, with no direct part.
                    var derivedField = link.DerivedField(record);
                    if (derivedField == null)
                    {
                        return (true, false);
                    }

                    var hasField = false;
                    var hasDirect = false;

                    // Walks the derivation: any event operand sets hasField and any direct
                    // expression sets hasDirect, so both, either or neither can end up true.
                    new StatementVisitor
                    {
                        EventOperandAction = item => { hasField = true; },
                        DirectExpressionAction = item => { hasDirect = true; }
                    }
                    .Visit(derivedField.TransformationExpression);

                    return (hasField, hasDirect);
                }

                // Reached when there is no link, including an on-demand record that has the item
                // but no link.
                return (false, false);
            }

            /// <summary>
            /// Returns null when the column has no translation or no lookup delegate is passed.
            /// Otherwise it reads the item named by the translation's field name, with
            /// DimensionName as the alternative passed to Or, and returns a clone that is given a
            /// reference to its table, so the reference is set on the clone and not on the item
            /// that was looked up.
            /// </summary>
            private static DimensionItem GetTranslationField(ReaderColumn column, Func<Guid, TranslationTable> getTranslation = null)
            {
                if (column == null) { throw new ArgumentNullException("column"); }
                if (!column.HasTranslation() || getTranslation == null) { return null; }

                var translationTable = getTranslation(column.Translation.ObjectId.Id);

                var dimensionName = column.Translation.FieldName.Or(DimensionName);

                var result = translationTable.Items.GetItemOrDefault(dimensionName);
                if (result != null)
                {
                    result = result.Clone();
                    result.TranslationTable = new DocumentReference<TranslationTable>(translationTable);
                }

                return result;
            }

            public bool HasTranslation => Translation != null;

            public bool HasFilter => ResultFilter != null;

            public bool HasDimension => Value != null;

            /// <summary>
            /// True for drill-downs and for aggregation columns without a roll-up, unless the
            /// column is a translation series.
            /// </summary>
            public bool IsDrillDown => Aggregation == EStatementType.MathExpression && !IsTranslationSeries;

            /// <summary>
            /// Case and condition statements count as non-aggregates here, like MathExpression.
            /// </summary>
            public bool HasAggregation
            {
                get { return Aggregation != EStatementType.MathExpression && Aggregation != EStatementType.CaseConditionStatement && Aggregation != EStatementType.ConditionStatement; }
            }

            /// <summary>
            /// Three gates must pass before the database is asked: the aggregation is not a case
            /// condition, unless toRecord is set; the series is not constant, or it has a direct
            /// expression; and it has a dimension, a translation or an aggregation. Failing any of
            /// them returns false.
            /// </summary>
            public bool CanSort(ConnectionInformation connection, bool toRecord = false)
            {
                if (connection == null) { throw new ArgumentNullException("connection"); }

                var item = Value ?? Translation;

                if (Aggregation != EStatementType.CaseConditionStatement || toRecord)
                {
                    if (!IsConstant || HasDirect)
                    {
                        if (HasDimension || HasTranslation || HasAggregation)
                        {
                            // A pure aggregate with neither Value nor Translation is always
                            // sortable; otherwise the database decides for the item's type. item
                            // is not null here, because one of the two is present.
                            return (!HasDimension && !HasTranslation) || DBManager.CanOrderBy(connection, item.Type.ToDbType());
                        }
                    }
                }

                return false;
            }
        }

        internal sealed partial class Level : KeyedItemCollection<SeriesKey, Series>
        {
            public ReadOnlyCollection<ColumnDrillDown> DrillDowns { get; private set; }
        }

        /// <summary>
        /// Per-query settings: the connection for the on-demand base query, the connection for
        /// results, whether total row counts are computed in the same query, and the R function
        /// mappings.
        /// </summary>
        [DebuggerDisplay("{Type}, CalcultateTotalAmount:{CalcultateTotalAmountInPlace}")]
        internal sealed class QueryContext
        {
            public QueryContext(
                EQueryType type,
                RecordDocument record,
                ReaderParameters parameters,
                bool needPagging,
                OnDemandRecordQueryResult onDemandResult = null,
                IEnumerable<RFunctionMapping> rFunctionMappings = null,
                OnDemandTables onDemandTables = null)
            {
                if (record == null) { throw new ArgumentNullException("record"); }
                if (parameters == null) { throw new ArgumentNullException("parameters"); }

                Type = type;
                RFunctionMappings = rFunctionMappings.ToReadOnlyList();

                OnDemandResult = onDemandResult;

                var resultConnection = parameters.ConnectionInformation;
                var onDemandConnection = record.GetOnDemandConnection(resultConnection, onDemandTables);
                // Only the two on-demand query types keep a separate OnDemandConnection. For the
                // others, results are read from the on-demand connection when an on-demand result
                // exists and the result connection reports it cannot make a single query with it;
                // otherwise the parameters' connection is used.
                switch (type)
                {
                    case EQueryType.OnDemandBase:
                    case EQueryType.OnDemandPagging:
                        OnDemandConnection = onDemandConnection;
                        ResultConnection = resultConnection;
                        break;
                    default:
                        OnDemandConnection = null;
                        ResultConnection = onDemandResult != null && !resultConnection.CanMakeSingleQuery(onDemandConnection)
                                ? onDemandConnection
                                : resultConnection;
                        break;
                }

                // & binds tighter than &&, so this reads: in-place mode and paging are both
                // required, plus row-count support on ResultConnection's database for types other
                // than OnDemandPagging, or on OnDemandConnection's database for OnDemandPagging,
                // the only case in which OnDemandConnection is read.
                CalcultateTotalAmountInPlace = parameters.CalculateRowCountMode == CalculateRowCountMode.Inplace &
                                               needPagging &&
                                               (
                                                   (parameters.IsCalculateRowCountSupported(ResultConnection.DatabaseType) && (Type != EQueryType.OnDemandPagging)) ||
                                                   ((Type == EQueryType.OnDemandPagging) && parameters.IsCalculateRowCountSupported(OnDemandConnection.DatabaseType))
                                                );
            }

            public EQueryType Type { get; }

            public OnDemandRecordQueryResult OnDemandResult { get; }

            public ConnectionInformation OnDemandConnection { get; }

            public ConnectionInformation ResultConnection { get; }

            public bool CalcultateTotalAmountInPlace { get; }

            public IReadOnlyCollection<RFunctionMapping> RFunctionMappings { get; }

            public bool HasRFunctions => RFunctionMappings.Any();
        }

        /// <summary>
        /// Decides whether paging can be applied inside the on-demand query. Each check below is a
        /// veto, taken in order, and true is returned only when all of them pass.
        /// </summary>
        private bool CanApplyPaggingForOnDemand(Level level)
        {
            if (level == null) throw new ArgumentNullException("level");
            if (HasRFunctions) return false;

            if (Parameters.SingleQueryOptimizationMode == SingleQueryOptimizationMode.None)
                return false;

            // In grouped mode (not ToRecords), any series with a translation that is not a
            // drill-down, additional ones included, rules it out.
            var hasPk = level.GetIncludeAdditional().Where(item => !level.ToRecords && item.HasTranslation && !item.IsDrillDown).Select(item => 1).Any();
            if (hasPk)
                return false;

            var hasPrimaryTranslationDependency = HasPrimaryTranslationDependency(level);
            if (hasPrimaryTranslationDependency)
                return false;

            var pagging = level.Pagging;
            if (!pagging)
                return false;

            var onDemandConnection = Record.GetOnDemandConnection(Parameters);
            // IsDataLoad allows it even when the on-demand database lacks single-query support.
            var canMakeSingleQuery = HasSingleQuerySupport(onDemandConnection.DatabaseType) || IsDataLoad;
            if (!canMakeSingleQuery)
                return false;

            // Each DimensionId may appear only once among the level's series, so for example
            // SUM(X) and COUNT(X) in one level rule it out.
            return level.GroupBy(item => item.DimensionId).All(item => item.Count() == 1);
        }

        /// <summary>
        /// Looks at both the level's series and its Additional ones. Sort entries are matched first
        /// by key through GetSeriesOrNull and then by name among Additional, and drill-downs that
        /// have a SourceSeries are skipped.
        /// </summary>
        private bool HasPrimaryTranslationDependency(Level level)
        {
            if (level == null) { throw new ArgumentNullException("level"); }

            // check if selection (where condtion) depend to primary translation with the join
            var columnWithFilterAndTranslation = Parameters.FinalFilters
                .Select(item => new { item, series = level.FirstOrDefault(column => column.DimensionId == item.Key) ?? level.Additional.FirstOrDefault(column => column.DimensionId == item.Key) })
                .Where(a => a.series != null && a.series.HasTranslation)
                .Select(a => 1);
            if (columnWithFilterAndTranslation.Any())
            {
                return true;
            }

            // check if result (aggregate) depend to primary translationt with the join
            var aggregationTranslationQuery = level.GetIncludeAdditional().Where(item => item.HasTranslation && item.HasFilter)
                .Select(item => 1);
            if (aggregationTranslationQuery.Any())
            {
                return true;
            }

            // check if sorting depend to primary translation with the join
            var drilledTranslationFilterQuery = Parameters.Sorting
                .Select(item => new { item, drilldown = item.Key as ColumnDrillDown })
                .Where(a => a.drilldown?.SourceSeries == null && a.item.Value.ByTranslation)
                .Select(a => new { a.item, series = level.GetSeriesOrNull(a.item.Key) ?? level.Additional.FirstOrDefault(column => column.DimensionId == a.item.Key.Name) })
                .Where(a => a.series != null && a.series.HasTranslation)
                .Select(a => 1);

            return drilledTranslationFilterQuery.Any();
        }

        /// <summary>
        /// Returns false when the record has no R functions, so a null provider is accepted in that
        /// case. Otherwise it requires an on-demand record, a non-union DB mapping and a provider,
        /// throwing ArgumentException for the first one that fails, in that order.
        /// </summary>
        private static bool CheckRFunctionConditions(RecordDocument record, RProvider rprovider)
        {
            if (record == null) { throw new ArgumentNullException("record"); }
            if (!record.HasRFunctions()) { return false; }

            if (!record.IsOnDemand())
                throw new ArgumentException(string.Format("Record '{0}' has {1} but it's not OnDemand.", record.DBName, "RFunction"));

            if (record.DBMapping.IsUnionRecord())
                throw new ArgumentException(string.Format("Record '{0}' with {1} has {2}.", record.DBName, "RFunction", "SqlUnion"));

            if (rprovider == null)
                throw new ArgumentException(string.Format("Record '{0}' has {1} but {2} is not specified.", record.DBName, "RFunction", "RProvider"));

            return true;
        }

        /// <summary>
        /// Two sort entries are equal when their options, expression type and expression match. ==
        /// on the ISqlExpression interface compares references, so separate but identical-looking
        /// expressions stay distinct. The hash XORs the same three parts.
        /// </summary>
        private static readonly IEqualityComparer<Tuple<ITypedExpression<ISqlExpression>, SortOptions>> SortExpressionsComparer =
            Comparers.Create<Tuple<ITypedExpression<ISqlExpression>, SortOptions>>(
                (f, s) => f.Item2.Equals(s.Item2) && f.Item1.Type == s.Item1.Type && f.Item1.Expression.As<ISqlExpression>() == s.Item1.Expression.As<ISqlExpression>(),
                item => item.Item2.GetHashCode() ^ item.Item1.Type.GetHashCode() ^ item.Item1.Expression.As<ISqlExpression>().GetHashCode());
    }
}
