/*
 * Repairs a component's data definition in place against the documents currently in storage, and
 * optionally reports what changed. Validate dispatches by component type: map components have each
 * pin layer checked, labels have template components pruned against their HTML, driver components
 * only get their time settings checked, and other components go through ValidateComponent.
 * ValidateComponent recurses into an attached record component, then runs the process, record or
 * metric series check. Series, filters and drill-downs whose sources no longer exist are removed,
 * and missing ones are added switched off. Messages are built only when addMessages is true,
 * mostly by diffing ids before and after the repair.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.Components.Map;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.MetricGroup;
using IxbeDor.Insight.DataDefs.Process;
using log4net;

namespace IxbeDor.Insight.DataDefs.Components.Validation
{
    public static class ComponentValidator
    {
        /// <summary>
        /// Receives the exceptions caught in Validate, together with the failing component's name.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ComponentValidator));

        /// <summary>
        /// Each child is validated with messages off, and the returned lists are discarded, so only
        /// the in-place repairs remain.
        /// </summary>
        public static void Validate(ViewComponent view, IDocumentStorage storage)
        {
            view.Children.ForEach(component => Validate(component, storage));
        }

        /// <summary>
        /// Returns an empty list when addMessages is false, because every message source below
        /// checks that flag first.
        /// </summary>
        public static List<string> Validate(BaseComponent component, IDocumentStorage storage, bool addMessages = false)
        {
            var validationMessages = new List<string>();
            try
            {
                // The map's own series are not checked, only its pin layers and its time settings.
                if (component is MapComponent)
                {
                    MapComponent mapComponent = (MapComponent)component;
                    mapComponent.PinLayers.ForEach(pinComponent => ValidateComponent(pinComponent, storage, addMessages, validationMessages));
                    ValidateTimeSettings((Component)component, storage);
                }
                else if (component is LabelComponent)
                {
                    ValidateTextComponents((LabelComponent)component);
                }
                else if (component is Component)
                {
                    // Driver components skip series and drill-down repair, and only the
                    // time-settings fallback is applied.
                    if (!ComponentDescriptor.IsDriverComponent(component.ComponentAppearance.ComponentType))
                    {
                        ValidateComponent((Component)component, storage, addMessages, validationMessages);
                    }
                    else
                    {
                        ValidateTimeSettings((Component)component, storage);
                    }
                }
            }
            catch (Exception ex)
            {
                // Validation stops where the exception was thrown. Changes made before that point
                // stay, and messages gathered so far are still returned.
                Logger.Error(string.Format("Couldn't validate component '{0}'.", component.Name), ex);
            }

            return validationMessages;
        }

        /// <summary>
        /// Appends to the caller's list instead of returning one. The record component is validated
        /// first, through Validate, so its messages come before this component's.
        /// </summary>
        private static void ValidateComponent(Component component, IDocumentStorage storage, bool addMessages, List<string> validationMessages)
        {
            if (component.RecordComponent != null)
            {
                validationMessages.AddRange(Validate(component.RecordComponent, storage, addMessages));
            }

            // The three branches are exclusive, so only components that are neither process nor
            // record components get drill-down repair.
            if (ComponentDescriptor.IsProcessComponent(component.ComponentAppearance.ComponentType))
            {
                validationMessages.AddRange(ValidateProcessSeries((ProcessComponent)component, storage, addMessages));
            }
            else if (ComponentDescriptor.IsRecordComponent(component))
            {
                validationMessages.AddRange(ValidateRecordSeries(component, storage, addMessages));
            }
            else
            {
                validationMessages.AddRange(ValidateMetricAndTtSeries(component, storage, addMessages));
                validationMessages.AddRange(ValidateMetricDrillDowns(component, storage, addMessages));
            }

            // Time settings are checked last, after the series repair.
            ValidateTimeSettings(component, storage);
        }

        /// <summary>
        /// When the chart runs up to the last available KPI date of a metric that no longer loads,
        /// it falls back to current time and the metric reference is cleared. No message is
        /// produced for this change.
        /// </summary>
        private static void ValidateTimeSettings(Component component, IDocumentStorage storage)
        {
            // check lastToMetric series
            if (component.DataDefinition.TimeSettings.ChartDateType == EChartDateType.LastToAvailableKpiDate)
            {
                Metric metricInUse;
                if (!storage.TryLoadDocument(component.DataDefinition.TimeSettings.Metric, out metricInUse))
                {
                    component.DataDefinition.TimeSettings.ChartDateType = EChartDateType.LastToCurrentTime;
                    component.DataDefinition.TimeSettings.Metric = null;
                }
            }
        }

        private static List<string> ValidateMetricDrillDowns(Component component, IDocumentStorage storage, bool addMessages)
        {
            // Ids are captured before any change so the diff at the end can report both removals
            // and additions. Duplicate ids collapse into one.
            var initialIds = new HashSet<string>(component.DataDefinition.DrillDowns.Select(dd => dd.Id).Distinct());

            // Used as a worklist: each dimension matched by an existing drill-down is removed, so
            // only uncovered dimensions remain afterwards.
            DimensionItemCollection metricDimensions = ComponentsHelper.GetMetricsDimension(component, storage);

            // Iterates a copy because drill-downs are removed from the live list. Example: metric
            // dimensions {A, B} and drill-downs on {A, C} drop C and leave B for AddNewDrillDowns.
            foreach (DimensionDrillDown drillDown in component.DataDefinition.DrillDowns.OfType<DimensionDrillDown>().ToList())
            {
                if (!metricDimensions.Remove(drillDown.DimensionId))
                {
                    component.DataDefinition.DrillDowns.Remove(drillDown);
                }
            }

            // New drill-downs are added before remapping, so they can fill empty chart dimension
            // slots.
            AddNewDrillDowns(component, metricDimensions);

            RemapMissingDrillDowns(component);

            List<string> fillSeriesValidationMessages;

            if (addMessages)
            {
                // Ids after removal, addition and remapping, compared with the initial set.
                var validIds = new HashSet<string>(component.DataDefinition.DrillDowns.Select(dd => dd.Id).Distinct());

                fillSeriesValidationMessages = FillSeriesValidationMessages(initialIds, validIds, "drilldown");
            }
            else
            {
                fillSeriesValidationMessages = new List<string>();
            }

            return fillSeriesValidationMessages;
        }

        /// <summary>
        /// For each chart dimension slot the component type offers that has no drill-down, the
        /// first drill-down with no chart dimension or not in use is moved into that slot and
        /// switched on. Each empty slot takes at most one drill-down, and a slot stays empty when
        /// none qualifies.
        /// </summary>
        private static void RemapMissingDrillDowns(Component component)
        {
            string[] availableDimensions = ComponentDescriptor.GetComponentAvailableDimensions(component);

            foreach (string dimension in availableDimensions)
            {
                BaseDrillDown drill = component.DataDefinition.FindFirstDrillDown(dimension, ECombineChart.Both);

                if (drill == null)
                {
                    BaseDrillDown drillDown = component.DataDefinition.DrillDowns.FirstOrDefault(drill1 => string.IsNullOrEmpty(drill1.ChartDimensionId) || (!drill1.InUse));

                    if (drillDown != null)
                    {
                        drillDown.ChartDimensionId = dimension;
                        drillDown.InUse = true;
                    }
                }
            }
        }

        /// <summary>
        /// Each leftover dimension gets a drill-down. It sorts by translation unless its table
        /// orders by "Item Id". Bubble charts place it on "Dimension1" and other charts leave it
        /// unplaced. It is switched off when custom display settings are on.
        /// </summary>
        private static void AddNewDrillDowns(Component component, DimensionItemCollection dimensions)
        {
            foreach (var dimension in dimensions)
            {
                DimensionDrillDown drill = new DimensionDrillDown
                {
                    DimensionId = dimension.Id,
                    SortParameter = new SortParameter { SortByTranslation = RepositoryDocumentHelper.GetOrderBy(dimension.TranslationTable) != "Item Id" },
                    ChartDimensionId = component.ComponentAppearance.ComponentType == EComponentType.Bubble ? "Dimension1" : string.Empty,
                    InUse = !component.DataDefinition.CustomDisplaySettings
                };

                component.DataDefinition.DrillDowns.Add(drill);
            }
        }

        /// <summary>
        /// Except yields distinct values, and deletions are listed before additions. Example:
        /// initial {a, b} and valid {b, c} with type "drilldown" give "Deleted drilldown 'a'" and
        /// then "Added drilldown 'c'". Ids present in both sets produce nothing.
        /// </summary>
        private static List<string> FillSeriesValidationMessages(IEnumerable<string> initialIds, IEnumerable<string> validIds, string validationType)
        {
            var resultMessages = new List<string>();

            IEnumerable<string> deleted = initialIds.Except(validIds);

            IEnumerable<string> added = validIds.Except(initialIds);

            foreach (string deletedSeries in deleted)
            {
                string message = string.Format("Deleted {0} '{1}'", validationType, deletedSeries);
                resultMessages.Add(message);
            }

            foreach (string addedSeries in added)
            {
                string message = string.Format("Added {0} '{1}'", validationType, addedSeries);
                resultMessages.Add(message);
            }

            return resultMessages;
        }

        /// <summary>
        /// Iterates a copy so series can be removed from the live list. A series that is neither a
        /// MetricSeries nor a TTSeries keeps isExists false and is therefore removed.
        /// </summary>
        private static List<string> ValidateMetricAndTtSeries(Component component, IDocumentStorage storage, bool addMessages)
        {
            List<string> messages = new List<string>();

            foreach (BaseSeries series in new List<BaseSeries>(component.DataDefinition.Series))
            {
                bool isExists = false;

                if (series is MetricSeries)
                {
                    MetricSeries metricSeries = (MetricSeries)series;
                    // Metric references come in three kinds, and each is cast to the document
                    // reference type it points at before loading.
                    if (ComponentsHelper.IsMetricGroupSeries(metricSeries))
                    {
                        // Metric Group series
                        isExists = storage.TryLoadDocument((DocumentReference<MetricGroupDocument>)metricSeries.Metric, out MetricGroupDocument metricGroup);
                    }
                    else if (ComponentsHelper.IsAutoMetric(metricSeries))
                    {
                        // Auto Metric series
                        isExists = storage.TryLoadDocument((DocumentReference<RecordDocument>)metricSeries.Metric, out RecordDocument document) &&
                                   document.Items.Contains(((AutoMetricReference)(metricSeries.Metric)).FieldId);
                    }
                    else
                    {
                        // Metric series
                        isExists = storage.TryLoadDocument((DocumentReference<Metric>)metricSeries.Metric, out Metric metrics);

                        // Only for a plain metric that loaded: filters on dimensions the metric no
                        // longer has are dropped. The loop runs over a copy.
                        if (isExists && metricSeries.DimensionFilter != null && metricSeries.DimensionFilter.DimensionValues != null)
                        {
                            foreach (var dimensionFilterValuese in new List<DimensionFilterValues>(metricSeries.DimensionFilter.DimensionValues))
                            {
                                if (metrics.Dimensions.FirstOrDefault(info => info.Id == dimensionFilterValuese.DimensionId) == null)
                                {
                                    metricSeries.DimensionFilter.DimensionValues.Remove(dimensionFilterValuese);

                                    if (addMessages)
                                    {
                                        messages.Add(string.Format("Deleted filter '{0}' from series '{1}'", dimensionFilterValuese.DimensionId, series.Appearance.Caption));
                                    }
                                }
                            }

                            // Unless a custom format is set, the series format is refreshed from
                            // the metric's result format on every validation.
                            if (!series.Appearance.UseCustomFormat)
                            {
                                series.Appearance.FormatName = metrics.ResultFormat.Name;
                            }
                        }
                    }
                }
                else if (series is TTSeries)
                {
                    // A translation-table series survives only if its table loads and still
                    // contains the attribute name.
                    if (storage.TryLoadDocument(((TTSeries)series).TranslationTable, out TranslationTable ttMetrix))
                    {
                        isExists = ttMetrix.Items.Contains(((TTSeries)series).TTAttributeName);
                    }
                }

                // Removal messages name the series by its caption, not its id.
                if (!isExists)
                {
                    component.DataDefinition.Series.Remove(series);

                    if (addMessages)
                    {
                        messages.Add(string.Format("Deleted series '{0}'", series.Appearance.Caption));
                    }
                }
            }

            return messages;
        }

        /// <summary>
        /// A translation-table series is valid while its table loads and still has the attribute.
        /// </summary>
        internal static bool ValidateTTSeries(IDocumentStorage storage, ITTSeries series)
        {
            // Applies the same test as the TTSeries branch of ValidateMetricAndTtSeries to any
            // ITTSeries.
            return storage.TryLoadDocument(series.TranslationTable, out TranslationTable table) &&
                   table.Items.Contains(series.TTAttributeName);
        }

        /// <summary>
        /// Rebuilds the series list from the process document. The Clear drops every series,
        /// including those of other types. If process series existed and the process loads, kept
        /// series whose AttributePath still matches an item id stay in their order, and every
        /// remaining item gets a new series that is off and requests no data. Otherwise the
        /// component ends with no series.
        /// </summary>
        private static List<string> ValidateProcessSeries(ProcessComponent component, IDocumentStorage storage, bool addMessages)
        {
            var initialSeriesList = new List<ProcessAttributeSeries>(component.DataDefinition.Series.OfType<ProcessAttributeSeries>());
            component.DataDefinition.Series.Clear();

            if (initialSeriesList.Count > 0 && storage.TryLoadDocument(component.Process, out DataDefs.Process.Process process))
            {
                // Keyed by item id; duplicate ids make ToDictionary throw, which Validate catches.
                // Removing an entry marks that attribute as covered, so a second series with the
                // same path is not kept.
                var attributeDic = process.Items.ToDictionary(field => field.Id);

                foreach (var series in initialSeriesList)
                {
                    if (attributeDic.Remove(series.AttributePath))
                    {
                        component.DataDefinition.Series.Add(series);
                    }
                }

                foreach (var value in attributeDic.Values)
                {
                    BaseSeries seriesItem = ComponentsHelper.GetProcessAttributeSeries(value);
                    seriesItem.InUse = false;
                    seriesItem.RequestData = false;
                    component.DataDefinition.Series.Add(seriesItem);
                }
            }

            List<string> fillSeriesValidationMessages;

            if (addMessages)
            {
                // The diff compares attribute paths before and after the rebuild.
                fillSeriesValidationMessages = FillSeriesValidationMessages(initialSeriesList.Select(el => el.AttributePath), component.DataDefinition.Series.OfType<ProcessAttributeSeries>().Select(el => el.AttributePath), "process series");
            }
            else
            {
                fillSeriesValidationMessages = new List<string>();
            }

            return fillSeriesValidationMessages;
        }

        /// <summary>
        /// Works like ValidateProcessSeries, but the record document is taken from the first
        /// series' Record reference.
        /// </summary>
        private static List<string> ValidateRecordSeries(Component component, IDocumentStorage storage, bool addMessages)
        {
            var initialSeriesList = new List<RecordSeries>(component.DataDefinition.Series.OfType<RecordSeries>());
            // The count series is the one with no field path. It is captured before the Clear so a
            // Pareto chart can get it back.
            RecordSeries countSeries = initialSeriesList.FirstOrDefault(s => string.IsNullOrEmpty(s.FieldPath));
            component.DataDefinition.Series.Clear();

            if (initialSeriesList.Count > 0 && storage.TryLoadDocument(initialSeriesList[0].Record, out RecordDocument record))
            {
                var recordDic = record.Items.ToDictionary(field => field.Id);

                foreach (var series in initialSeriesList)
                {
                    // The count series is skipped here because its field path is empty. Only real
                    // fields are matched against record items.
                    if (!string.IsNullOrEmpty(series.FieldPath) && recordDic.Remove(series.FieldPath))
                    {
                        component.DataDefinition.Series.Add(series);
                    }
                }

                foreach (var value in recordDic.Values)
                {
                    BaseSeries seriesItem = ComponentsHelper.GetRecordSeries(value, record.Id);
                    seriesItem.InUse = false;
                    seriesItem.RequestData = false;
                    component.DataDefinition.Series.Add(seriesItem);
                }

                // Only Pareto charts keep a count series: the original if there was one, else a
                // new "Count" float series using NumberFunctionForEvent roll-up, switched off.
                // Other component types lose it.
                if (component.ComponentAppearance.ComponentType == EComponentType.Pareto)
                {
                    if (countSeries != null)
                        component.DataDefinition.Series.Add(countSeries);
                    else
                    {
                        countSeries = ComponentsHelper.GetRecordSeries("Count", string.Empty, record.Id,
                                                                        ETypeKind.Float, null);
                        countSeries.RollUpMethod.RollUpType = EStatementType.NumberFunctionForEvent;
                        countSeries.InUse = false;
                        countSeries.RequestData = false;
                        component.DataDefinition.Series.Add(countSeries);
                    }
                }
            }

            // This may be one of the switched-off series added above, or null when no series
            // remain.
            BaseSeries firstSeries = component.DataDefinition.Series.FirstOrDefault();

            // Scatter and TreeMap need an X-axis series. If the current one is gone, the first
            // series is used, or Guid.Empty when there is none.
            if ((component.ComponentAppearance.ComponentType == EComponentType.Scatter ||
                 component.ComponentAppearance.ComponentType == EComponentType.TreeMap) &&
                component.DataDefinition.FindXAxisSeries() == null)
            {
                component.DataDefinition.XAxisSeriesId = firstSeries != null ? firstSeries.SeriesId : Guid.Empty;
            }

            // Scatter also needs a Y axis, filled the same way, so both axes may end up on the
            // same series.
            if (component.ComponentAppearance.ComponentType == EComponentType.Scatter && component.DataDefinition.FindYAxisSeries() == null)
            {
                component.DataDefinition.YAxisSeriesId = firstSeries != null ? firstSeries.SeriesId : Guid.Empty;
            }

            List<string> fillSeriesValidationMessages;

            if (addMessages)
            {
                // Diffs by FieldPath. A count series dropped from a non-Pareto chart reports as
                // "Deleted record series ''", because its path is empty.
                fillSeriesValidationMessages = FillSeriesValidationMessages(initialSeriesList.Select(el => el.FieldPath), component.DataDefinition.Series.OfType<RecordSeries>().Select(el => el.FieldPath), "record series");
            }
            else
            {
                fillSeriesValidationMessages = new List<string>();
            }

            return fillSeriesValidationMessages;
        }

        /// <summary>
        /// Each template component's template must still occur in the label's HTML, or the
        /// component is removed. A found occurrence is cut from a working copy, so two components
        /// with the same template need two occurrences. The label's Html itself is never changed,
        /// and the loop runs over a copy of the list.
        /// </summary>
        private static void ValidateTextComponents(LabelComponent labelComponent)
        {
            string html = labelComponent.Html;
            foreach (Component templateLabel in new List<Component>(labelComponent.TemplateComponents))
            {
                string oldTemplate = TextTemplateHelper.GetTemplate(templateLabel.GetLabelTemplateItems());
                if (html.Contains(oldTemplate))
                {
                    html = html.Remove(html.IndexOf(oldTemplate, StringComparison.Ordinal), oldTemplate.Length);
                }
                else
                {
                    labelComponent.TemplateComponents.Remove(templateLabel);
                }
            }
        }
    }
}
