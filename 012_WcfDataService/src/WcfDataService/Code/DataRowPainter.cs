/*
 * Works out which cell painting item, if any, applies to each cell of result rows, and which item
 * marks a whole row. A DataRowPainter is made through one of the Create overloads. Each builds a
 * PainterContext once, mapping every requested series id to the series found in the component
 * definition, the column positions where it occurs and a value type taken from its record or
 * translation table. PaintCells walks every data row and then the total row, and gives each column
 * of a painted series the first painting item whose condition holds. GetExpressionResult tests
 * that condition: it handles the null checks and collection values, then casts the values to the
 * series type and evaluates a FilterValue.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataProcessing;

namespace WcfDataService.Code
{
    /// <summary>
    /// Paints DataRows based on PaintingItem
    /// </summary>
    internal sealed class DataRowPainter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataRowPainter"/> class.
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// context is null.
        /// </exception>
        private DataRowPainter(PainterContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            this.Context = context;
        }

        /// <summary>
        /// Built once by Create and read for every row painted, so all rows are judged against the
        /// same series layout, filter and parameter defaults.
        /// </summary>
        private PainterContext Context {get;}

        /// <summary>
        /// Paints the specified DataRow cells.
        /// </summary>
        /// <param name="componentData">
        /// The component Data.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Data is null.
        /// </exception>
        public void PaintCells(ComponentData componentData)
        {
            if (componentData == null)
            {
                throw new ArgumentNullException("componentData");
            }

            // Data rows are painted before the total row; a missing total row is skipped rather
            // than raising the null check of the row overload.
            componentData.DataRows.ForEach(this.PaintCells);
            if (componentData.TotalRow != null)
            {
                this.PaintCells(componentData.TotalRow);
            }
        }

        /// <summary>
        /// Paints the specified DataRow cells.
        /// </summary>
        /// <param name="row">
        /// The row Responce.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// row is null.
        /// </exception>
        public void PaintCells(RowData row)
        {
            // Handle null
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            // Series whose id was not found in the component definition were dropped when the
            // context was built, so their columns are never painted.
            foreach (var serie in this.Context.Series)
            {
                var description = this.Context.SeriesDescriptions[serie.SeriesId];
                // A series with no painting items leaves its cells untouched, keeping whatever
                // painting item they already hold.
                if (serie.DataDefinition.CellPaintingItems.Count <= 0)
                {
                    continue;
                }
                // The Key of each pair is used as the cell position and the Value as the ordinal
                // of that occurrence within Indexes. Positions past the end of a shorter row are
                // skipped, so a row with 3 cells ignores an occurrence at column 5.
                foreach (var indexItem in description.Indexes.Indexed().Where(item => item.Key < row.Cells.Count)) 
                {
                    // The order of CellPaintingItems is a priority: the first item whose condition
                    // holds wins. When none holds, null is stored below, which clears any earlier
                    // painting of that cell.
                    var paintingItem = serie.DataDefinition.CellPaintingItems.FirstOrDefault(item => this.IsAppropriatePaintingItem(row, description, item, indexItem.Value));

                    // For SaAnalysis components every series takes part in row painting, not just
                    // items flagged WholeRow; a null item then leaves the row painting unchanged.
                    if (paintingItem?.WholeRow == true || this.Context.ComponentType == EComponentType.SaAnalysis)
                    {
                        // The first row painting item set wins: a later series or column cannot
                        // replace it, even with a different item.
                        row.RowPaintingItem = row.RowPaintingItem ?? paintingItem;
                    }

                    row.Cells[indexItem.Key].CellPaintingItem = paintingItem;
                }
            }
        }

        /// <summary>
        /// Tests one painting item against the cell at a given occurrence of a series. indexShift
        /// is the ordinal of that occurrence, so with series A at columns 2 and 5, ordinal 1 means
        /// column 5.
        /// </summary>
        private bool IsAppropriatePaintingItem(RowData row, SeriesDescription description, CellPaintingItem paintingItem, int indexShift)
        {
            // Handle null
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            if (description == null)
            {
                throw new ArgumentNullException("description");
            }

            if (paintingItem == null)
            {
                throw new ArgumentNullException("paintingItem");
            }

            var index = description.Indexes[indexShift];
            var cell = row.Cells[index];

            // We should use RawResult only in one case. When it's series of type Parameter. 
            var value = cell.RawValue ?? cell.RawResult;

            // A series whose type could not be determined is compared as text.
            var type = description.SeriesType ?? ETypeKind.Text;

            switch (paintingItem.SeriesPaintingType)
            {
                // A series may be compared to a value presented by another series that is also in the Serie Dictionary. It is applicable for all types of series.
                case ESeriesPaintingType.SeriesValue:
                    var firstSeriesDescSeries = this.Context.SeriesDescriptions.GetValueOrDefault(paintingItem.SeriesId);
                    // The compared series is matched by the same ordinal: with A at columns 2 and
                    // 5 and B at 3 and 6, ordinal 1 of A compares with column 6. If B is absent
                    // from the context, has fewer occurrences, or that column is beyond the row,
                    // the item does not apply.
                    if (firstSeriesDescSeries == null || firstSeriesDescSeries.Indexes.Count <= indexShift || firstSeriesDescSeries.Indexes[indexShift] >= row.Cells.Count)
                    {
                        return false;
                    }
                    var firstSeriesIndex = firstSeriesDescSeries.Indexes[indexShift];
                    var firstSeriesCell = row.Cells[firstSeriesIndex];

                    var secondSeriesDesc = this.Context.SeriesDescriptions.GetValueOrDefault(paintingItem.SecondSeriesId);
                    // The second series is optional; when it cannot be resolved the same way, a
                    // null second value is passed and a one-value filter is built.
                    var secondSeriesCell = secondSeriesDesc != null && secondSeriesDesc.Indexes.Count > indexShift && secondSeriesDesc.Indexes[indexShift] < row.Cells.Count
                                               ? row.Cells[secondSeriesDesc.Indexes[indexShift]]
                                               : null;

                    // The other series' cells are compared by RawResult, while the painted cell
                    // uses RawValue first.
                    return GetExpressionResult(paintingItem.FilterType, type, value, firstSeriesCell.RawResult, secondSeriesCell?.RawResult);

                // A series may be compare to static values. Lower field should contains one or two values (values of the same type as for painted series).
                case ESeriesPaintingType.StaticValue:
                    return GetExpressionResult(paintingItem.FilterType, type, value, paintingItem.Value, paintingItem.SecondValue);

                // A series may be compare to value of parameter filter.
                case ESeriesPaintingType.DimensionValue:
                    // Throws ArgumentNullException if the context has no filter; a missing
                    // parameter id gives a null value.
                    var parameterValue = this.GetParameterValue(this.Context.Filter, paintingItem.ParameterId);
                    var secondParameterValue = this.GetParameterValue(this.Context.Filter, paintingItem.SecondParameterId);

                    return GetExpressionResult(paintingItem.FilterType, type, value, parameterValue, secondParameterValue);

                // With no comparison values only None, IsNotNull and IsNullOrEmpty can succeed,
                // because every other filter type returns false on a null first value.
                default:
                    return GetExpressionResult(paintingItem.FilterType, type, value);
            }
        }

        /// <summary>
        /// Gets the value of the parameter from the filter or its default value.
        /// </summary>
        /// <returns>value. </returns>
        private object GetParameterValue(DimensionFilter filter, Guid parameterId)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            // An empty id means the painting item names no parameter, so no default lookup is
            // made.
            if (parameterId == Guid.Empty)
            {
                return null;
            }

            // Get value, if target parameter presented in filter
            var paramId = parameterId.ToString();
            // The filter's dimension id is compared with the Guid's default string form. If the
            // dimension is missing or has no values, the project's memoized default value is used,
            // which is null when the project has no such parameter.
            var result = filter.ParameterValues.FirstOrDefault(filterValues => filterValues.DimensionId == paramId)?.Values.FirstOrDefault()?.Id 
                        // Get default value, if target parameter not presented in filter, but contains default value 
                        ?? this.Context.GetParameterDefaultValue(parameterId);

            return result;
        }

        /// <summary>
        /// Null checks come first because they need no comparison value; all other filter types
        /// fail when either the tested value or the first value is null.
        /// </summary>
        private static bool GetExpressionResult(EFilterType filterType, ETypeKind type, object test, object firstValue = null, object secondValue = null)
        {
            // If null value found and expected to find otherwise alert flag set.
            if (filterType == EFilterType.None)
            {
                return true;
            }

            if (filterType == EFilterType.IsNotNull)
            {
                return test != null;
            }

            if (filterType == EFilterType.IsNullOrEmpty)
            {
                // Only null or an empty string count as empty here; whitespace or an empty
                // collection does not.
                return test == null || Equals(test, string.Empty);
            }

            if (test == null || firstValue == null)
            {
                return false;
            }

            // Here are processed case, when one of filter value is collections.
            var firstValueCollection = firstValue as IEnumerable<object>;
            // A collection as first value matches Equal and WhereIn when any element matches, and
            // the other types only when every element matches (an empty collection then matches).
            if (firstValueCollection != null)
            {
                // Each element is tested by a recursive call with the same second value, so a null
                // element fails unless the filter type is one of the null checks. A string is not
                // an IEnumerable<object>, so it is never split into characters.
                return filterType == EFilterType.Equal || filterType == EFilterType.WhereIn
                    ? firstValueCollection.Any(item => GetExpressionResult(filterType, type, test, item, secondValue))
                    : firstValueCollection.All(item => GetExpressionResult(filterType, type, test, item, secondValue));
            }

            // All three values are cast to the series type before comparing, so, for example, a
            // static number stored as text can be compared with a numeric cell.
            TypeConversion.TryCastObjectToType(test, type, out test);
            TypeConversion.TryCastObjectToType(firstValue, type, out firstValue);
            TypeConversion.TryCastObjectToType(secondValue, type, out secondValue);

            // A null second value selects the one-value FilterValue constructor; range-style
            // filters need both values.
            var filterValue = secondValue == null ? new FilterValue(filterType, firstValue) : new FilterValue(filterType, firstValue, secondValue);

            // The comparison is evaluated with the MicrosoftOledb database type.
            return filterValue.IsSatisfy(test, EDatabaseType.MicrosoftOledb);
        }

        /// <summary>
        /// Returns new instance of DataRowPainter for RequestConfiguration.
        /// </summary>
        /// <param name="configuration">
        /// The configuration.
        /// </param>
        /// <param name="project">
        /// Project
        /// </param>
        /// <returns>
        /// New instance of DataRowPainter
        /// </returns>
        public static DataRowPainter Create(DataRequestConfiguration configuration, Project project, EComponentType? componentType = null)
        {
            // A supplied componentType overrides the one stored in the request.
            return new DataRowPainter(PainterContext.Create(configuration, project, componentType));
        }

        /// <summary>
        /// Returns new instance of DataRowPainter for ProcessConfiguration.
        /// </summary>
        /// <param name="configuration">
        /// The configuration.
        /// </param>
        /// <param name="project">
        /// Project
        /// </param>
        /// <returns>
        /// New instance of DataRowPainter
        /// </returns>
        public static DataRowPainter Create(ProcessConfiguration configuration, Project project)
        {
            // Process configurations are always painted with the Process component type, and the
            // process reference is kept in the context.
            return new DataRowPainter(PainterContext.Create(configuration, project));
        }

        /// <summary>
        /// Immutable after Create: the setters are private and the collections read-only, so one
        /// context can be shared by all rows.
        /// </summary>
        private sealed class PainterContext
        {
            private PainterContext()
            {
            }

            public ReadOnlyCollection<BaseSeries> Series { get; private set; }

            public ReadOnlyDictionary<Guid, SeriesDescription> SeriesDescriptions { get; private set; }

            public BaseDataDefinition DataDefinition { get; private set; }

            public DimensionFilter Filter { get; private set; }

            public EComponentType ComponentType { get; private set; }

            public DocumentReference<Process> Process { get; private set; }

            /// <summary>
            /// Maps a parameter id to its project default, memoized per id.
            /// </summary>
            public Func<Guid, object> GetParameterDefaultValue { get; private set; }

            public static PainterContext Create(DataRequestConfiguration request, Project project, EComponentType? componentType = null)
            {
                // Handle null.
                if (request == null)
                {
                    throw new ArgumentNullException("request");
                }

                // Series ids are taken in filter order; their positions in this list become the
                // column positions of the cells.
                var seriesIds = request.SeriesFilters.Select(item => item.SeriesId).ToList();
                var dataDefinition = request.ComponentDefinition;
                var filter = request.CommonFilters;

                // When no component type is supplied, the request's own type is used.
                return Create(seriesIds, dataDefinition, filter, componentType ?? request.ComponentType, project);
            }

            public static PainterContext Create(ProcessConfiguration configuration, Project project)
            {
                if (configuration == null)
                {
                    throw new ArgumentNullException("configuration");
                }

                return Create(configuration.SeriesIds, configuration.ComponentDefinition, configuration.Filter, EComponentType.Process, project, configuration.Process);
            }

            /// <summary>
            /// Builds the shared context from series ids in column order. A null filter is accepted
            /// here but makes DimensionValue painting throw later.
            /// </summary>
            public static PainterContext Create(IList<Guid> seriesIds, BaseDataDefinition dataDefinition, DimensionFilter filter, EComponentType? componentType, Project project, DocumentReference<Process> process = null)
            {
                if (seriesIds == null)
                {
                    throw new ArgumentNullException("seriesIds");
                }

                if (dataDefinition == null)
                {
                    throw new ArgumentNullException("dataDefinition");
                }

                // Record and translation table lookups are memoized per id, so series sharing a
                // record or table trigger a single project lookup.
                var getRecord = Lambda.Memoize<ObjectId, RecordDocument>(recordId => project.Records[recordId]);
                var getTranslation = Lambda.Memoize<ObjectId, TranslationTable>(translationId => project.TranslationTables[translationId]);

                // Positions are grouped by series id, so the ids [A, B, A] give A the positions
                // [0, 2] and B [1]. Ids the data definition cannot resolve are dropped here.
                var seriesDict = (from seriesPair in seriesIds.Indexed().GroupBy(item => item.Key, item => item.Value)
                                    let baseSeries = dataDefinition.FindSeries(seriesPair.Key)
                                    where baseSeries != null
                                    select new { baseSeries, indexes = seriesPair.ToList() }).ToList();

                // This query is lazy; GetSeriesType runs once per series when ToReadOnlyDictionary
                // enumerates it below.
                var seriesDescriptions = from item in seriesDict
                                            let type = GetSeriesType(item.baseSeries, getRecord, getTranslation)
                                            let description = new SeriesDescription(type, item.indexes)
                                            select Pair.Create(item.baseSeries.SeriesId, description);

                var result = new PainterContext
                {
                    Series = seriesDict.Select(item => item.baseSeries).ToReadOnlyList(),
                    SeriesDescriptions = seriesDescriptions.ToReadOnlyDictionary(),
                    DataDefinition = dataDefinition,
                    Filter = filter,
                    ComponentType = componentType ?? EComponentType.None,
                    Process = process,
                    GetParameterDefaultValue = Lambda.Memoize<Guid, object>(parameterId => project.GetParameter(parameterId)?.DefaultValue)
                };

                return result;
            }

            /// <summary>
            /// Returns null when the type cannot be determined, including whenever any lookup or
            /// cast throws, and callers then compare as text. The order of checks matters: a metric
            /// group series is Number before any other test applies.
            /// </summary>
            private static ETypeKind? GetSeriesType(BaseSeries series, Func<ObjectId, RecordDocument> getRecord, Func<ObjectId, TranslationTable> getTranslation)
            {
                // Handle null.
                if (series == null)
                {
                    throw new ArgumentNullException("series");
                }

                if (getRecord == null)
                {
                    throw new ArgumentNullException("getRecord");
                }

                if (getTranslation == null)
                {
                    throw new ArgumentNullException("getTranslation");
                }

                try
                {
                    if (ComponentsHelper.IsMetricGroupSeries(series))
                    {
                        return ETypeKind.Number;
                    }
                    if (series is ITTSeries translationSeries)
                    {
                        if (translationSeries.TranslationTable != null)
                        {
                            var translation = getTranslation(translationSeries.TranslationTable.ObjectId());
                            // Uses the type of the translation attribute named by the series,
                            // falling back to text when the table lacks that attribute.
                            return translation.Items.TryGetItem(translationSeries.TTAttributeName, out var attribute) ? attribute.Type : ETypeKind.Text;
                        }
                        return ETypeKind.Text;
                    }
                    if (series is MetricSeries)
                    {
                        return ETypeKind.Number;
                    }
                    if (series is RecordSeries record)
                    {
                        // A record series with no field path is typed as DateTime.
                        if (string.IsNullOrEmpty(record.FieldPath))
                        {
                            return ETypeKind.DateTime;
                        }

                        if (record.Record != null)
                        {
                            // The record is cast to LightRecordDocument; if it is another kind,
                            // the cast throws and the catch below yields null.
                            var dynamicRecord = (LightRecordDocument)getRecord(record.Record.ObjectId());
                            var item = dynamicRecord.Items.GetItemOrDefault(record.FieldPath);
                            if (item != null)
                            {
                                // Fields with a translation table are compared as text, since the
                                // painted value is the translated one.
                                return item.TranslationTable != null ? ETypeKind.Text : item.Type;
                            }
                        }
                    }
                }
                catch
                {
                    // ignored
                }

                return null;
            }
        }

        /// <summary>
        /// Holds a series' value type and the column positions of each occurrence, in the order the
        /// ids appeared; the position of an entry in Indexes is the ordinal used to match
        /// occurrences across series.
        /// </summary>
        private sealed class SeriesDescription
        {
            public SeriesDescription(ETypeKind? type, ICollection<int> indexes)
            {
                this.SeriesType = type;
                // The caller's list is copied into a read-only collection, so later changes to it
                // do not affect painting.
                this.Indexes = indexes.ToReadOnlyList();
            }

            public ETypeKind? SeriesType { get; set; }

            public ReadOnlyCollection<int> Indexes { get; set; }
        }
    }
}
